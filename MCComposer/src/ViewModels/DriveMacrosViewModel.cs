/*
 * Drives the macro composer screen for one drive. On navigation it picks the drive, builds its
 * toolbar, loads the macro contents if they are stale and reads the macro run status. Long drive
 * transfers run on BackgroundWorker threads: the BIOS download with macro readback, and the reset
 * of all user macros. While they run, a modal loading window holds the UI thread, and the
 * completion handlers close it and recompute the memory charts. A third worker, which can be
 * cancelled, polls the macro execution status object and writes the result into the toolbar status
 * box. Shared fields connect the UI handlers with these workers: the error flag, the loading view
 * model, the status object and the status box.
 */
namespace MCComposer.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using MCComposer.Models;
    using MCLocalization.Resources;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Win32;
    using MCManager;
    using MCManager.Models;
    using MCManager.ViewModels;
    using MCManager.Views;
    using Telerik.Windows.Controls;
    using COMMNETAPI;

    /// <summary>
    /// Represents the ViewModel of the macro composer view and is responsible for its presentation logic.
    /// </summary>
    public class DriveMacrosViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {

        #region Attributes

        /// <summary>
        /// Drive layout used by every size calculation. 64 macros of 128 instructions each fill the
        /// 8192-instruction drive. The top 4 slots are left out of reset-all and of the numeric box
        /// range, leaving user macros 0 to 59.
        /// </summary>
        public const ushort u16CTotalMacros = 64;
        public const ushort u16CBiosMacros = 4;
        public const ushort u16CMacroSize = 128;
        public const ushort u16CDriveSize = 8192;
        /// <summary>
        /// Status codes passed to updateMacroStatus. Any value other than STOP or RUN is shown the
        /// same way as N/A.
        /// </summary>
        public const UInt32 MACROSTATUS_NA = 0;
        public const UInt32 MACROSTATUS_STOP = 1;
        public const UInt32 MACROSTATUS_RUN = 2;
        /// <summary>
        /// Names given to toolbar elements. OnToolbarEnable, OnFaultReset and OnMacroSelection look
        /// elements up again by these names, and the LINQ lookup takes only the first match.
        /// </summary>
        private const string TOOLBAR_ITEM_MOTION_BUTTON_NAME = "MotionButton";
        private const string TOOLBAR_ITEM_SCOPE_BUTTON_NAME = "ScopeButton";
        private const string TOOLBAR_ITEM_COMPOSER_BUTTON_NAME = "ComposerButton";
        private const string TOOLBAR_ITEM_UNITS_BUTTON_NAME = "UnitsButton";
        private const string TOOLBAR_ITEM_TOOLS_SEPARATOR_NAME = "ToolsSeparator";
        private const string TOOLBAR_ITEM_ENABLE_STATUS_BUTTON_NAME = "EnableButton";
        private const string TOOLBAR_ITEM_ENABLE_STATUS_SEPARATOR_NAME = "EnableSeparator";
        private const string TOOLBAR_ITEM_FAULT_RESET_BUTTON_NAME = "FaultResetButton";
        private const string TOOLBAR_ITEM_FAULT_RESET_SEPARATOR_NAME = "FaultResetSeparator";
        private const string TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_NAME = "DownloadBiosButton";
        private const string TOOLBAR_ITEM_SEPARATOR_00_NAME = "ComposerSeparator00";
        private const string TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_NAME = "RefreshMacrosButton";
        private const string TOOLBAR_ITEM_DUMP_MACROS_BUTTON_NAME = "DumpMacrosButton";
        private const string TOOLBAR_ITEM_SEPARATOR_0_NAME = "ComposerSeparator0";
        private const string TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME = "MacroNumBox";
        private const string TOOLBAR_ITEM_RUN_MACRO_BUTTON_NAME = "RunMacroButton";
        private const string TOOLBAR_ITEM_STOP_MACRO_BUTTON_NAME = "StopMacroButton";
        private const string TOOLBAR_ITEM_RESET_MACRO_BUTTON_NAME = "ResetMacroButton";
        private const string TOOLBAR_ITEM_SEPARATOR_1_NAME = "ComposerSeparator1";
        private const string TOOLBAR_ITEM_STATUS_TEXTBOX_NAME = "StatusTextBox";
        /// <summary>
        /// Default grey for the status box text, the same colour updateMacroStatus builds for N/A
        /// from 85 in each channel.
        /// </summary>
        private static readonly Color TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_COLOR = Color.FromRgb(85, 85, 85); /* Grey color */
        private const string TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE = "N/A";
        private const string TOOLBAR_ITEM_SEPARATOR_3_NAME = "ComposerSeparator3";
        private const string TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_NAME = "ResetAllMacroButton";
        private const string TOOLBAR_ITEM_SEPARATOR_4_NAME = "ComposerSeparator4";

        /// <summary>
        /// Layout sizes and the lower bound for the numeric box, passed to the toolbar element
        /// constructors in addToolbarIcons. The upper bound of the box is computed there as 59.
        /// </summary>
        private const int TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_SIZE = 80;
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT_SIZE = 85;
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_WIDTH = 50;
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_MINIMUM_VALUE = 0;
        /// <summary>
        /// Captions and tooltips for the toolbar items. The run, stop, reset and reset-all tooltips
        /// also serve as headers of their error and confirmation dialogs.
        /// </summary>
        private const string TOOLBAR_ITEM_MOTION_BUTTON_TEXT = "Motion";
        private const string TOOLBAR_ITEM_MOTION_BUTTON_TOOLTIP_TEXT = "Open Motion for Current Drive";
        private const string TOOLBAR_ITEM_SCOPE_BUTTON_TEXT = "Scope";
        private const string TOOLBAR_ITEM_SCOPE_BUTTON_TOOLTIP_TEXT = "Open Scope for Current Drive";
        private const string TOOLBAR_ITEM_COMPOSER_BUTTON_TEXT = "Composer";
        private const string TOOLBAR_ITEM_COMPOSER_BUTTON_TOOLTIP_TEXT = "Open Composer for Current Drive";
        private const string TOOLBAR_ITEM_UNITS_BUTTON_TEXT = "Units converter";
        private const string TOOLBAR_ITEM_UNITS_BUTTON_TOOLTIP_TEXT = "Convert values between different units";
        private const string TOOLBAR_ITEM_FAULT_RESET_BUTTON_TEXT = "Fault Reset";
        private const string TOOLBAR_ITEM_FAULT_RESET_BUTTON_TOOLTIP_TEXT = "Execute Fault Reset";
        private const string TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_TEXT = "Download BIOS";
        private const string TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_TOOLTIP_TEXT = "Download BIOS to Drive";
        private const string TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_TEXT = "Refresh";
        private const string TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_TOOLTIP_TEXT = "Refresh Drive Macros Info";
        private const string TOOLBAR_ITEM_DUMP_MACROS_BUTTON_TEXT = "Dump";
        private const string TOOLBAR_ITEM_DUMP_MACROS_BUTTON_TOOLTIP_TEXT = "Dump Drive Macros Info";
        private const string TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT = "Macro Access: ";
        private const string TOOLBAR_ITEM_RUN_MACRO_BUTTON_TEXT = "Run";
        private const string TOOLBAR_ITEM_RUN_MACRO_BUTTON_TOOLTIP_TEXT = "Run Macro";
        private const string TOOLBAR_ITEM_STOP_MACRO_BUTTON_TEXT = "Stop";
        private const string TOOLBAR_ITEM_STOP_MACRO_BUTTON_TOOLTIP_TEXT = "Stop Macro";
        private const string TOOLBAR_ITEM_RESET_MACRO_BUTTON_TEXT = "Reset";
        private const string TOOLBAR_ITEM_RESET_MACRO_BUTTON_TOOLTIP_TEXT = "Reset Macro";
        private const string TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TEXT = "Reset All";
        private const string TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TOOLTIP_TEXT = "Reset All Macros";
        private const string TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT = "Program Status:";

        /// <summary>
        /// _mcManager is taken from MCManagerClass.Instance in the constructor. _myMC is the drive
        /// chosen in OnNavigatedTo and is dereferenced by nearly every handler and by ShowError, so
        /// those rely on navigation having set it.
        /// </summary>
        MCManagerClass _mcManager = null;
        private MotionController _myMC = null;

        /// <summary>
        /// Holds one Empty state per user macro slot, 60 entries, filled in the constructor.
        /// </summary>
        private ObservableCollection<MacroGridState> _gridStates;
        private string _sButtonStyle;
        /// <summary>
        /// _u16CurrentMacro is the macro selected in the view; it drives the instruction count text
        /// and the per-macro memory bar. _u16ToolbarMacroNumber is the value from the toolbar
        /// numeric box and is the target of run and reset.
        /// </summary>
        private ushort _u16CurrentMacro;
        private ushort _u16ToolbarMacroNumber;

        /// <summary>
        /// Chart series. Element 0 of each list is the whole drive and element 1 is the current
        /// macro. Values are fractions, and for each element the used, free and reserved values are
        /// computed to add up to 1.
        /// </summary>
        private IEnumerable<DriveMemoryData> _usedMemory;
        private IEnumerable<DriveMemoryData> _freeMemory;
        private IEnumerable<DriveMemoryData> _reservedMemory;

        /// <summary>
        /// Only _bWorkerGetMacroStatus is set up to support cancellation. The other two run until
        /// their work is done.
        /// </summary>
        private BackgroundWorker _bWorkerRefreshMacroInfo;
        private BackgroundWorker _bWorkerResetAllMacros;
        private BackgroundWorker _bWorkerGetMacroStatus;

        /// <summary>
        /// Recreated for each refresh or reset-all. The refresh worker changes its message, and the
        /// completion handlers mark it not busy and call OnClose.
        /// </summary>
        private LoadingWindow _loadingWindow;
        private LoadingViewModel _loadingViewModel;

        /// <summary>
        /// Error channel from the reset-all worker to its completion handler. It is cleared at the
        /// start of each refresh and each reset-all.
        /// </summary>
        private bool _bErrorFound = false;
        private string _sErrorDescription;

        /// <summary>
        /// Set only by the Closed handlers of the confirmation dialogs. Each is cleared before its
        /// dialog is shown, so any answer other than Yes leaves it false.
        /// </summary>
        private bool _bResetMacro = false;
        private bool _bDoResetAll = false;
        /// <summary>
        /// Status object found by GetCurrentMacroStatus and read again on each pass of
        /// WorkerDoGetMacroStatus.
        /// </summary>
        private MCObject mcObj_macroStatus;


        /// <summary>
        /// _upperToolbarItems and _lowerToolbarItems are the live toolbar collections this view
        /// adds to. _upperToolbarItemsBak is a copy of the upper items taken before adding, which
        /// removeToolbarIcons installs back. status_tbox is created in addToolbarIcons and written
        /// by updateMacroStatus.
        /// </summary>
        ObservableCollection<IToolbarElement> _upperToolbarItems;
        ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        ObservableCollection<IToolbarElement> _lowerToolbarItems;
        ToolbarTextBox status_tbox;
        #endregion

        #region Properties

        /// <summary>
        /// Get the header image for the view.
        /// </summary>
        public string HeaderImage
        {
            get
            {
                // Passes the image file name as the converter parameter and returns the
                // converter's result as the path string.
                var value = ResourceNames.ImageConverter.Convert(null, null, "program_memory_48.png", null);
                return ((string)(value));
            }
        }

        /// <summary>
        /// Get the alert image
        /// </summary>
        public string WarningImage
        {
            get
            {
                return "../Resources/warning_small.png";
            }
        }

        /// <summary>
        /// Gets the info image
        /// </summary>
        public string InfoImage
        {
            get
            {
                return "../Resources/info_small.png";
            }
        }

        public string RefreshImage
        {
            get
            {
                return "../Resources/refresh.png";
            }
        }

        /// <summary>
        /// Gets or sets the style for the selected button representing the macro
        /// </summary>
        public string SelectedStyle
        {
            get { return _sButtonStyle; }
            // Raising SelectedStyle is also how createMemoryUsage and updateMemoryUsageData
            // announce their chart changes.
            set { _sButtonStyle = value; OnPropertyChanged("SelectedStyle"); }
        }

        /// <summary>
        /// Gets or sets current macro selected
        /// </summary>
        public ushort CurrentMacro
        {
            get
            {
                return _u16CurrentMacro;
            }
            set
            {
                // Also raises CurrentMacroInstructions, because that text is computed from
                // _u16CurrentMacro on every read.
                _u16CurrentMacro = value;
                OnPropertyChanged("CurrentMacro");
                OnPropertyChanged("CurrentMacroInstructions");
            }
        }

        /// <summary>
        /// Gets information about the current macro
        /// </summary>
        public string CurrentMacroInstructions
        {
            get
            {
                // Built on each read as "count / 128"; for example, a macro with 12 recorded
                // instructions gives "12 / 128". Without a drive the result is "0 / 128". With a
                // drive but no entry for the current macro, the count part is empty, giving " /
                // 128".
                string sRet = "";
                if (_myMC != null)
                {
                    foreach (DriveMacroInfo MacroInfo in _myMC.MacrosInfoData)
                    {
                        if (MacroInfo.MacroNumber == _u16CurrentMacro)
                        {
                            sRet += MacroInfo.MacroInstructionsCount.ToString();
                        }
                    }
                }
                else
                {
                    sRet += "0";
                }
                sRet += " / " + u16CMacroSize.ToString();
                return sRet;
            }
        }

        /// <summary>
        /// Gets a value representing Drive memory allocated
        /// </summary>
        public IEnumerable<DriveMemoryData> UsedMemory
        {
            get
            {
                return _usedMemory;
            }
        }

        /// <summary>
        /// Gets a value representing Drive memory free
        /// </summary>
        public IEnumerable<DriveMemoryData> FreeMemory
        {
            get
            {
                return _freeMemory;
            }
        }

        /// <summary>
        /// Gets a value representing Drive memory reserved
        /// </summary>
        public IEnumerable<DriveMemoryData> ReservedMemory
        {
            get
            {
                return _reservedMemory;
            }
        }

        public MotionController MC
        {
            get
            {
                // Null until OnNavigatedTo has chosen a drive.
                return _myMC;
            }
        }

        #endregion Properties

        #region Public Methods

        public DriveMacrosViewModel()
        {
            // Builds the chart data before any drive is known, binds each command to its handler
            // and wires the three workers. No drive I/O happens until OnNavigatedTo.
            _mcManager = MCManagerClass.Instance;
            _sButtonStyle = "undefined";
            createMemoryUsageData();
            createMemoryUsage();
            _u16CurrentMacro = 0;
            ToolbarEnableCommand = new DelegateCommand<object>(this.OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(this.OnFaultReset);
            DownloadBiosCommand = new DelegateCommand<object>(this.OnDownloadBios);
            RefreshMacrosCommand = new DelegateCommand<object>(this.OnRefreshMacros);
            DumpMacrosCommand = new DelegateCommand<object>(this.OnDumpMacros);
            SetToolbarMacroNumberCommand = new DelegateCommand<object>(this.OnSetToolbarMacroNumber);
            RunMacroCommand = new DelegateCommand<object>(this.OnRunMacro);
            StopMacroCommand = new DelegateCommand<object>(this.OnStopMacro);
            ResetMacroCommand = new DelegateCommand<object>(this.OnResetMacro);
            ResetAllMacrosCommand = new DelegateCommand<object>(this.OnResetAllMacros);
            MacroSelectionCommand = new DelegateCommand<object>(this.OnMacroSelection);

            _bWorkerRefreshMacroInfo = new BackgroundWorker();
            _bWorkerRefreshMacroInfo.DoWork += new DoWorkEventHandler(WorkerDoRefreshMacroInfo);
            _bWorkerRefreshMacroInfo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerRefreshMacroInfoCompleted);
            _bWorkerResetAllMacros = new BackgroundWorker();
            _bWorkerResetAllMacros.DoWork += new DoWorkEventHandler(WorkerDoResetAllMacros);
            _bWorkerResetAllMacros.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerResetAllMacrosCompleted);
            _bWorkerGetMacroStatus = new BackgroundWorker();
            // Only this worker accepts CancelAsync. OnNavigatedFrom and OnStopMacro use it to end
            // polling.
            _bWorkerGetMacroStatus.WorkerSupportsCancellation = true;
            _bWorkerGetMacroStatus.DoWork += new DoWorkEventHandler(WorkerDoGetMacroStatus);
            _bWorkerGetMacroStatus.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerGetMacroStatusCompleted);

        }

        #region Navigation Methods

        /// <summary>
        /// Determine if this view-model is the navigation target.
        /// </summary>
        /// <param name="navigationContext">Navigation context.</param>
        /// <returns>True</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses this instance for any navigation request to the view.
            return true;
        }

        /// <summary>
        /// Occurs when navigating into the view-model.
        /// </summary>
        /// <param name="navigationContext">Navigation context.</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an ID parameter nothing happens: _myMC stays null and no toolbar is added.
            if (navigationContext.Parameters["ID"] != null)
            {
                string sSelectedDrive = navigationContext.Parameters["ID"];
                _myMC = _mcManager.getOnlineMCByName(sSelectedDrive);
                _mcManager.CurrentDriveInfo.Name = sSelectedDrive;
                // The toolbar must exist before GetCurrentMacroStatus runs, because that method
                // writes into its status box.
                addToolbarIcons();
                // Reads from the drive only when the BIOS is not yet downloaded or the macro info
                // is not yet updated. OnRefreshMacros blocks here on its loading window until the
                // read ends.
                if (!(_myMC.BiosDownloaded && _myMC.MacrosInfoUpdated))
                {
                    OnRefreshMacros(null);
                }
                GetCurrentMacroStatus();
            }
            
        }

        /// <summary>
        /// Occurs when navigating from the view-model.
        /// </summary>
        /// <param name="navigationContext">Navigation context.</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Stops polling before the toolbar and its status box are removed. The worker's
            // cancellation branch still does one last status read.
            if (_bWorkerGetMacroStatus.WorkerSupportsCancellation)
            {
                _bWorkerGetMacroStatus.CancelAsync();
            }
            removeToolbarIcons();
        }

        /// <summary>
        /// Determine if the view-model should be destroyed after navigating from.
        /// </summary>
        /// <returns>False</returns>
        public bool KeepAlive
        {
            // False lets Prism remove the view from its region after navigating away, so the next
            // visit builds a new view model.
            get { return false; }
        }
        #endregion Navigation Methods

        #region ToolbarButtonsCommands Methods
        public ICommand ToolbarEnableCommand { get; private set; }

        /// <summary>
        /// Handles entering on/off status for selected drive from Drive Macros Composer
        /// </summary>
        public void OnToolbarEnable(object arg)
        {
            // The button caption is the only state used to pick the direction. An Enable caption
            // asks the drive for OperationEnabled and turns the button into Disable. A Disable
            // caption asks for ReadyToSwitchOn and turns it back. The button changes only after
            // setStateMachine returns, so a throwing call leaves it as it was.
            ToolbarButton enableStatus_button = (ToolbarButton)Toolbar.Instance.getElementByName(TOOLBAR_ITEM_ENABLE_STATUS_BUTTON_NAME);
            if (enableStatus_button != null)
            {
                try
                {
                    if (enableStatus_button.Text == ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                            enableStatus_button.setText(ResourceTexts.DisableMotorText);
                            enableStatus_button.setImage("../Resources/toolbar_disable.png");
                            enableStatus_button.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (enableStatus_button.Text == ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.ReadyToSwitchOn);
                            enableStatus_button.setText(ResourceTexts.EnableMotorText);
                            enableStatus_button.setImage("../Resources/toolbar_enable.png");
                            enableStatus_button.setToolTip(ResourceTexts.EnableMotorDescriptionText);
                        }
                    }
                    
                }
                catch (Exception e)
                {
                    ShowError("Error found", e.Message);
                }
            }
        }

        public ICommand FaultResetCommand { get; private set; }
        /// <summary>
        /// Handles executing Fault Reset for selected drive from Drive Macros Composer
        /// </summary>
        public void OnFaultReset(object arg)
        {
            // Requests SwitchOnDisabled, then disables Fault Reset and enables the Enable button,
            // the same pairing addToolbarIcons uses for a drive that is not faulted. Both buttons
            // must be found, or nothing is done.
            ToolbarButton fault_reset_button = (ToolbarButton)Toolbar.Instance.getElementByName(TOOLBAR_ITEM_FAULT_RESET_BUTTON_NAME);
            ToolbarButton enableStatus_button = (ToolbarButton)Toolbar.Instance.getElementByName(TOOLBAR_ITEM_ENABLE_STATUS_BUTTON_NAME);
            if (fault_reset_button != null && enableStatus_button != null)
            {
                if (_myMC != null)
                {
                    try
                    {
                        _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                        fault_reset_button.IsEnabled = false;
                        enableStatus_button.IsEnabled = true;
                    }
    		        catch
                    {
                        ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                    }
                }
            }
        }

        public ICommand DownloadBiosCommand { get; private set; }
        public void OnDownloadBios(object arg)
        {
            // Clearing the flag makes the refresh worker run its BIOS download phase again before
            // it reads the macros.
            _myMC.BiosDownloaded = false;
            OnRefreshMacros(null);
        }

        public ICommand RefreshMacrosCommand { get; private set; }
        public void OnRefreshMacros(object arg)
        {
            try
            {
                _bErrorFound = false;
                _sErrorDescription = "";

                // A refresh already in progress is not started twice, but a new loading window is
                // still shown.
                if (!_bWorkerRefreshMacroInfo.IsBusy)
                {
                    _bWorkerRefreshMacroInfo.RunWorkerAsync();
                }

                _loadingViewModel = new LoadingViewModel();
                _loadingViewModel.IsBusy = true;
                // The message is chosen from the flag at this moment. The worker changes it when
                // the BIOS phase ends.
                if (!_myMC.BiosDownloaded)
                {
                    _loadingViewModel.Message = "Downloading Bios to Drive...";
                }
                else
                {
                    _loadingViewModel.Message = "Getting Macros Information from Drive...";
                }



                _loadingWindow = new LoadingWindow();
                _loadingWindow.Height = 150;
                _loadingWindow.Width = 300;
                _loadingWindow.Owner = Application.Current.MainWindow;
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.Background = (Brush)new BrushConverter().ConvertFrom("#FF636363");
                _loadingWindow.ModalBackground = (Brush)new BrushConverter().ConvertFrom("#FFFF0000");
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);
                // ShowDialog runs a nested message loop, so the worker's completion handler can
                // run on this thread while it waits. This method returns only after that window
                // closes.
                _loadingWindow.ShowDialog();
            }
            catch (Exception e)
            {
                ShowError("Refresh Macros", e.Message);
            }
        }
        /// <summary>
        /// Start refreshing macros info in background
        /// </summary>
        private void WorkerDoRefreshMacroInfo(object sender, DoWorkEventArgs e)
        {
            /* First, Download Bios Macros if they were not downloaded yet */
            if (!_myMC.BiosDownloaded)
            {
                // Phase one replays bios.mlm from the application's macros folder. For each macro,
                // the first instruction's value is taken as the macro number and that slot is
                // reset. Then every instruction, the first one included, is written to the drive
                // with confirmation. The first failed write aborts the rest of the file.
                try
                {
                    DataTransformer dataTransformer = new DataTransformer();
                    MacroFileSerializer serializer = new MacroFileSerializer();
                    List<MCManager.Models.EmclMacro> macrosFromFile = new List<MCManager.Models.EmclMacro>();
                    string sCurrentDir = MCManager.Models.MCManagerClass.Instance.GetCurrentDirectory();
                    sCurrentDir += "\\macros\\";
                    macrosFromFile = serializer.LoadMacrosFromMlmFile(sCurrentDir, "bios.mlm");
                    foreach (EmclMacro EmclMacro in macrosFromFile)
                    {
                        // First instruction in MLM file is the Macro Number
                        Int32 i32MacroNumber = dataTransformer.getNumericValueU16(EmclMacro.Instructions.ElementAt(0).Value);
                        resetMacro(i32MacroNumber);
                        foreach (MacroInstruction instruction in EmclMacro.Instructions)
                        {
                            MCObjectIOResult res = _myMC.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);
                            if (res.ErrorFound)
                            {
                                throw new Exception();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Runs on the worker thread, so the error dialog is shown on the UI thread
                    // through the dispatcher.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ShowError("Error", "Unable to download BIOS to Drive");
                    }));
                }
                // Set after the try/catch, so it is set whether or not the download succeeded.
                // Downloading again needs the Download BIOS command.
                _myMC.BiosDownloaded = true;
                _loadingViewModel.Message = "Getting Macros Information from Drive...";
            }

            /* Second, Read macros info from Drive */
            {

                try
                {
                    // Phase two reads back each macro listed in MacrosInfoData through object
                    // 0x2c05. Subindex 0x01 selects the macro number, 0x02 selects an instruction
                    // position and 0x03 returns the instruction at that position. The recorded
                    // MacroCode starts with the 0x01 write, the same layout phase one expects of a
                    // macro in an mlm file.
                    string indexMacroData = "0x2c05";
                    foreach (DriveMacroInfo MacroInfo in _myMC.MacrosInfoData)
                    {
                        // Each macro starts from an empty code list and a zero count. A failure
                        // part way leaves that macro partly filled, and the macros after it keep
                        // their earlier contents.
                        MacroInfo.MacroCode = new EmclMacro();
                        MacroInfo.MacroInstructionsCount = 0;
                        MCObjectIOResult res = _myMC.writeMCObjectToNetworkConfirmed(indexMacroData, "0x01", MacroInfo.MacroNumber.ToString());
                        if (res.ErrorFound)
                        {
                            throw new Exception();
                        }
                        MacroInfo.MacroCode.Instructions.Add(new MacroInstruction(indexMacroData, "0x01", MacroInfo.MacroNumber.ToString()));

                        // Reads at most 128 positions; for example, position 10 is selected as
                        // "0xA". Each stored instruction is recorded as two writes, position then
                        // value, and adds one to the count.
                        for (int ind = 0; ind < u16CMacroSize; ++ind)
                        {
                            res = _myMC.writeMCObjectToNetworkConfirmed(indexMacroData, "0x02", "0x" + ind.ToString("X"));
                            if (res.ErrorFound)
                            {
                                throw new Exception();
                            }
                            res = _myMC.readMCObjectFromNetworkConfirmed(indexMacroData, "0x03");
                            if (res.ErrorFound)
                            {
                                throw new Exception();
                            }
                            else
                            {
                                // This exact string is taken as the end of the macro and is not
                                // counted. A macro that fills all 128 positions ends by the loop
                                // bound instead.
                                if (res.Object.Value == "0xFFFFFFF1FFFFFFFF")
                                {
                                    break;
                                }
                                else
                                {
                                    MacroInfo.MacroCode.Instructions.Add(new MacroInstruction(indexMacroData, "0x02", "0x" + ind.ToString("X")));
                                    MacroInfo.MacroCode.Instructions.Add(new MacroInstruction(indexMacroData, "0x03", res.Object.Value));
                                    ++MacroInfo.MacroInstructionsCount;
                                }
                            }
                        }
                    }
                    // Set only when every macro was read. OnNavigatedTo can then skip the refresh
                    // on the next visit.
                    _myMC.MacrosInfoUpdated = true;
                }
                catch (Exception)
                {
                    // This worker shows its own errors here, so _bErrorFound stays false and the
                    // completion handler adds no second dialog.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ShowError("Error", "Unable to refresh Macros Info from Drive");
                    }));
                }
            }
        }
        /// <summary>
        /// Handles work done completed to refresh macros info in background
        /// </summary>
        void WorkerRefreshMacroInfoCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after the work ends. It marks the loading view model not busy and calls its
            // OnClose. It then recomputes the charts and the instruction count text from the
            // refreshed data.
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                updateMemoryUsageData();
                OnPropertyChanged("CurrentMacroInstructions");
                if (_bErrorFound)
                {
                    ShowError("Refresh Macros", _sErrorDescription);
                }
            }));
        }

        public ICommand DumpMacrosCommand { get; private set; }
        public void OnDumpMacros(object arg)
        {
            try
            {
                // Refresh macros from Drive, to avoid saving outdated data to file
                OnRefreshMacros(null);
                // OnRefreshMacros returns only after its loading window closes, so MacrosInfoData
                // is current by the time the save dialog opens.
                string sAppName = _myMC.Name;

                SaveFileDialog sFileDlg = new SaveFileDialog();

                // Default file name
                sFileDlg.FileName = getFileNameFromCompletePath(sAppName);

                // Default file extension                
                sFileDlg.DefaultExt = ".mlm";

                // Available file extensions
                sFileDlg.Filter = "MotionLab Macro|*.mlm";

                // Show save file dialog box
                bool? bResult = sFileDlg.ShowDialog();

                if (bResult == true)
                {
                    // Save document
                    sAppName = sFileDlg.FileName;

                    // Remove the file name from the complete path.
                    string fileNameWithExt = sFileDlg.FileName;
                    // Splits the chosen path on backslashes into folder and file name, because the
                    // serializer takes them separately. For example, C:\dumps\axis1.mlm gives
                    // filePath "C:\dumps\" and the name "axis1.mlm".
                    string[] fileNameComposition = fileNameWithExt.Split(new Char[] { '\\' });
                    string filePath = "";
                    for (int i = 0; i < fileNameComposition.Length - 1; ++i)
                    {
                        filePath += fileNameComposition[i] + "\\";
                    }
                    sAppName = fileNameComposition[fileNameComposition.Length - 1];


                    // Saves only when the name ends in .mlm, compared ignoring case; otherwise
                    // nothing is written and no message is shown. Each macro's code recorded by
                    // the refresh is saved in MacrosInfoData order.
                    if (sAppName.EndsWith(".mlm", true, CultureInfo.InvariantCulture))
                    {
                        MacroFileSerializer serializer = new MacroFileSerializer();
                        ObservableCollection<MCManager.Models.EmclMacro> lstMacrosToSave = new ObservableCollection<MCManager.Models.EmclMacro>();
                        foreach (DriveMacroInfo MacroInfo in _myMC.MacrosInfoData)
                        {
                            lstMacrosToSave.Add(MacroInfo.MacroCode);
                        }
                        serializer.SaveMacrosToMlmFile(filePath, sAppName, lstMacrosToSave);
                    }
                }
            }
            catch (Exception exc)
            {
                ShowError("Dump Macros", "Unable to save file: " + exc.Message);
            }
        }
        /// <summary>
        /// Returns the text after the last backslash; for example, "Rack\Axis1" gives "Axis1". A
        /// name with no backslash comes back whole.
        /// </summary>
        private string getFileNameFromCompletePath(string sFileName)
        {
            string[] pathFragments = sFileName.Split(new Char[] { '\\' });
            return pathFragments[pathFragments.Length - 1];
        }

        public ICommand SetToolbarMacroNumberCommand { get; private set; }
        public void OnSetToolbarMacroNumber(object arg)
        {
            try
            {
                // Convert.ToUInt16 throws on text that is not a whole number from 0 to 65535, and
                // a null arg throws in ToString. In both cases the previous number is kept and an
                // error is shown.
                string s = arg.ToString();
                _u16ToolbarMacroNumber = Convert.ToUInt16(s);
            }
            catch (Exception)
            {
                ShowError("Set Macro Number", "Macro number could not be set");
            }
        }

        public ICommand RunMacroCommand { get; private set; }
        public void OnRunMacro(object arg)
        {
            try
            {
                // runMacro throws on failure, so polling starts only after the run request was
                // confirmed. If polling is already running, it simply continues.
                runMacro(_u16ToolbarMacroNumber);
                if (!_bWorkerGetMacroStatus.IsBusy)
                {
                    _bWorkerGetMacroStatus.RunWorkerAsync();
                }
            }
            catch (Exception)
            {
                ShowError(TOOLBAR_ITEM_RUN_MACRO_BUTTON_TOOLTIP_TEXT, "Unable to run macro " + _u16ToolbarMacroNumber.ToString());
            }
        }

        public ICommand StopMacroCommand { get; private set; }
        public void OnStopMacro(object arg)
        {
            try
            {
                // Stops motion first, then asks the polling worker to end. The worker makes one
                // last status read before it exits.
                _myMC.StopMovement();
                if (_bWorkerGetMacroStatus.WorkerSupportsCancellation)
                {
                    _bWorkerGetMacroStatus.CancelAsync();
                }
            }
            catch (Exception)
            {
                ShowError(TOOLBAR_ITEM_STOP_MACRO_BUTTON_TOOLTIP_TEXT, "Unable to stop macros");
            }
        }

        public ICommand ResetMacroCommand { get; private set; }
        public void OnResetMacro(object arg)
        {
            // The flag is cleared here and set by OnClosedResetMacro only on a Yes answer.
            // ShowDialog blocks until the dialog closes, so the flag is settled when it is read
            // below.
            _bResetMacro = false;

            string userRequestHeader = TOOLBAR_ITEM_RESET_MACRO_BUTTON_TOOLTIP_TEXT;
            string userRequestMessage = "This will reset macro code in Drive and motor movement will be stopped. Are you sure to continue?";

            UserInteractionWindow requestUserInput = new UserInteractionWindow(UserWindowType.YesNo, userRequestHeader, userRequestMessage);
            requestUserInput.Owner = Application.Current.MainWindow;
            requestUserInput.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            requestUserInput.Closed += new EventHandler<WindowClosedEventArgs>(OnClosedResetMacro);
            requestUserInput.ShowDialog();

            if (_bResetMacro)
            {
                try
                {

                    _myMC.StopMovement();
                    resetMacro(_u16ToolbarMacroNumber);
                }
                catch (Exception)
                {
                    ShowError(TOOLBAR_ITEM_RESET_MACRO_BUTTON_TOOLTIP_TEXT, "Unable to reset macro " + _u16ToolbarMacroNumber.ToString());
                }
                // Refreshes even when the reset failed, so the charts show what the drive now
                // holds.
                OnRefreshMacros(null);
            }
        }
        private void OnClosedResetMacro(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                _bResetMacro = true;
            }
        }

        public ICommand ResetAllMacrosCommand { get; private set; }
        public void OnResetAllMacros(object arg)
        {
            // Same confirmation pattern as OnResetMacro. The work is done by
            // _bWorkerResetAllMacros, and the UI is held by a modal loading window until the
            // completion handler runs.
            _bDoResetAll = false;

            string userRequestHeader = TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TOOLTIP_TEXT;
            string userRequestMessage = "This will reset all macros code in Drive and motor movement will be stopped. Are you sure to continue?";

            UserInteractionWindow requestUserInput = new UserInteractionWindow(UserWindowType.YesNo, userRequestHeader, userRequestMessage);
            requestUserInput.Owner = Application.Current.MainWindow;
            requestUserInput.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            requestUserInput.Closed += new EventHandler<WindowClosedEventArgs>(OnClosedResetAllMacros);
            requestUserInput.ShowDialog();

            if (_bDoResetAll)
            {
                try
                {
                    _bErrorFound = false;
                    _sErrorDescription = "";

                    if (!_bWorkerResetAllMacros.IsBusy)
                    {
                        _bWorkerResetAllMacros.RunWorkerAsync();
                    }

                    _loadingViewModel = new LoadingViewModel();
                    _loadingViewModel.IsBusy = true;
                    _loadingViewModel.Message = "Reseting All Macros from Drive.";

                    _loadingWindow = new LoadingWindow();
                    _loadingWindow.Height = 150;
                    _loadingWindow.Width = 250;
                    _loadingWindow.Owner = Application.Current.MainWindow;
                    _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _loadingWindow.Header = "Please wait";
                    _loadingWindow.Background = (Brush)new BrushConverter().ConvertFrom("#FF636363");
                    _loadingWindow.ModalBackground = (Brush)new BrushConverter().ConvertFrom("#FFFF0000");
                    _loadingWindow.ResizeMode = ResizeMode.NoResize;
                    _loadingWindow.CanMove = false;
                    _loadingWindow.setDataContext(_loadingViewModel);
                    _loadingWindow.ShowDialog();
                }
                catch (Exception e)
                {
                    ShowError(TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TOOLTIP_TEXT, e.Message);
                }
            }
        }
        private void OnClosedResetAllMacros(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                _bDoResetAll = true;
            }
        }

        private void WorkerDoResetAllMacros(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Stops motion, then resets user macros 0 to 59 in order. The first failure ends
                // the loop, and the message from resetMacro names that macro. The error is stored
                // through the dispatcher so that the UI-thread completion handler sees it.
                _myMC.StopMovement();
                // It is not necessary to reset BIOS Macros
                for (ushort u16MacroNumber = 0; u16MacroNumber < (u16CTotalMacros-u16CBiosMacros); ++u16MacroNumber)
                {
                    resetMacro(u16MacroNumber);
                }
            }
            catch (Exception exc)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _bErrorFound = true;
                    _sErrorDescription = "Reset All Macros failed: " + exc.Message;
                }));
            }
        }

        private void WorkerResetAllMacrosCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Copies the error first, because OnRefreshMacros clears _bErrorFound and
                // _sErrorDescription. The refresh shows its own loading window, and the reset
                // error is shown only after that window closes.
                bool bResetError = _bErrorFound;
                string sResetError = _sErrorDescription;
                OnRefreshMacros(null);
                if (bResetError)
                {
                    ShowError(TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TOOLTIP_TEXT, sResetError);

                }
            }));
        }

        #endregion ToolbarButtonsCommands Methods

        public ICommand MacroSelectionCommand { get; private set; }
        public void OnMacroSelection(object arg)
        {
            if (arg != null)
            {
                try
                {
                    // A value that does not convert to 0..65535 throws here, and its message is
                    // shown in the error dialog. Setting CurrentMacro raises its change events
                    // before the charts are recomputed for the new macro.
                    CurrentMacro = Convert.ToUInt16(arg);
                    updateMemoryUsageData();
                    // Mirrors the selection into the lower toolbar's numeric box, but only when
                    // the box exists and is a ToolbarNumericBox.
                    IToolbarElement elemToolbarMacroNumber = Toolbar.Instance.LowerItems.Where(toolbarElement => toolbarElement.Name == TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME).FirstOrDefault();
                    if (elemToolbarMacroNumber != null)
                    {
                        if (elemToolbarMacroNumber is ToolbarNumericBox)
                        {
                            ((ToolbarNumericBox)elemToolbarMacroNumber).Value = (int)CurrentMacro;
                        }
                    }

                }
                catch (Exception e)
                {
                    ShowError("OnMacroSelection", e.Message);
                }
            }
        }

        #endregion Public Methods

        #region Memory Data Methods

        private void createMemoryUsageData()
        {
            // One Empty grid state per user macro: 64 - 4 = 60 entries.
            _gridStates = new ObservableCollection<MacroGridState>();
            for (ushort u16Cell = 0; u16Cell < (u16CTotalMacros - u16CBiosMacros); ++u16Cell)
            {
                _gridStates.Add(MacroGridState.Empty);
            }
        }
        /// <summary>
        /// Builds the three chart series once, creating each list only while it is still null. With
        /// 4 of 64 macros reserved, the drive bar starts 0.9375 free and 0.0625 reserved, and the
        /// current-macro bar starts fully free.
        /// </summary>
        private void createMemoryUsage()
        {
            // Relative size of the Drive memory reserved for Bios macros
            double dBiosReservedPercent = (double)u16CBiosMacros / (double)u16CTotalMacros;
            // Relative size of the Drive memory left for user macros
            double dBaseSystemMemory = 1 - dBiosReservedPercent;
            
            // Total relative size: first part in graph
            if (_usedMemory == null)
            {
                _usedMemory = new List<DriveMemoryData>() { 
                    new DriveMemoryData("Total Drive Memory", 0.0000), 
                    new DriveMemoryData("Current Macro Memory", 0.0000) 
                };
            }
            if (_freeMemory == null)
            {
                _freeMemory = new List<DriveMemoryData>() { 
                    new DriveMemoryData("Total Drive Memory", dBaseSystemMemory), 
                    new DriveMemoryData("Current Macro Memory", 1.0000) 
                };
            }
            if (_reservedMemory == null)
            {
                _reservedMemory = new List<DriveMemoryData>() { 
                    new DriveMemoryData("Total Drive Memory", dBiosReservedPercent), 
                    new DriveMemoryData("Current Macro Memory", 0.0000) 
                };
            }
            OnPropertyChanged("SelectedStyle");
        }
        private void updateMemoryUsageData()
        {
            // Recomputes the bars from MacrosInfoData. Example: with 256 instructions across all
            // macros and 40 in the current one, the drive bar becomes 256/8192 = 0.03125 used and
            // (8192 - 256 - 512)/8192 = 0.90625 free. The macro bar becomes 40/128 = 0.3125 used
            // and 88/128 = 0.6875 free. A current macro missing from the list gives 0 and 0.
            double dCurrentMemoryUsed = 0.0000;
            double dCurrentMemoryFree = 0.0000;
            double dTotalUsedMemory = 0;
            foreach (DriveMacroInfo MacroInfo in _myMC.MacrosInfoData)
            {
                if (MacroInfo.MacroNumber == _u16CurrentMacro)
                {
                    dCurrentMemoryUsed = (double)MacroInfo.MacroInstructionsCount;
                    dCurrentMemoryFree = (double)u16CMacroSize - (double)MacroInfo.MacroInstructionsCount;
                }
                dTotalUsedMemory += MacroInfo.MacroInstructionsCount;
            }
            // Writes Value on the existing items rather than replacing the lists, so bindings keep
            // the same objects. ElementAt relies on the two-item lists created in
            // createMemoryUsage. The reserved series is never changed after creation.
            _usedMemory.ElementAt(0).Value = dTotalUsedMemory / (double)u16CDriveSize;
            _freeMemory.ElementAt(0).Value = ((double)u16CDriveSize - dTotalUsedMemory - ((double)u16CBiosMacros * (double)u16CMacroSize)) / (double)u16CDriveSize;
            _usedMemory.ElementAt(1).Value = dCurrentMemoryUsed / (double)u16CMacroSize;
            _freeMemory.ElementAt(1).Value = dCurrentMemoryFree / (double)u16CMacroSize;

            // The change is announced through SelectedStyle; no change event is raised for the
            // memory properties themselves.
            OnPropertyChanged("SelectedStyle");
        }

        /// <summary>
        /// Reset a given macro in Drive
        /// </summary>
        /// <param name="i32MacroNumber">Integer value representing macro number to reset</param>
        private void resetMacro(int i32MacroNumber)
        {
            try
            {
                // Writes the macro number to subindex 0x04 of object 0x2c04. A reported write
                // error and any exception from the write both become one exception whose message
                // names the macro. Callers show that message or store it.
                MCObjectIOResult res = _myMC.writeMCObjectToNetworkConfirmed("0x2c04", "0x04", i32MacroNumber.ToString());
                if (res.ErrorFound)
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                throw new Exception("Unable to reset macro " + i32MacroNumber.ToString());
            }
        }

        /// <summary>
        /// Run a given macro in Drive
        /// </summary>
        /// <param name="i32MacroNumber">Integer value representing macro number to run</param>
        private void runMacro(int i32MacroNumber)
        {
            try
            {
                // Same pattern as resetMacro, but using subindex 0x07 of object 0x2c04.
                MCObjectIOResult res = _myMC.writeMCObjectToNetworkConfirmed("0x2c04", "0x07", i32MacroNumber.ToString());
                if (res.ErrorFound)
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                throw new Exception("Unable to run macro " + i32MacroNumber.ToString());
            }
        }
        #endregion Memory Data Methods

        #region RunMacro Toolbar Methods

        private void GetCurrentMacroStatus()
        {
            try
            {
                // Looks the status object up in the drive's object list and keeps it for the
                // polling worker. If the drive has no such object, the status shows N/A.
                mcObj_macroStatus = _myMC.getObjectByIndex("0x2c0a", "0x03");
                if (mcObj_macroStatus != null)
                {
                    MCObjectIOResult res = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                    if (res.ErrorFound)
                    {
                        throw new Exception();
                    }
                    else
                    { 
                        DataTransformer dataTransformer = new DataTransformer();
                        // In this code 255 means running and 0 means stopped. Any other value
                        // leaves the status box as it was and does not start polling.
                        Int32 iMacroExeStatus = dataTransformer.getNumericValue32(res.Object.Value);
                        /* Running status should be updated at every poll, but as MacroSelection changes GUI display mode,
                         *  always coming from another view, then we need to trigger it here */
                        if (iMacroExeStatus == 255)
                        {
                            updateMacroStatus(MACROSTATUS_RUN);
                            if (!_bWorkerGetMacroStatus.IsBusy)
                            {
                                _bWorkerGetMacroStatus.RunWorkerAsync();
                            }
                        }
                        else if (iMacroExeStatus == 0)
                        {
                            updateMacroStatus(MACROSTATUS_STOP);
                        }
                    }
                }
                else
                {
                    updateMacroStatus(MACROSTATUS_NA);
                }
            }
            catch (Exception)
            {
                ShowError("Error found", "Unable to read macro status");
                updateMacroStatus(MACROSTATUS_NA);
            }
        }

        private void WorkerDoGetMacroStatus(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            DataTransformer dataTransformer = new DataTransformer();
            // The poll period comes from the MacrosPollingTime setting and is compared with
            // getEllapsedMilliseconds, so it is in milliseconds.
            uint u32MacroStatusPollTime = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("MacrosPollingTime"));

            MCManager.Models.Timer myTimer = new MCManager.Models.Timer();
            myTimer.getTick();
            // A value of 0 marks that no poll has happened yet, which makes the first pass read
            // the status at once.
            long tickPrevious = 0;
            while (true)
            {
                // On cancellation, one final read updates the status box, then the worker ends
                // with Cancel set. This branch has no catch, so a failed read ends the worker with
                // an error that reaches the empty WorkerGetMacroStatusCompleted.
                if (worker.CancellationPending == true)
                {
                    if (mcObj_macroStatus != null)
                    {
                        MCObjectIOResult res = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                        if (res.ErrorFound)
                        {
                            throw new Exception();
                        }
                        else
                        {
                            Int32 iMacroExeStatus = dataTransformer.getNumericValue32(res.Object.Value);
                            if (iMacroExeStatus == 255)
                            {
                                updateMacroStatus(MACROSTATUS_RUN);
                            }
                            else if (iMacroExeStatus == 0)
                            {
                                updateMacroStatus(MACROSTATUS_STOP);
                            }
                        }
                    }
                    else
                    {
                        updateMacroStatus(MACROSTATUS_NA);
                    }
                    e.Cancel = true;
                    break;
                }
                else
                {
                    double dTimeBetweenPolls;
                    long tick = myTimer.getTick();
                    if (tickPrevious == 0)
                    {
                        dTimeBetweenPolls = u32MacroStatusPollTime;
                    }
                    else
                    {
                        dTimeBetweenPolls = myTimer.getEllapsedMilliseconds(tickPrevious, tick);
                    }
                    
                    // Reads once the period has passed since the previous read ended. The loop
                    // exits when the drive reports 0 or the status object is missing. A read error
                    // shows N/A and polling goes on.
                    if (dTimeBetweenPolls >= u32MacroStatusPollTime)
                    {
                        try
                        {
                            if (mcObj_macroStatus != null)
                            {
                                MCObjectIOResult res = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                                if (res.ErrorFound)
                                {
                                    throw new Exception();
                                }
                                else
                                {
                                    Int32 iMacroExeStatus = dataTransformer.getNumericValue32(res.Object.Value);
                                    if (iMacroExeStatus == 255)
                                    {
                                        /* Macro is still being executed */
                                        updateMacroStatus(MACROSTATUS_RUN);
                                    }
                                    else if (iMacroExeStatus == 0)
                                    {
                                        /* Macro completed execution */
                                        updateMacroStatus(MACROSTATUS_STOP);
                                        e.Cancel = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                updateMacroStatus(MACROSTATUS_NA);
                                e.Cancel = true;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            updateMacroStatus(MACROSTATUS_NA);
                        }
                        // Taken after the read, so the period is the gap between the end of one
                        // read and the start of the next.
                        tickPrevious = myTimer.getTick();
                    }
                    else
                    {
                        // Sleeps for the rest of the period; for example, with a 200 ms period and
                        // 30 ms elapsed it sleeps 170 ms. Cancellation is checked again after
                        // waking.
                        UInt32 uiTimeToSleep = u32MacroStatusPollTime - (UInt32)dTimeBetweenPolls;
                        Thread.Sleep((int)uiTimeToSleep);
                    }
                }
            }
        }

        /// <summary>
        /// Left empty: status and errors are handled inside the DoWork loop.
        /// </summary>
        void WorkerGetMacroStatusCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
        }
        private void addToolbarIcons()
        {
            // UpdateStatusEnabled is held false while items are added and set back to true at the
            // end. If the toolbar has no collections yet, empty ones are created and installed so
            // that this view can add to them.
            Toolbar.Instance.UpdateStatusEnabled = false;
            _upperToolbarItems = Toolbar.Instance.UpperItems;
            if (_upperToolbarItems == null)
            {
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
                Toolbar.Instance.UpperItems = _upperToolbarItems;
            }
            // Copy of the upper items taken before this view adds its own. removeToolbarIcons
            // installs it back.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);
            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
            {
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();
                Toolbar.Instance.LowerItems = _lowerToolbarItems;
            }

            if (_myMC != null)
            {
                ToolbarButton motion_button = new ToolbarButton(TOOLBAR_ITEM_MOTION_BUTTON_NAME, TOOLBAR_ITEM_MOTION_BUTTON_TEXT, "../Resources/motion.png", TOOLBAR_ITEM_MOTION_BUTTON_TOOLTIP_TEXT, null);
                _upperToolbarItems.Add(motion_button);

                ToolbarButton scope_button = new ToolbarButton(TOOLBAR_ITEM_SCOPE_BUTTON_NAME, TOOLBAR_ITEM_SCOPE_BUTTON_TEXT, "../Resources/scope.png", TOOLBAR_ITEM_SCOPE_BUTTON_TOOLTIP_TEXT, null);
                _upperToolbarItems.Add(scope_button);

                ToolbarButton flash_button = new ToolbarButton(TOOLBAR_ITEM_COMPOSER_BUTTON_NAME, TOOLBAR_ITEM_COMPOSER_BUTTON_TEXT, "../Resources/composer.png", TOOLBAR_ITEM_COMPOSER_BUTTON_TOOLTIP_TEXT, null);
                _upperToolbarItems.Add(flash_button);

                ToolbarButton converter_button = new ToolbarButton(TOOLBAR_ITEM_UNITS_BUTTON_NAME, TOOLBAR_ITEM_UNITS_BUTTON_TEXT, "../Resources/converter.png", TOOLBAR_ITEM_UNITS_BUTTON_TOOLTIP_TEXT, null);
                _upperToolbarItems.Add(converter_button);

                ToolbarSeparator sep0 = new ToolbarSeparator(TOOLBAR_ITEM_TOOLS_SEPARATOR_NAME);
                _upperToolbarItems.Add(sep0);

                // Get MotionController drive State
                EStateMachineStatusManaged driveState = EStateMachineStatusManaged.SwitchOnDisabled;
                try
                {
                    // If the state read throws, the buttons are built as for SwitchOnDisabled:
                    // Enable active and Fault Reset inactive.
                    driveState = _myMC.getCurrentState();
                }
                catch (Exception e)
                {
                    ShowError("Error found", e.Message);
                }


                ToolbarButton enableStatus_button;
                ToolbarButton fault_reset_button;
                ToolbarSeparator sepEnable, sepReset;
                try
                {
                    enableStatus_button = new ToolbarButton(TOOLBAR_ITEM_ENABLE_STATUS_BUTTON_NAME, ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, this.ToolbarEnableCommand);
                    fault_reset_button = new ToolbarButton(TOOLBAR_ITEM_FAULT_RESET_BUTTON_NAME, TOOLBAR_ITEM_FAULT_RESET_BUTTON_TEXT, "../Resources/toolbar_freset.png", TOOLBAR_ITEM_FAULT_RESET_BUTTON_TOOLTIP_TEXT, this.FaultResetCommand);
                    // OperationEnabled gets a Disable button. Fault disables Enable and enables
                    // Fault Reset. Any other state allows Enable only.
                    if (driveState == EStateMachineStatusManaged.OperationEnabled)
                    {
                        enableStatus_button = new ToolbarButton(TOOLBAR_ITEM_ENABLE_STATUS_BUTTON_NAME, ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, this.ToolbarEnableCommand);
                        enableStatus_button.IsEnabled = true;
                        fault_reset_button.IsEnabled = false;
                    }
                    else if (driveState == EStateMachineStatusManaged.Fault)
                    {
                        enableStatus_button.IsEnabled = false;
                        fault_reset_button.IsEnabled = true;
                    }
                    else
                    {
                        enableStatus_button.IsEnabled = true;
                        fault_reset_button.IsEnabled = false;
                    }
                    _upperToolbarItems.Add(enableStatus_button);

                    sepEnable = new ToolbarSeparator(TOOLBAR_ITEM_ENABLE_STATUS_SEPARATOR_NAME);
                    _upperToolbarItems.Add(sepEnable);

                    _upperToolbarItems.Add(fault_reset_button);
                    sepReset = new ToolbarSeparator(TOOLBAR_ITEM_FAULT_RESET_SEPARATOR_NAME);
                    _upperToolbarItems.Add(sepReset);
                }
                catch (Exception)
                { 
                    
                }

                ToolbarButton dwl_bios_button = new ToolbarButton(TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_NAME, TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_TEXT, "../Resources/download_bios.png", TOOLBAR_ITEM_DOWNLOAD_BIOS_BUTTON_TOOLTIP_TEXT, this.DownloadBiosCommand);
                _lowerToolbarItems.Add(dwl_bios_button);

                ToolbarSeparator csep00 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_00_NAME);
                _lowerToolbarItems.Add(csep00);

                ToolbarButton refresh_macros_button = new ToolbarButton(TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_NAME, TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_TEXT, "../Resources/refresh.png", TOOLBAR_ITEM_REFRESH_MACROS_BUTTON_TOOLTIP_TEXT, this.RefreshMacrosCommand);
                _lowerToolbarItems.Add(refresh_macros_button);

                ToolbarButton dump_macros_button = new ToolbarButton(TOOLBAR_ITEM_DUMP_MACROS_BUTTON_NAME, TOOLBAR_ITEM_DUMP_MACROS_BUTTON_TEXT, "../Resources/download_Allmacros.png", TOOLBAR_ITEM_DUMP_MACROS_BUTTON_TOOLTIP_TEXT, this.DumpMacrosCommand);
                _lowerToolbarItems.Add(dump_macros_button);

                ToolbarSeparator csep0 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_0_NAME);
                _lowerToolbarItems.Add(csep0);

                // The numeric box starts at 0 and allows 0 to 64 - 4 - 1 = 59, the user macro
                // numbers. It is given SetToolbarMacroNumberCommand, whose handler stores the
                // chosen number.
                _u16ToolbarMacroNumber = 0;
                ToolbarNumericBox run_toolbar_macro_number = new ToolbarNumericBox(TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME, TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT_SIZE,
                    TOOLBAR_ITEM_MACRO_NUMERIC_BOX_WIDTH,
                    TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT, _u16ToolbarMacroNumber, TOOLBAR_ITEM_MACRO_NUMERIC_BOX_MINIMUM_VALUE, u16CTotalMacros - u16CBiosMacros - 1,
                    this.SetToolbarMacroNumberCommand);
                _lowerToolbarItems.Add(run_toolbar_macro_number);
                ToolbarButton run_toolbar_macro = new ToolbarButton(TOOLBAR_ITEM_RUN_MACRO_BUTTON_NAME, TOOLBAR_ITEM_RUN_MACRO_BUTTON_TEXT, "../Resources/run.png", TOOLBAR_ITEM_RUN_MACRO_BUTTON_TOOLTIP_TEXT, this.RunMacroCommand);
                _lowerToolbarItems.Add(run_toolbar_macro);

                ToolbarButton stop_toolbar_macro = new ToolbarButton(TOOLBAR_ITEM_STOP_MACRO_BUTTON_NAME, TOOLBAR_ITEM_STOP_MACRO_BUTTON_TEXT, "../Resources/stop.png", TOOLBAR_ITEM_STOP_MACRO_BUTTON_TOOLTIP_TEXT, this.StopMacroCommand);
                _lowerToolbarItems.Add(stop_toolbar_macro);

                ToolbarButton reset_toolbar_macro = new ToolbarButton(TOOLBAR_ITEM_RESET_MACRO_BUTTON_NAME, TOOLBAR_ITEM_RESET_MACRO_BUTTON_TEXT, "../Resources/reset.png", TOOLBAR_ITEM_RESET_MACRO_BUTTON_TOOLTIP_TEXT, this.ResetMacroCommand);
                _lowerToolbarItems.Add(reset_toolbar_macro);

                ToolbarSeparator csep1 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_1_NAME);
                _lowerToolbarItems.Add(csep1);

                // Kept in status_tbox so that updateMacroStatus can change its text and colour. It
                // starts as N/A and is disabled for input.
                status_tbox = new ToolbarTextBox(TOOLBAR_ITEM_STATUS_TEXTBOX_NAME, TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT, TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE, TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_SIZE, true, TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_COLOR);
                status_tbox.IsEnabled = false;   
                _lowerToolbarItems.Add(status_tbox);

                ToolbarSeparator csep3 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_3_NAME);
                _lowerToolbarItems.Add(csep3);

                ToolbarButton resetAll_toolbar_macro = new ToolbarButton(TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_NAME, TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TEXT, "../Resources/resetAll.png", TOOLBAR_ITEM_RESET_ALL_MACROS_BUTTON_TOOLTIP_TEXT, this.ResetAllMacrosCommand);
                _lowerToolbarItems.Add(resetAll_toolbar_macro);

                ToolbarSeparator csep4 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_4_NAME);
                _lowerToolbarItems.Add(csep4);

                // Shows the lower toolbar row, which removeToolbarIcons hides again.
                Toolbar.Instance.IsLowerVisible = true;
            }
            Toolbar.Instance.UpdateStatusEnabled = true;
        }
        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;
            // Clear empties the live upper collection, the same instance this view added to, and
            // the copy taken in addToolbarIcons is installed in its place. The lower row is
            // emptied and hidden.
            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;
            Toolbar.Instance.LowerItems.Clear();
            Toolbar.Instance.IsLowerVisible = false;
            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        private void updateMacroStatus(UInt32 uiStatus)
        {
            string strMacroStatus;
            Color strStatusColor;
            // Maps a status code to the box's text and colour: STOPPED in red, RUNNING... in
            // green, and anything else N/A in grey.
            switch (uiStatus)
            {
                case MACROSTATUS_STOP:
                    strMacroStatus = "STOPPED";
                    strStatusColor = Color.FromRgb(201, 0, 0); /* Red color */
                    break;
                case MACROSTATUS_RUN:
                    strMacroStatus = "RUNNING...";
                    strStatusColor = Color.FromRgb(10, 105, 11); /* Green color */
                    break;
                case MACROSTATUS_NA:
                default:
                    strMacroStatus = TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE;
                    // Uses 85 in each channel, the same grey as
                    // TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_COLOR.
                    strStatusColor = Color.FromRgb(TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT_SIZE, TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT_SIZE, TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT_SIZE); /* Grey color */
                    break;
            }
            // Needs status_tbox from addToolbarIcons. It is called both from UI handlers and from
            // the polling worker.
            status_tbox.Value = strMacroStatus;
            status_tbox.Color = strStatusColor;
        }
        /// <summary>
        /// Open a pop up window to show an error found during macros data update
        /// </summary>
        /// <param name="sHeader">Data string with error window header text</param>
        /// <param name="sMessage">Data string with error window message text</param>
        private void ShowError(string sHeader, string sMessage)
        {
            // Shows nothing while the drive reports ConnectionLost, so failed calls on a dropped
            // link produce no dialogs. It dereferences _myMC, so a drive must already be chosen.
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow requestUserInput = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                requestUserInput.Owner = Application.Current.MainWindow;
                requestUserInput.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                requestUserInput.ShowDialog();
            }
        }

        #endregion RunMacro Toolbar Methods


    }
}
