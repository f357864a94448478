/*
 * Runs the composer window for one motion controller. It binds that controller's macro file to
 * panes, a property grid, memory charts and a toolbar, and turns toolbar commands into object
 * writes on the controller. Macro selection, function selection and size recalculation call one
 * another so that the current macro, its open pane, the selected function and the memory charts
 * stay in step. Loading, downloading and setting interrupts each ask for confirmation in a modal
 * dialog; its Closed handler sets a flag that is read right after ShowDialog returns. Downloading
 * runs on one BackgroundWorker behind a modal loading window. A second, cancellable worker polls a
 * macro's run status until it reads stopped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

using Telerik.Windows.Controls;   // RadWindow
using System.Windows.Media;

using Microsoft.Practices.Prism.Commands;
using System.IO;

using System.Collections.ObjectModel;
using System.Windows;

// Local
using MCManager.Models;
using MCManager.Views;
using MCManager.ViewModels;

using MCComposer.Models;
using MCComposer.Views;

namespace MCComposer.ViewModels
{
    /// <summary>
    /// View model for one controller's composer window. All state lives in the fields below and is
    /// reached from the UI thread, except where a BackgroundWorker method is noted.
    /// </summary>
    public class ComposerViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        // Macro status
        public const UInt32 MACROSTATUS_NA = 0;
        /// <summary>
        /// STOP and RUN each select their own text and color in updateMacroStatus. NA (0) and any
        /// other code fall to its default branch, which shows the default text.
        /// </summary>
        public const UInt32 MACROSTATUS_STOP = 1;
        public const UInt32 MACROSTATUS_RUN = 2;

        /// <summary>
        /// Status box color when the toolbar is built. updateMacroStatus's default branch uses the
        /// same RGB values, so an NA update looks like the initial state.
        /// </summary>
        private static readonly Color TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_COLOR = Color.FromRgb(0x55, 0x55, 0x55);

        // Constant toolbar parameters
        private const String TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_NAME = "LoadFileMacroButton";
        private const String TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_NAME = "SaveFileMacroButton";

        private const String TOOLBAR_ITEM_SEPARATOR_0_NAME = "ComposerSeparator0";

        private const String TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_NAME = "DownloadAllMacroButton";

        private const String TOOLBAR_ITEM_SEPARATOR_1_NAME = "ComposerSeparator1";

        private const String TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_NAME = "SetInterruptsButton";

        private const String TOOLBAR_ITEM_SEPARATOR_2_NAME = "ComposerSeparator2";

        /// <summary>
        /// Key that OnMacroSelection uses to find the numeric box in ToolbarItems and copy the
        /// selected macro number into it. addToolbarIcons names the box with this same constant.
        /// </summary>
        private const String TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME = "MacroNumBox";
        private const String TOOLBAR_ITEM_RUN_MACRO_BUTTON_NAME = "RunMacroButton";
        private const String TOOLBAR_ITEM_STOP_MACRO_BUTTON_NAME = "StopMacroButton";

        private const String TOOLBAR_ITEM_SEPARATOR_3_NAME = "ComposerSeparator3";

        private const String TOOLBAR_ITEM_STATUS_TEXTBOX_NAME = "StatusTextBox";

        private const String TOOLBAR_ITEM_SEPARATOR_4_NAME = "ComposerSeparator4";

        private const String TOOLBAR_ITEM_GET_INFO_BUTTON_NAME = "GetInfoButton";

        /// <summary>
        /// Shown in the status box before any status read, and returned by MacroNumber when no
        /// macro is selected.
        /// </summary>
        private const String TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE = "N/A";
        private const int TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_SIZE = 80;
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT_SIZE = 85;
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_WIDTH = 50;
        /// <summary>
        /// Lower bound of the macro number box. The upper bound, 59, is passed directly in
        /// addToolbarIcons and matches the 0 to 59 range that the download loop walks.
        /// </summary>
        private const int TOOLBAR_ITEM_MACRO_NUMERIC_BOX_MINIMUM_VALUE = 0;

        private const String TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_TEXT = "Load";
        private const String TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_TOOLTIP_TEXT = "Load Macros From File";
        private const String TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_TEXT = "Save All";
        private const String TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_TOOLTIP_TEXT = "Save Macros To File";
        private const String TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TEXT = "Download All";
        private const String TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT = "Download All Macros";
        private const String TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_TEXT = "Set Interruptions";
        private const String TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_TOOLTIP_TEXT = "Set Macros Interruptions";
        private const String TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT = "Macro Access: ";
        private const String TOOLBAR_ITEM_RUN_MACRO_BUTTON_TEXT = "Run";
        private const String TOOLBAR_ITEM_RUN_MACRO_BUTTON_TOOLTIP_TEXT = "Run Macro";
        private const String TOOLBAR_ITEM_STOP_MACRO_BUTTON_TEXT = "Stop";
        private const String TOOLBAR_ITEM_STOP_MACRO_BUTTON_TOOLTIP_TEXT = "Stop Macro";
        private const String TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT = "Program Status:";
        private const String TOOLBAR_ITEM_GET_INFO_BUTTON_TEXT = "Info";
        private const String TOOLBAR_ITEM_GET_INFO_BUTTON_TOOLTIP_TEXT = "Get more info";

        // Const objects for interruptions management
        private const string sCInterruptVectorIndex = "0x2c07";
        /// <summary>
        /// Object indexes used by OnSetInterruptions for the per-interrupt macro number and enable
        /// bit. In both lookups, each interruption's InterruptVector is the subindex.
        /// </summary>
        private const string sCInterruptEnableIndex = "0x2c08";

        // Drive details
        private MotionController _myMC;

        // Drive detials delegates
        private NameChangedDelegate _nameChangedDelegate;
 
        private RadWindow _window;
        private string _sWindowHeader;

        /// <summary>
        /// Per-drive composer file from ComposerFileManager. It is re-fetched after a file load and
        /// set to null in onWindowClosed.
        /// </summary>
        private ComposerFile _composerFile;
        private ComposerMacro _currentMacro;
        private IComposerFunction _selectedFunction;

        private string _sButtonStyle;

        /// <summary>
        /// Chart collections. They are created on the first OnSizeRecalc, then cleared and refilled
        /// in place on each later call, so bound controls keep the same instances.
        /// </summary>
        private ObservableCollection<DriveMemoryData> _macroMemoryUsage;
        private ObservableCollection<DriveMemoryData> _driveMemoryUsage;

        /// <summary>
        /// Pane group bound from the view. Its setter also registers it in _paneGroups, which
        /// GetPane and RefreshAllPanes search.
        /// </summary>
        private RadPaneGroup _macroPanes;
        private ObservableCollection<RadPaneGroup> _paneGroups;

        private RadPropertyGrid _propertyGrid;

        /// <summary>
        /// Macro number that OnRunMacro writes. It is set to 0 when the toolbar is built and
        /// changed only by OnSetToolbarMacroNumber.
        /// </summary>
        private UInt16 _u16ToolbarMacroNumber;
        private ObservableCollection<IToolbarElement> _toolbarItems;

        // Download All macros parameters
        private BackgroundWorker _bWorkerDownloadAllMacros;
        /// <summary>
        /// State shared with the download worker. The worker sets _bErrorFound and
        /// _sErrorDescription through the dispatcher; WorkerDownloadAllMacrosCompleted reads them
        /// and closes the loading window through _loadingViewModel.
        /// </summary>
        private LoadingWindow _loadingWindow;
        private LoadingViewModel _loadingViewModel;
        private bool _bErrorFound;
        private String _sErrorDescription;

        // Check macro status parameters
        private BackgroundWorker _bWorkerGetMacroStatus;

        /// <summary>
        /// Finds the controller by name, online first and then offline. Every later line
        /// dereferences _myMC, so the name must match one of the two lists. Order matters here: the
        /// commands are created before addToolbarIcons because the toolbar buttons capture those
        /// command instances, and OnSizeRecalc runs after the toolbar exists so it can enable or
        /// disable Download All.
        /// </summary>
        public ComposerViewModel(String sDriveName)
        {
            _myMC = MCManagerClass.Instance.getOnlineMCByName(sDriveName);
            if (_myMC == null)
                _myMC = MCManagerClass.Instance.getOfflineMCByName(sDriveName);
            // Sets the initial window header. The same handler is registered on the controller
            // below, so later renames update the header.
            OnDriveNameChanged("", sDriveName);

            // Marks the window as open on the controller; onWindowClosed clears the flag.
            _myMC.ComposerWindowOpen = true;

            // Add the Delegate to update Drive Name
            _nameChangedDelegate = new NameChangedDelegate(OnDriveNameChanged);

            _myMC.addNameDelegate(_nameChangedDelegate);

            // Composer FILE
            _composerFile = ComposerFileManager.Instance.GetDriveFile(sDriveName);
            // The file was assigned straight to the field, so the FileName binding is told to read
            // the name from the newly fetched file.
            OnPropertyChanged("FileName");

            // Other
            CurrentMacro = null;
            // Assigned through the setters so the bindings for CurrentMacro, MacroNumber,
            // MacroDescription, MacroDescriptionEnabled and SelectedFunction start in their empty
            // state.
            SelectedFunction = null;

            // Init commands
            _paneGroups = new ObservableCollection<RadPaneGroup>();
            InfoLinkCommand = new DelegateCommand<object>(OnInfoLink);
            SizeRecalcCommand = new DelegateCommand<object>(OnSizeRecalc);
            MacroSelectionCommand = new DelegateCommand<object>(OnMacroSelection);
            FunctionSelectionCommand = new DelegateCommand<object>(OnFunctionSelection);

            LoadMacroFileCommand = new DelegateCommand<object>(OnLoadMacroFile);
            SaveMacrosFileCommand = new DelegateCommand<object>(OnSaveMacrosFile);

            DownloadAllMacrosCommand = new DelegateCommand<object>(OnDownloadAllMacros);
            SetInterruptionsCommand = new DelegateCommand<object>(OnSetInterruptions);

            SetToolbarMacroNumberCommand = new DelegateCommand<object>(OnSetToolbarMacroNumber);
            RunMacroCommand = new DelegateCommand<object>(OnRunMacro);
            StopMacroCommand = new DelegateCommand<object>(OnStopMacro);

            // The same command instance is also given to the controller as ComposerCloseCommand,
            // so code holding the controller can close this window.
            CloseCommand = new DelegateCommand<object>(OnClose);

            // Add close command to Motion Controller
            _myMC.ComposerCloseCommand = CloseCommand;

            // Init Download All macros worker
            _bWorkerDownloadAllMacros = new BackgroundWorker();
            // The download worker is not cancellable. It reports failure through _bErrorFound and
            // _sErrorDescription rather than through the completion event's Error.
            _bWorkerDownloadAllMacros.DoWork += new DoWorkEventHandler(this.WorkerDoDownloadAllMacros);
            _bWorkerDownloadAllMacros.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.WorkerDownloadAllMacrosCompleted);

            // Init Check Macro Status worker
            _bWorkerGetMacroStatus = new BackgroundWorker();
            // Cancellation is enabled so OnStopMacro can end the polling loop in
            // WorkerDoGetMacroStatus.
            _bWorkerGetMacroStatus.WorkerSupportsCancellation = true;
            _bWorkerGetMacroStatus.DoWork += new DoWorkEventHandler(this.WorkerDoGetMacroStatus);
            _bWorkerGetMacroStatus.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.WorkerGetMacroStatusCompleted);

			// Reads the command properties created above and stores the Download All button and
			// the status box for later updates.
			addToolbarIcons();
            // Fills both charts with the empty-macro state and sets Download All from the file's
            // used memory.
            OnSizeRecalc(null);

            // Update drive status
            if (_myMC.Type == MotionControllerType.ETHERCAT_IGNITION_MANAGER)
                GetCurrentMacroStatus();
        }

        // COMMON FUNCTIONS

        // Window attribute
        public RadWindow Window
        {
            get { return _window; }
            set
            {
                _window = value;
                OnPropertyChanged("Window");
            }
        }

        public String WindowHeader
        {
            get { return _sWindowHeader; }
            set
            {
                _sWindowHeader = value;
                OnPropertyChanged("WindowHeader");
            }
        }

        public ObservableCollection<IToolbarElement> ToolbarItems
        {
            get { return _toolbarItems; }
            set
            {
                _toolbarItems = value;
                OnPropertyChanged("ToolbarItems");
            }
        }

        // Aux variables
        public ComposerFile ComposerFile
        {
            get { return _composerFile; }
        }

        /// <summary>
        /// Reads and writes the composer file's Name directly. The setter raises FileName so the
        /// title and the save dialog's default name follow.
        /// </summary>
        public string FileName
        {
            get { return _composerFile.Name; }
            set
            {
                _composerFile.Name = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Wraps the file's Interruptions collection. OnLoadMacroFile replaces it through this
        /// setter so bindings pick up the new collection.
        /// </summary>
        public ObservableCollection<ComposerInterruption> InterruptionsInfo
        {
            get { return _composerFile.Interruptions; }
            set
            {
                _composerFile.Interruptions = value;
                OnPropertyChanged("InterruptionsInfo");
            }
        }

        public String SelectedStyle
        {
            get { return _sButtonStyle; }
            set
            {
                _sButtonStyle = value;
                OnPropertyChanged("SelectedStyle");
            }
        }

        public ObservableCollection<DriveMemoryData> MacroMemoryUsage
        {
            get { return _macroMemoryUsage; }
            set
            {
                _macroMemoryUsage = value;
                OnPropertyChanged("MacroMemoryUsage");
            }
        }

        public ObservableCollection<DriveMemoryData> DriveMemoryUsage
        {
            get { return _driveMemoryUsage; }
            set
            {
                _driveMemoryUsage = value;
                OnPropertyChanged("DriveMemoryUsage");
            }
        }

        public RadPaneGroup MacroPanes
        {
            get { return _macroPanes; }
            set
            {
                _macroPanes = value;
                OnPropertyChanged("MacroPanes");
                // AddPaneGroup ignores a group it already holds, so rebinding the same group does
                // not register it twice.
                AddPaneGroup(_macroPanes);
            }
        }

        public RadPropertyGrid PropertyGrid
        {
            get { return _propertyGrid; }
            set
            {
                _propertyGrid = value;
                OnPropertyChanged("PropertyGrid");
            }
        }

        public ComposerMacro CurrentMacro
        {
            get { return _currentMacro; }
            set
            {
                // MacroNumber, MacroDescription and MacroDescriptionEnabled have no backing fields
                // and are computed from _currentMacro, so all of them are raised whenever the
                // macro changes.
                _currentMacro = value;

                OnPropertyChanged("CurrentMacro");
                OnPropertyChanged("MacroNumber");
                OnPropertyChanged("MacroDescription");
                OnPropertyChanged("MacroDescriptionEnabled");
            }
        }

        /// <summary>
        /// Also used as the pane title and header. GetPane matches headers against this string, so
        /// a macro's pane is found by its number as text.
        /// </summary>
        public String MacroNumber
        {
            get
            {
                if (_currentMacro != null)
                    return _currentMacro.Number.ToString();
                else
                    return TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE;
            }
        }

        public String MacroDescription
        {
            get
            {
                if (_currentMacro != null)
                    return _currentMacro.Description;
                else
                    return "";
            }
            set
            {
                // With no macro selected the value is discarded, but the change is still raised,
                // so a bound box re-reads "" and reverts.
                if (_currentMacro != null)
                {
                    _currentMacro.Description = value;
                }
                OnPropertyChanged("MacroDescription");
            }
        }

        /// <summary>
        /// True only while a macro is selected, so the description can't be edited without a
        /// target.
        /// </summary>
        public Boolean MacroDescriptionEnabled
        {
            get
            {
                if (_currentMacro != null)
                    return true;
                else
                    return false;
            }
        }

        public IComposerFunction SelectedFunction
        {
            get { return _selectedFunction; }
            set
            {
                _selectedFunction = value;
                OnPropertyChanged("SelectedFunction");
            }
        }

        // Other commands
        public ICommand InfoLinkCommand { get; private set; }
        /// <summary>
        /// Opens a fixed documentation address through the shell, which hands it to the system's
        /// default handler.
        /// </summary>
        public void OnInfoLink(Object arg)
        {
            System.Diagnostics.Process.Start("http://doc.example/display/macros/Macros+Programming");
        }

        public ICommand MacroSelectionCommand { get; private set; }
        /// <summary>
        /// Accepts a bare number convertible to UInt16, or a two-item list of a boxed UInt16 and an
        /// IComposerFunction; the list form is the shape forwarded to FunctionSelectionCommand.
        /// Null clears the selection. An argument that fits neither form is ignored without a
        /// message. Example: with macro 5 current, the list (3, f) selects macro 3 and updates the
        /// box and charts. It activates pane "3" and asks for f, or creates that pane when none
        /// exists.
        /// </summary>
        public void OnMacroSelection(Object arg)
        {
            UInt16 u16Destination = 0;
            IComposerFunction sIComposerFunction = null;
            
            if (arg != null)
            {
                try
                {
                    // Get destination
                    var tmp = arg as List<Object>;

                    if (tmp == null)
                    {
                        // Convert.ToUInt16 accepts boxed numbers and numeric strings. A value
                        // above 65535 or non-numeric text throws, and the catch drops the
                        // selection.
                        u16Destination = Convert.ToUInt16(arg);
                    }
                    else
                    {
                        // This unboxing cast needs the first item to be exactly a boxed UInt16. A
                        // boxed Int32 throws InvalidCastException and the selection is dropped.
                        u16Destination = (UInt16)tmp.ElementAt(0);
                        sIComposerFunction = (IComposerFunction)tmp.ElementAt(1);
                    }
                }
                catch (Exception)
                {
                    return;
                }

                // Reselecting the current macro returns here, so a repeat click neither
                // recalculates the charts nor touches the panes.
                if (CurrentMacro != null && CurrentMacro.Number == u16Destination)
                    return;

                // Copies the chosen number into the toolbar box. The box exists only for
                // controllers that get the full toolbar, so a missing box is skipped.
                IToolbarElement toolbarMacroNumberCount = _toolbarItems.Where(toolbarElement => toolbarElement.Name == TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME).FirstOrDefault();
                if (toolbarMacroNumberCount != null && toolbarMacroNumberCount is ToolbarNumericBox)
                {
                    ((ToolbarNumericBox)toolbarMacroNumberCount).Value = (Int32)u16Destination;
                }

                try
                {
                    // Any exception from this point on, whether from GetMacro, pane lookup or view
                    // creation, is shown as one "Unable to Select Macro" error.
                    CurrentMacro = _composerFile.GetMacro(u16Destination);
                    // Runs after CurrentMacro is set so the macro chart shows the newly chosen
                    // macro.
                    OnSizeRecalc(null);
                    // Looks up by MacroNumber, which now reflects the new CurrentMacro, because
                    // panes are titled with that text.
                    RadPane pane = GetPane(MacroNumber);
                    if (pane != null)
                    {
                        pane.IsActive = true;

                        // An existing pane only needs activating, so the function from the
                        // argument is forwarded in the same (number, function) shape that
                        // OnFunctionSelection unpacks. The number already equals the current
                        // macro, so that method won't switch macros again.
                        List<Object> list = new List<Object>();
                        list.Add(u16Destination);
                        list.Add(sIComposerFunction);
                        FunctionSelectionCommand.Execute(list);
                        list.Clear();
                    }
                    else
                    {
                        // The new MacroView gets the selection, size and function commands plus
                        // RefreshPropertyGrid, so actions inside the pane come back through this
                        // view model. In this branch the function from the argument is not
                        // forwarded.
                        RadPane newPane = new RadPane
                        {
                            Title = MacroNumber,
                            Header = MacroNumber,
                            Content = (new MacroView(Window, _myMC, _currentMacro, MacroSelectionCommand, SizeRecalcCommand, FunctionSelectionCommand, RefreshPropertyGrid))
                        };
                        MacroPanes.Items.Add(newPane);
                    }
                }
                catch (Exception)
                {
                    ShowError("Error", "Unable to Select Macro");
                }
            }
            else
            {
                // Null clears the current macro, and the macro chart falls back to Used 0 and
                // Empty 1.
                CurrentMacro = null;
                OnSizeRecalc(null);
            }
        }

        public ICommand SizeRecalcCommand { get; private set; }
        /// <summary>
        /// Rebuilds both chart collections after anything that can change sizes or the selection.
        /// Macro values are divided by 128, so a macro with UsedMemory 32 and FreeMemory 96 shows
        /// 0.25 Used and 0.75 Empty. Clearing and refilling keeps the same collection instances,
        /// and the explicit OnPropertyChanged calls make bindings re-read them.
        /// </summary>
        public void OnSizeRecalc(Object arg)
        {
            // Update Memory Used in current Macro
            if (_macroMemoryUsage == null)
                _macroMemoryUsage = new ObservableCollection<DriveMemoryData>();
            else
                _macroMemoryUsage.Clear();

            if (_driveMemoryUsage == null)
                _driveMemoryUsage = new ObservableCollection<DriveMemoryData>();
            else
                _driveMemoryUsage.Clear();

            if (_currentMacro != null)
            {
                _macroMemoryUsage.Add(new DriveMemoryData("Used", (double)_currentMacro.Memory.UsedMemory / 128d));
                _macroMemoryUsage.Add(new DriveMemoryData("Empty", (double)_currentMacro.Memory.FreeMemory / 128d));
                OnPropertyChanged("MacroMemoryUsage");
            }
            else
            {
                // With no macro selected the chart still gets two entries, 0 and 1, so the chart
                // shows the macro as all empty.
                _macroMemoryUsage.Add(new DriveMemoryData("Used", 0));
                _macroMemoryUsage.Add(new DriveMemoryData("Empty", 1));
                OnPropertyChanged("MacroMemoryUsage");
            }

            // Update Total Memory Used
            _composerFile.RecalcMemoryUsage();
            // RecalcMemoryUsage runs first so Reserved, Used and Free reflect the current macros.
            // Each value is divided by 8192, so Used 4096 appears as 0.5.
            _driveMemoryUsage.Add(new DriveMemoryData("Reserved", (double)_composerFile.Memory.ReservedMemory / 8192d));
            _driveMemoryUsage.Add(new DriveMemoryData("Used", (double)_composerFile.Memory.UsedMemory / 8192d));
            _driveMemoryUsage.Add(new DriveMemoryData("Empty", (double)_composerFile.Memory.FreeMemory / 8192d));
            OnPropertyChanged("DriveMemoryUsage");

            // Update download All Macros button status
            updateDownloadAllButton(_composerFile.Memory.UsedMemory > 0);

            // Update grid style
            OnPropertyChanged("SelectedStyle");
        }

        public ICommand FunctionSelectionCommand { get; private set; }
        /// <summary>
        /// Expects a two-item list of a boxed UInt16 macro number and an IComposerFunction; null
        /// does nothing. If another macro is current, that macro is selected first by its bare
        /// number, so OnMacroSelection does not send a function back here and the two methods don't
        /// loop. With no macro current, no switch happens. Selecting the function already selected
        /// returns without refreshing the grid. Any cast or index error is shown as "Unable to
        /// Select Function".
        /// </summary>
        public void OnFunctionSelection(Object arg)
        {
            try
            {
                if (arg != null)
                {
                    // An argument that is not a List<Object> leaves tmp null. The ElementAt call
                    // below then throws and lands in the catch.
                    var tmp = arg as List<Object>;

                    // Check that the function is from current selected macro. If not, change to that macro first
                    UInt16 macroVal = (UInt16)tmp.ElementAt(0);

                    if (CurrentMacro != null && CurrentMacro.Number != macroVal)
                        OnMacroSelection(macroVal);

                    IComposerFunction value = (IComposerFunction)tmp.ElementAt(1);

                    // Check if it is the same function
                    if (SelectedFunction != null && SelectedFunction == value)
                        return;

                    SelectedFunction = value;
                    RefreshPropertyGrid();
                }
            }
            catch (Exception)
            {
                ShowError("Error", "Unable to Select Function");
            }
        }

        public ICommand LoadMacroFileCommand { get; private set; }
        /// <summary>
        /// Lets the user pick a .ximf file and asks for confirmation. It then loads the file into a
        /// separate object and merges its macros and interruptions into the drive's file. Finally
        /// it refreshes the panes, the current macro and the charts. Cancelling either dialog
        /// returns with nothing changed. Load errors are reported with the file name; errors in the
        /// dialogs or in the path split fall to the outer catch.
        /// </summary>
        public void OnLoadMacroFile(Object arg)
        {
            try
            {
                // Configure open file dialog box
                var dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.DefaultExt = ".ximf";
                dialog.Filter = "Xml Jallanex Macros File|*.ximf"; // Filter files by extension

                // Show open file dialog box
                var result = dialog.ShowDialog();

                String sPath = "";
                String sFileName = "";

                // Process open file dialog box results
                if (result == true)
                {
                    // Get path and file name
                    String fullPath = dialog.FileName;
                    // Splits on backslashes into a folder with a trailing separator plus a bare
                    // name, the pair LoadComposerFile takes. For example, C:\m\a.ximf gives sPath
                    // "C:\m\" and sFileName "a.ximf".
                    string[] pathItems = fullPath.Split('\\');

                    for (int i = 0; i < pathItems.Length - 1; i++)
                    {
                        sPath = sPath + pathItems[i] + "\\";
                    }
                    sFileName = pathItems[pathItems.Length - 1];
                }
                else
                    return;

                // Ask user confirmation
                _bLoadFile = false;
                // _bLoadFile was reset just above, and only OnClosedLoadFile sets it, on a true
                // result. ShowDialog blocks, so the flag is final when it is checked below.
                var sHeader = "Load File";
                var sMessage = "Actual local macros will be lost.\nContinue anyway?";
                var inputWindow = new UserInteractionWindow(UserWindowType.YesNo, sHeader, sMessage);

                inputWindow.Owner = Window;
                inputWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // Register on closed event
                inputWindow.Closed += OnClosedLoadFile;

                inputWindow.ShowDialog();

                // Read file and update macros
                if (_bLoadFile == true)
                {
                    try
                    {
                        // Loads into a separate object so the current macros stay untouched until
                        // the merge below decides what to keep.
                        ComposerFile auxComposerFile = ComposerFileManager.Instance.LoadComposerFile(sPath, sFileName, RefreshPropertyGrid, _myMC);
                        
                        if (auxComposerFile.Macros != null)
                        {
                            // Inicializamos en el caso de que el número de macros sea el correcto
                            FileName = sFileName;
                            // With equal counts the loaded collection is taken as a whole.
                            // Otherwise a new collection is built in the current file's order:
                            // each loaded macro whose Number matches is used, and the existing
                            // macro is kept where none matches. Loaded macros with numbers not in
                            // the current file are dropped. Example: current 0 to 59 and loaded
                            // {0, 5} gives loaded 0 and 5 with the 58 existing others.
                            if (auxComposerFile.Macros.Count == _composerFile.Macros.Count)
                            {
                                _composerFile.Macros = auxComposerFile.Macros;
                            }
                            else
                            {
                                // Si el archivo es incorrecto mezclamos la información del archivo con el que ya había, y la información incorrecta
                                // no sobrescribe.
                                ObservableCollection<ComposerMacro> macrosCollection = new ObservableCollection<ComposerMacro>();
                                foreach (var macro_1 in _composerFile.Macros)
                                {
                                    var encontrado = false;
                                    foreach (var macro_2 in auxComposerFile.Macros)
                                    {
                                        if (macro_1.Number == macro_2.Number)
                                        {
                                            macrosCollection.Add(macro_2);
                                            encontrado = true;
                                        }
                                    }
                                    if (!encontrado)
                                    {
                                        macrosCollection.Add(macro_1);
                                    }
                                }

                                _composerFile.Macros = macrosCollection;
                            }
                        }
                        // Init Interruptions
                        if (auxComposerFile.Interruptions.Count > 0)
                        {
                            // Interruptions are replaced only when the loaded file has at least
                            // one, so a file without them keeps the current assignments.
                            InterruptionsInfo = auxComposerFile.Interruptions;
                        }

                        // Update drive name and refresh panes
                        _composerFile = ComposerFileManager.Instance.GetDriveFile(_myMC.Name);
                        // The file is re-read from the manager by the controller's current name,
                        // and the panes and current macro below are refreshed from what it
                        // returns.
                        OnPropertyChanged("FileName");

                        // Asks every MacroView to rebuild its function list from the merged
                        // macros.
                        RefreshAllPanes();
                        // The current macro is looked up again by number because the old instance
                        // may have been replaced in the merged collection.
                        if (_currentMacro != null)
                        {
                            // Refresh current macro info
                            CurrentMacro = _composerFile.GetMacro(_currentMacro.Number);
                        }
                        OnSizeRecalc(null);
                    }
                    catch (Exception e)
                    {
                        ShowError("Load File", "ERROR: Unable to Load " + sFileName + ". " + e.Message);
                    }

                }
            }
            catch (Exception e)
            {
                ShowError("Load File", "Error Loading: " + e.Message);
            }
        }

        private Boolean _bLoadFile = false;
        private void OnClosedLoadFile(object sender, WindowClosedEventArgs e)
        {
            // Only an explicit true result confirms. Closing the dialog any other way leaves the
            // flag false, so nothing is loaded.
            if (e.DialogResult == true)
            {
                _bLoadFile = true;
            }
        }

        public ICommand SaveMacrosFileCommand { get; private set; }
        /// <summary>
        /// The file name's ending, in any letter case, decides the format. A .ximf name saves the
        /// whole composer file, interruptions included, and adopts the new name as FileName. A .mlm
        /// name converts each macro with getMacroCode and writes only that code, leaving FileName
        /// unchanged. A name ending in neither writes nothing. Any exception is shown with its
        /// message.
        /// </summary>
        public void OnSaveMacrosFile(Object arg)
        {
            try
            {
                // Configure save file dialog box 
                var dialog = new Microsoft.Win32.SaveFileDialog();
                // Seeds the dialog with the current name so a plain save overwrites the same file.
                dialog.FileName = FileName;
                dialog.DefaultExt = ".ximf";
                dialog.Filter = "Xml Jallanex Macros File|*.ximf|MotionLab Macro|*.mlm";

                // Show save file dialog box
                var result = dialog.ShowDialog();

                String sFileName;
                String sPath;
                // Process save file dialog box results
                if (result == true)
                {
                    // Get path and file name
                    String fullPath = dialog.FileName;
                    // Same folder and name split as in OnLoadMacroFile, because the file manager
                    // and serializer both take the two parts separately.
                    string[] pathItems = fullPath.Split('\\');
                    sPath = "";

                    for (int i = 0; i < pathItems.Length - 1; i++)
                    {
                        sPath = sPath + pathItems[i] + "\\";
                    }
                    sFileName = pathItems[pathItems.Length - 1];

                    if (sFileName.EndsWith(".ximf", true, CultureInfo.InvariantCulture))
                    {
                        ComposerFileManager.Instance.SaveMacrosToFile(sPath, sFileName, _composerFile);
                        FileName = sFileName;
                    }
                    else
                    {
                        if (sFileName.EndsWith(".mlm", true, CultureInfo.InvariantCulture))
                        {
                            MacroFileSerializer outputStructure = new MacroFileSerializer();

                            // Create the output structure
                            ObservableCollection<EmclMacro> macroObservableCollection = new ObservableCollection<EmclMacro>();
                            // Macros are converted in collection order, so the .mlm output follows
                            // the file's macro order.
                            foreach (ComposerMacro macro in _composerFile.Macros)
                            {
                                macroObservableCollection.Add(macro.getMacroCode());
                            }

                            outputStructure.SaveMacrosToMlmFile(sPath, sFileName, macroObservableCollection);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ShowError("SaveMacroFile", "Unable to save file: " + e.Message);
            }
        }

        public ICommand DownloadAllMacrosCommand { get; private set; }
        /// <summary>
        /// After a Yes answer, starts the download worker and then shows a modal loading window.
        /// The worker's completion handler closes that window through _loadingViewModel. The worker
        /// starts before the window is built, so the download runs while ShowDialog blocks this
        /// thread. A No answer returns with nothing written.
        /// </summary>
        public void OnDownloadAllMacros(Object arg)
        {
            // Reset before the dialog so only this dialog's answer counts.
            bExecuteDownload = false;

            // Get user answer for confirmation
            String sHeader = TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT;
            String sMessage = "This will re-write all macros code in Drive and motor movement will be stopped. Are you sure to continue?";

            UserInteractionWindow inputWindow = new UserInteractionWindow(UserWindowType.YesNo, sHeader, sMessage);
            inputWindow.Owner = Window;
            inputWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            inputWindow.Closed += OnClosedDownloadAllMacros;

            inputWindow.ShowDialog();

            // Check for confirmation
            if (bExecuteDownload == true)
            {
                try
                {
                    // Init worker parameters
                    _bErrorFound = false;
                    // The error fields are cleared before each run so a failure from an earlier
                    // download isn't reported again.
                    _sErrorDescription = "";

                    if (_bWorkerDownloadAllMacros.IsBusy != true)
                    {
                        _bWorkerDownloadAllMacros.RunWorkerAsync();
                    }

                    // Create loading view model
                    _loadingViewModel = new LoadingViewModel();
                    // IsBusy and Message drive the loading window's busy display. The completion
                    // handler clears IsBusy and calls OnClose to dismiss it.
                    _loadingViewModel.IsBusy = true;

                    _loadingViewModel.Message = "Downloading All Macros to Drive..";

                    // Instantiate the loading window
                    _loadingWindow = new MCManager.Views.LoadingWindow();
                    _loadingWindow.Height = 150;
                    _loadingWindow.Width = 250;
                    _loadingWindow.Owner = Window;
                    _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _loadingWindow.Header = "Please wait";
                    _loadingWindow.Background = (Brush)(new BrushConverter().ConvertFrom("#FF636363"));            // New window background
                    _loadingWindow.ModalBackground = (Brush)(new BrushConverter().ConvertFrom("#FFFF0000"));        // Parent overlay 
                    _loadingWindow.ResizeMode = ResizeMode.NoResize;
                    _loadingWindow.CanMove = false;
                    _loadingWindow.setDataContext(_loadingViewModel);

                    // Blocks until WorkerDownloadAllMacrosCompleted closes the window through the
                    // view model.
                    _loadingWindow.ShowDialog();
                }
                catch (Exception e)
                {
                    ShowError(TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT, e.Message);
                }
            }
        }

        private Boolean bExecuteDownload = false;
        private void OnClosedDownloadAllMacros(object sender, WindowClosedEventArgs e)
        {
            // Only an explicit true result sets the flag that OnDownloadAllMacros checks after
            // ShowDialog returns.
            if (e.DialogResult == true)
            {
                bExecuteDownload = true;
            }
        }

        /// <summary>
        /// Runs on a worker thread. It stops motion, waits 200 ms, then for each macro number 0 to
        /// 59 resets the macro and writes its instructions with confirmed writes. The first failed
        /// reset or write throws, ending the whole download and leaving later macros unwritten.
        /// MacrosInfoUpdated is cleared only when every macro has been handled without error.
        /// </summary>
        private void WorkerDoDownloadAllMacros(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Stop drive movement, just in case
                _myMC.StopMovement();
                Thread.Sleep(200);

                // Check all macros
                for (UInt16 u16Macro = 0; u16Macro < 60; u16Macro++)
                {
                    // Download current macro
                    ComposerMacro auxComposerMacro = _composerFile.GetMacro(u16Macro);
                    EmclMacro auxEmclMacro = auxComposerMacro.getMacroCode();

                    // Only download if there is anything to download
                    if (auxEmclMacro.Instructions.Count > 1)   // 1 instruction is from the MacroStart function!
                    {
                        // The reset comes before the writes so the new instructions replace the
                        // old code for this macro.
                        ResetMacro(u16Macro);

                        foreach (MacroInstruction instruction in auxEmclMacro.Instructions)
                        {
                            // Instructions with an empty Index carry no object write and are
                            // passed over.
                            if (instruction.Index != "")
                            {
                                MCObjectIOResult dsIOResult = _myMC.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value);
                                if (dsIOResult.ErrorFound == true)
                                {
                                    // The controller's error text becomes the message shown to the
                                    // user after "Download All Macros failed: ".
                                    throw new Exception(dsIOResult.ErrorInfo.ErrorInfo);
                                }
                            }
                        }
                    }
                }

                // Reset macros information override
                _myMC.MacrosInfoUpdated = false;
            }
            catch (Exception exception)
            {
                // Invoke blocks until the UI thread has set the fields, so they hold their values
                // before RunWorkerCompleted reads them.
                System.Windows.Application.Current.Dispatcher.Invoke(
                    DispatcherPriority.Normal,
                    new Action(
                        () =>
                          {
                              _bErrorFound = true;
                              _sErrorDescription = "Download All Macros failed: " + exception.Message;
                          }));
            }
        }

        /// <summary>
        /// Writes the macro number to subindex 0x04 of object 0x2c04 with a confirmed write. A
        /// reported error and any exception from the write both become one "Unable to reset macro
        /// N" exception, which ends WorkerDoDownloadAllMacros.
        /// </summary>
        private void ResetMacro(UInt32 u32MacroNumber)
        {
            try
            {
                MCObjectIOResult dsIOResult = _myMC.writeMCObjectToNetworkConfirmed("0x2c04", "0x04", u32MacroNumber.ToString());
                if (dsIOResult.ErrorFound)
                    throw new Exception();
            }
            catch (Exception)
            {
                throw new Exception("Unable to reset macro " + u32MacroNumber.ToString());
            }
        }

        /// <summary>
        /// Clears the busy state and closes the loading window, which lets OnDownloadAllMacros
        /// return from ShowDialog. Only then is a recorded error shown.
        /// </summary>
        private void WorkerDownloadAllMacrosCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);

            if (_bErrorFound == true)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() => ShowError(TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT, _sErrorDescription)));
            }
        }

        public ICommand SetInterruptionsCommand { get; private set; }
        /// <summary>
        /// After a Yes answer, stops motion and waits 200 ms. For each interruption it writes its
        /// macro number to the vector object and its enable bit to the enable object, looking both
        /// up with InterruptVector as the subindex. Each write sits in its own try, so a missing
        /// object or a failed write skips only that write. No error is shown to the user in any
        /// case.
        /// </summary>
        public void OnSetInterruptions(Object arg)
        {
            bSetInterruptions = false;

            // Get user answer for confirmation
            String sHeader = TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT;
            String sMessage = "This will re-write all interruptions in Drive and motor movement will be stopped. Are you sure to continue?";

            UserInteractionWindow inputWindow = new UserInteractionWindow(UserWindowType.YesNo, sHeader, sMessage);
            inputWindow.Owner = Window;
            inputWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            inputWindow.Closed += OnClosedSetInterruptions;

            inputWindow.ShowDialog();

            // Check for confirmation
            try
            {
                if (bSetInterruptions == true)
                {
                    // Stop drive movement, just in case
                    _myMC.StopMovement();
                    Thread.Sleep(200);

                    // A file without interruptions loops over nothing; movement has still been
                    // stopped.
                    if (InterruptionsInfo != null)
                    {
                        foreach (ComposerInterruption interruption in InterruptionsInfo)
                        {
                            try
                            {
                                // Update macro number
                                MCObject dsObjectTmp = _myMC.getObjectByIndex(sCInterruptVectorIndex, interruption.InterruptVector);
                                if (dsObjectTmp != null)
                                {
                                    // "--" marks an unassigned interrupt and is written as 0; any
                                    // other text is written as given.
                                    if (interruption.MacroNumber == "--")
                                        dsObjectTmp.Value = "0";
                                    else
                                        dsObjectTmp.Value = interruption.MacroNumber;
                                    MCObjectIOResult dsIOResult = _myMC.writeMCObjectToNetworkConfirmed(dsObjectTmp);
                                    if (dsIOResult.ErrorFound == true)
                                    {
                                        throw new Exception();
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }

                            try
                            {
                                // Update enable bit
                                MCObject dsObjectTmp = _myMC.getObjectByIndex(sCInterruptEnableIndex, interruption.InterruptVector);
                                if (dsObjectTmp != null)
                                {
                                    // IsActive true writes "1", anything else "0".
                                    if (interruption.IsActive == true)
                                        dsObjectTmp.Value = "1";
                                    else
                                        dsObjectTmp.Value = "0";
                                    MCObjectIOResult dsIOResult = _myMC.writeMCObjectToNetworkConfirmed(dsObjectTmp);
                                    if (dsIOResult.ErrorFound == true)
                                    {
                                        throw new Exception();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        private Boolean bSetInterruptions = false;
        private void OnClosedSetInterruptions(object sender, WindowClosedEventArgs e)
        {
            // Only an explicit true result lets OnSetInterruptions go on past its dialog.
            if (e.DialogResult == true)
            {
                bSetInterruptions = true;
            }
        }

        public ICommand SetToolbarMacroNumberCommand { get; private set; }
        /// <summary>
        /// Parses the numeric box's value through its string form. For example, 12 sets the run
        /// target to 12. A null argument, text such as "12.5", or a value outside UInt16 keeps the
        /// previous number and shows an error.
        /// </summary>
        public void OnSetToolbarMacroNumber(Object arg)
        {
            try
            {
                String val = arg.ToString();
                _u16ToolbarMacroNumber = Convert.ToUInt16(val);
            }
            catch (Exception)
            {
                ShowError("Set Macro Number","Macro number could not be set");
            }
        }

        public ICommand RunMacroCommand { get; private set; }
        /// <summary>
        /// Writes the toolbar macro number to subindex 0x07 of object 0x2c04, then starts status
        /// polling unless it is already running. A failed write shows an error and starts no
        /// polling, so the status text stays as it was.
        /// </summary>
        public void OnRunMacro(Object arg)
        {
            try
            {
                // Write in toolbar macro number
                MCObjectIOResult dsIOResult = _myMC.writeMCObjectToNetworkConfirmed("0x2c04", "0x07", _u16ToolbarMacroNumber.ToString());

                if (dsIOResult.ErrorFound)
                {
                    throw new Exception();
                }

                // Launch worker to check actual status
                if (_bWorkerGetMacroStatus.IsBusy != true)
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
        /// <summary>
        /// Stops movement on the controller and asks the polling worker to cancel. The worker sees
        /// the request at the top of its next loop, reads the status once more, and ends.
        /// </summary>
        public void OnStopMacro(Object arg)
        {
            try
            {
                // Stop macro
                _myMC.StopMovement();

                // Stop status worker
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

        public ICommand CloseCommand { get; private set; }
        public void OnClose(Object arg)
        {
            // Window is assigned from outside through its setter. The view's close handling is
            // expected to call onWindowClosed.
            Window.Close();
        }

        /// <summary>
        /// Drops the selection and file references, forgets the drive's macro file (its functions
        /// report changes to this view model) and clears the ComposerWindowOpen flag set in the
        /// constructor. Members that read _composerFile can't be used after this call.
        /// </summary>
        public void onWindowClosed()
        {
            _selectedFunction = null;
            _currentMacro = null;
            _composerFile = null;
            ComposerFileManager.Instance.ClearFile(_myMC.Name);

            _myMC.ComposerWindowOpen = false;
        }

        private void OnDriveNameChanged(string current_name, string future_name)
        {
            // Only the new name is used. The header always reads "Composer: " followed by the
            // controller's name.
            WindowHeader = "Composer: " + future_name;
        }

        /// <summary>
        /// When a different function is selected, it is assigned first so RefreshFieldsVisibility
        /// acts on the function being shown. The item is then set to null and back, which makes the
        /// grid rebuild its fields even when the same object is reassigned. The method is handed to
        /// MacroView and LoadComposerFile as a callback.
        /// </summary>
        public void RefreshPropertyGrid()
        {
            if (_propertyGrid != null)
            {
                if (SelectedFunction != null && SelectedFunction != _propertyGrid.Item)
                {
                    _propertyGrid.Item = SelectedFunction;
                    SelectedFunction.RefreshFieldsVisibility();
                }
                _propertyGrid.Item = null;       // Force update
                _propertyGrid.Item = SelectedFunction;
            }
        }

        /// <summary>
        /// The Contains check keeps each group registered once, however often MacroPanes is
        /// rebound.
        /// </summary>
        public void AddPaneGroup(RadPaneGroup paneGroup)
        {
            if (!_paneGroups.Contains(paneGroup))
                _paneGroups.Add(paneGroup);
        }

        /// <summary>
        /// First removes empty groups that have a non-null Items collection. It starts at index 1,
        /// so the first group registered is always kept, and steps i back after each removal so the
        /// next group isn't skipped. It then returns the first pane in any group whose header
        /// string equals name, or null.
        /// </summary>
        private RadPane GetPane(String name)
        {
            // Remove empty groups
            for (int i = 1; i < _paneGroups.Count; i++)
            {
                if (_paneGroups.ElementAt(i).Items != null && _paneGroups.ElementAt(i).Items.Count == 0)
                {
                    _paneGroups.RemoveAt(i);
                    i--;
                }
            }

            // Check if any RadPane header is the same to name, and return this RadPane if so
            foreach (RadPaneGroup group in _paneGroups)
            {
                foreach (RadPane pane in group.Items)
                {
                    // Headers are set to MacroNumber text in OnMacroSelection, so "7" finds the
                    // pane for macro 7.
                    if (name == (String)pane.Header)
                        return pane;
                }
            }

            return null;
        }

        /// <summary>
        /// Every pane's content is treated as a MacroView and told to rebuild its functions, so
        /// panes show the macros loaded by OnLoadMacroFile.
        /// </summary>
        private void RefreshAllPanes()
        {
            foreach (RadPaneGroup group in _paneGroups)
            {
                foreach (RadPane pane in group.Items)
                {
                    (pane.Content as MacroView).RefreshFunctions();
                }
            }
        }

        /// <summary>
        /// Builds the toolbar in display order. Load, Save and Info are always added. Download All,
        /// Set Interruptions, the macro number box, Run, Stop and the status box are added only for
        /// ETHERCAT_IGNITION_MANAGER controllers. The Download All button and the status box are
        /// kept in fields because updateDownloadAllButton and updateMacroStatus change them later.
        /// For other controller types those fields stay null.
        /// </summary>
        private void addToolbarIcons()
        {
            //Init the items collection
            if (_toolbarItems == null)
            {
                _toolbarItems = new ObservableCollection<IToolbarElement>();
            }

            if (_myMC != null)
            {
                ToolbarButton loadMacroFileButton = new ToolbarButton(TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_NAME,
                                                                      TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_TEXT,
                                                                      "../Resources/file_load.png",
                                                                      TOOLBAR_ITEM_LOAD_MACRO_FILE_BUTTON_TOOLTIP_TEXT,
                                                                      LoadMacroFileCommand);
                _toolbarItems.Add(loadMacroFileButton);

                ToolbarButton saveMacroFileButton = new ToolbarButton(TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_NAME,
                                                                      TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_TEXT,
                                                                      "../Resources/file_save.png",
                                                                      TOOLBAR_ITEM_SAVE_MACRO_FILE_BUTTON_TOOLTIP_TEXT,
                                                                      SaveMacrosFileCommand);
                _toolbarItems.Add(saveMacroFileButton);

                ToolbarSeparator separatorComposer0 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_0_NAME);

                _toolbarItems.Add(separatorComposer0);


                if (_myMC.Type == MotionControllerType.ETHERCAT_IGNITION_MANAGER)
                {
                    downloadAll_btn = new ToolbarButton(TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_NAME,
                                                                      TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TEXT,
                                                                      "../Resources/download_macro.png",
                                                                      TOOLBAR_ITEM_DOWNLOAD_ALL_MACROS_BUTTON_TOOLTIP_TEXT,
                                                                      DownloadAllMacrosCommand);
                    _toolbarItems.Add(downloadAll_btn);

                    ToolbarSeparator separatorComposer1 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_1_NAME);

                    _toolbarItems.Add(separatorComposer1);

                    ToolbarButton setInterrupts_btn = new ToolbarButton(TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_NAME,
                                                                        TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_TEXT,
                                                                        "../Resources/download_macro.png",
                                                                        TOOLBAR_ITEM_SET_INTERRUPTS_BUTTON_TOOLTIP_TEXT,
                                                                        SetInterruptionsCommand);
                    _toolbarItems.Add(setInterrupts_btn);

                    ToolbarSeparator separatorComposer2 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_2_NAME);

                    _toolbarItems.Add(separatorComposer2);


                    // Selected macro
                    _u16ToolbarMacroNumber = 0;

                    // The 0 to 59 range matches the macro numbers that WorkerDoDownloadAllMacros
                    // walks. Value changes reach SetToolbarMacroNumberCommand.
                    ToolbarNumericBox numberBox = new ToolbarNumericBox(TOOLBAR_ITEM_MACRO_NUMERIC_BOX_NAME,
                                                                        TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT_SIZE,
                                                                        TOOLBAR_ITEM_MACRO_NUMERIC_BOX_WIDTH,
                                                                        TOOLBAR_ITEM_MACRO_NUMERIC_BOX_TEXT,
                                                                        _u16ToolbarMacroNumber,
                                                                        TOOLBAR_ITEM_MACRO_NUMERIC_BOX_MINIMUM_VALUE,
                                                                        59,
                                                                        SetToolbarMacroNumberCommand);
                    _toolbarItems.Add(numberBox);

                    ToolbarButton runMacro_btn = new ToolbarButton(TOOLBAR_ITEM_RUN_MACRO_BUTTON_NAME,
                                                                   TOOLBAR_ITEM_RUN_MACRO_BUTTON_TEXT,
                                                                   "../Resources/run.png",
                                                                   TOOLBAR_ITEM_RUN_MACRO_BUTTON_TOOLTIP_TEXT,
                                                                   RunMacroCommand);
                    _toolbarItems.Add(runMacro_btn);

                    ToolbarButton stopMacro_btn = new ToolbarButton(TOOLBAR_ITEM_STOP_MACRO_BUTTON_NAME,
                                                                    TOOLBAR_ITEM_STOP_MACRO_BUTTON_TEXT,
                                                                    "../Resources/stop.png",
                                                                    TOOLBAR_ITEM_STOP_MACRO_BUTTON_TOOLTIP_TEXT,
                                                                    StopMacroCommand);
                    _toolbarItems.Add(stopMacro_btn);

                    ToolbarSeparator separatorComposer3 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_3_NAME);

                    _toolbarItems.Add(separatorComposer3);

                    // Drive status
                    status_tbox = new ToolbarTextBox(TOOLBAR_ITEM_STATUS_TEXTBOX_NAME,
                                                          TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT,
                                                          TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE,
                                                          TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_SIZE,
                                                          true,
                                                          TOOLBAR_ITEM_STATUS_TEXTBOX_TEXT_COLOR);
                    // Disabled so the box only displays the status that updateMacroStatus writes.
                    status_tbox.IsEnabled = false;
                    _toolbarItems.Add(status_tbox);

                    ToolbarSeparator separatorComposer4 = new ToolbarSeparator(TOOLBAR_ITEM_SEPARATOR_4_NAME);

                    _toolbarItems.Add(separatorComposer4);
                }

                ToolbarButton getInfo_btn = new ToolbarButton(TOOLBAR_ITEM_GET_INFO_BUTTON_NAME,
                                                              TOOLBAR_ITEM_GET_INFO_BUTTON_TEXT,
                                                              "../Resources/info_small.png",
                                                              TOOLBAR_ITEM_GET_INFO_BUTTON_TOOLTIP_TEXT,
                                                              InfoLinkCommand);
                _toolbarItems.Add(getInfo_btn);
            }
        }

        ToolbarButton downloadAll_btn;
        /// <summary>
        /// No-op when the button was never created, because the controller type doesn't get it.
        /// </summary>
        private void updateDownloadAllButton(Boolean bIsActive)
        {
            if (downloadAll_btn != null)
            {
                downloadAll_btn.IsEnabled = bIsActive;
            }
        }

        // Macro status control
        ToolbarTextBox status_tbox;
        /// <summary>
        /// Maps a status code to its text and color on status_tbox. STOP shows "STOPPED" and RUN
        /// shows "RUNNING...", each in its own color. Anything else shows the default text in grey.
        /// It is called from the UI thread and from the polling worker.
        /// </summary>
        private void updateMacroStatus(UInt32 uiStatus)
        {
            // Update GUI
            String smacroStatus;
            Color myStatusColor;
            switch (uiStatus)
            {
                case MACROSTATUS_STOP:
                    smacroStatus = "STOPPED";
                    myStatusColor = Color.FromRgb(0xc8, 0x10, 0x10);
                    break;
                case MACROSTATUS_RUN:
                    smacroStatus = "RUNNING...";
                    myStatusColor = Color.FromRgb(0x18, 0x89, 0x10);
                    break;
                default:
                    smacroStatus = TOOLBAR_ITEM_STATUS_TEXTBOX_DEFAULT_VALUE;
                    myStatusColor = Color.FromRgb(0x55, 0x55, 0x55);
                    break;
            }

            // Update toolbar control
            status_tbox.Value = smacroStatus;
            status_tbox.Color = myStatusColor;
        }

        /// <summary>
        /// Set by GetCurrentMacroStatus and read again by the polling worker. It stays null when
        /// the controller has no such object, and the worker then reports NA and ends.
        /// </summary>
        MCObject mcObj_macroStatus;
        /// <summary>
        /// Reads subindex 0x03 of object 0x2c0a once. A value of 255 shows RUN and starts polling,
        /// 0 shows STOP, and any other value leaves the status text unchanged. A missing object
        /// shows NA; a failed read shows an error and then NA. The constructor calls this only for
        /// ETHERCAT_IGNITION_MANAGER controllers.
        /// </summary>
        private void GetCurrentMacroStatus()
        {
            try
            {
                // Check if Macro Executing variable exists
                mcObj_macroStatus = _myMC.getObjectByIndex("0x2c0a", "0x03");
                if (mcObj_macroStatus != null)
                {
                    // Read current value
                    MCObjectIOResult dsREAD_IOResult = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                    if (dsREAD_IOResult.ErrorFound)
                    {
                        throw new Exception();
                    }

                    DataTransformer auxDataTransformer = new DataTransformer();
                    int value;
                    // The raw object value is converted to a number before it is compared with 255
                    // and 0.
                    value = auxDataTransformer.getNumericValue32(dsREAD_IOResult.Object.Value);
                    if (value == 255)
                    {
                        // Macro is running
                        updateMacroStatus(MACROSTATUS_RUN);

                        // Launch worker
                        if (_bWorkerGetMacroStatus.IsBusy != true)
                        {
                            _bWorkerGetMacroStatus.RunWorkerAsync();
                        }
                    }
                    else
                    {
                        if (value == 0)
                        {
                            // Macro is not running
                            updateMacroStatus(MACROSTATUS_STOP);
                        }
                    }
                }
                else   // Status variable not found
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

        /// <summary>
        /// Polls the status object every MacrosPollingTime milliseconds, a value read from
        /// configuration. It stops when a read gives 0, when the object is missing, or when
        /// cancellation is requested. A value of 255 keeps polling; other non-zero values keep
        /// polling without changing the text. A read error in the loop shows NA and polling
        /// continues.
        /// </summary>
        private void WorkerDoGetMacroStatus(object sender, DoWorkEventArgs e)
        {
            // Init worker
            BackgroundWorker worker = sender as BackgroundWorker;

            DataTransformer auxDataTransformer = new DataTransformer();
            UInt32 uiPollingTime = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("MacrosPollingTime"));

            // Init control variables
            MCManager.Models.Timer timer = new MCManager.Models.Timer();
            var tmr_now_status = timer.getTick();
            // A last tick of 0 marks "never polled", so the first pass reads immediately instead
            // of waiting one period.
            var tmr_last_status = (long)0;

            while (true)
            {
                //  Cancel
                if (worker.CancellationPending)
                {
                    // Update status to stop
                    if (mcObj_macroStatus != null)
                    {
                        // Read current value
                        MCObjectIOResult dsIOResult = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                        if (dsIOResult.ErrorFound)
                        {
                            throw new Exception();
                        }

                        int value = auxDataTransformer.getNumericValue32(dsIOResult.Object.Value);
                        if (value == 255)
                        {
                            // Macro is running
                            updateMacroStatus(MACROSTATUS_RUN);
                        }
                        else
                        {
                            if (value == 0)
                            {
                                // Macro is not running
                                updateMacroStatus(MACROSTATUS_STOP);
                            }
                        }
                    }
                    else   // Status variable not found
                    {
                        updateMacroStatus(MACROSTATUS_NA);
                    }


                    e.Cancel = true;

                    break;
                }

                // Complete this iteration
                tmr_now_status = timer.getTick();
                // Example: a 500 ms polling time with 200 ms since the last read gives 200 < 500,
                // so the else branch sleeps 300 ms and the next pass reads.
                var milliseconds_status = tmr_last_status == 0 ? uiPollingTime : timer.getEllapsedMilliseconds(tmr_last_status, tmr_now_status);

                if (milliseconds_status >= uiPollingTime)
                {
                    try
                    {
                        if (mcObj_macroStatus != null)
                        {
                            // Read current value
                            MCObjectIOResult dsIOResult = _myMC.readMCObjectFromNetworkConfirmed(mcObj_macroStatus);
                            if (dsIOResult.ErrorFound)
                            {
                                throw new Exception();
                            }

                            int value = auxDataTransformer.getNumericValue32(dsIOResult.Object.Value);
                            if (value == 255)
                            {
                                // Macro is running
                                updateMacroStatus(MACROSTATUS_RUN);
                            }
                            else
                            {
                                // 0 ends polling, because the macro finished or was stopped. 255
                                // and other values go round again.
                                if (value == 0)
                                {
                                    // Macro is not running
                                    updateMacroStatus(MACROSTATUS_STOP);
                                    
                                    // Cancel busy read loop
                                    e.Cancel = true;

                                    break;
                                }
                            }
                        }
                        else   // Status variable not found
                        {
                            updateMacroStatus(MACROSTATUS_NA);
                            
                            // Cancel busy read loop
                            e.Cancel = true;

                            break;
                        }
                    }
                    catch (Exception)
                    {
                        updateMacroStatus(MACROSTATUS_NA);
                    }

                    //  Report step
                    tmr_last_status = timer.getTick();
                }
                else
                {
                    // This branch runs only when the elapsed time is below the polling time, so
                    // the subtraction can't underflow.
                    UInt32 uiWaitTime = uiPollingTime - (UInt32)milliseconds_status;

                    Thread.Sleep((int)uiWaitTime);
                }
            }
        }

        /// <summary>
        /// Intentionally empty: the worker has already set the final status text before it returns.
        /// </summary>
        private void WorkerGetMacroStatusCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        // Error handle
        private void ShowError(String sHeader, String sMessage)
        {
            // A modal error dialog owned by and centred on Window. It blocks the calling thread
            // until the user closes it, so callers continue only afterwards.
            UserInteractionWindow inputWindow = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
            inputWindow.Owner = Window;
            inputWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            inputWindow.ShowDialog();
        }
    }
}
