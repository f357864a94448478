/*
 * Tunes a drive's current loop. The proportional gain, integral gain and scaling are edited as
 * text, compared with the values last confirmed by the drive, and read from or written to the
 * drive through the bound MotionController. Controller design follows one of two design sources: a
 * plant identified on the drive, or a model computed from motor parameters. Each source keeps its
 * own damping, bandwidth, boundaries, model and controller in parallel fields, and the public
 * properties pick between them by DesignSource. Long library calls run on BackgroundWorkers behind
 * modal progress dialogs and push UI changes through the dispatcher. Prism navigation drives the
 * lifecycle: OnNavigatedTo binds the drive, adds toolbar buttons and restores state through
 * GetParameters, while OnNavigatedFrom reviews unsaved edits, persists state with SaveParameters
 * and removes the buttons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using MCSettings.Views;
using MCLocalization.Resources;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Threading;
using MCManager;
using MCManager.Models;
using MCManager.Views;
using MCManager.ViewModels;
using Telerik.Windows.Controls;
using MCSettings.Models;


namespace MCSettings.ViewModels
{
    public class LoopsCurrentViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Row names for the three gains. CreateSavingValues stamps them into each ValueInfo, and
        /// OnSaveValues finds rows again by these exact strings, so both sides must change
        /// together.
        /// </summary>
        private const string sCProportionalGain = "Proportional Gain";
        private const string sCIntegralGain = "Integral Gain";
        private const string sCConstantScaling = "Constant Scaling";

        /// <summary>
        /// After modelling, IdentifyModelResult holds one of these two strings. ResultMessageColor
        /// compares against them exactly, so any other text, including the empty start value, gets
        /// no brush.
        /// </summary>
        private const string sCSuccessMessage = "SUCCESS";
        private const string sCFailedMessage = "FAILED";

        // Design Source
        private const string sCDesignSourceByIdentificationPlant = "Identified plant";
        /// <summary>
        /// The two design-source strings serve both as the combo-box values built by
        /// CreateDesignSourceValues and as the labels every DesignSource comparison and switch
        /// tests. Renaming one changes which branch runs.
        /// </summary>
        private const string sCDesignSourceByMotorParameters = "Motor parameters";

        // Available Registers
        private const string REGISTER_HW_AVAILABLE_REGISTERS_INDEX = "0x2FF3";
        /// <summary>
        /// This subindex is also reused for the rated-current and bus-voltage objects in
        /// OnCalcController. The default below is parsed with the same converter when the drive's
        /// available-register object cannot be read.
        /// </summary>
        private const string REGISTER_HW_AVAILABLE_REGISTERS_SUBINDEX_VALUE = "0x00";
        private const string DEFAULT_HW_AVAILABLE_REGISTERS_VALUE = "0x27";

        // Hardware Configuration
        private const string REGISTER_HW_CONFIGURATION_INDEX = "0x2FF0";
        /// <summary>
        /// CalculateBandwithHighBoundary uses this subindex in two ways. Parsed as a number, it is
        /// compared against the available register count; as text, it addresses the frequency
        /// object under the hardware configuration index.
        /// </summary>
        private const string REGISTER_HW_CONFIGURATION_SUBINDEX_CURRENT_LOOP_FRECUENCY = "0x32";
        /// <summary>
        /// These are the fallbacks for when the frequency object is unreadable, reads 0 or 65535,
        /// or too few registers are available. The bandwidth ceiling and the loop frequency are
        /// always reset together.
        /// </summary>
        private const int DEFAULT_BANDWIDTH_HIGH_BOUNDARY = 1000;
        private const double DEFAULT_CURRENT_LOOP_FRECUENCY = 10000;

        // Panes
        private const string sCModellingPane = "CurrentLoopModellingPane";
        /// <summary>
        /// setActivePane matches these pane names against RadPane.Name. The modelling pane maps to
        /// tab index 0 and the design pane to index 1.
        /// </summary>
        private const string sCDesignPane = "CurrentLoopDesignPane";

        // Settings Unit Persistence
        private const string sCSelectedPaneKey = "CurrentLoopSelectedPane";
        /// <summary>
        /// These are keys into the controller's ConfigSaver store. SaveParameters writes each value
        /// under its key, and GetParameters reads them back only when the selected-pane key exists,
        /// casting each one straight to its type. The two lists must therefore stay in step, or a
        /// restore will fail with a cast error.
        /// </summary>
        private const string sCModelizeEnabledKey = "CurrentLoopModelizeEnabled";
        private const string sCCurrentLevelKey = "CurrentLoopCurrentLevel";
        private const string sCCurrentLevelMaxKey = "CurrentLoopCurrentLevelMax";
        private const string sCCurrentLevelMinKey = "CurrentLoopCurrentLevelMin";
        private const string sCModelKey = "CurrentLoopModel";
        private const string sCSystemResKey = "CurrentLoopSystemRes";
        private const string sCModelDoneKey = "CurrentLoopModelDone";
        private const string sCModelResultKey = "CurrentLoopModelResult";
        private const string sCTheoricModelKey = "CurrentLoopTheoricModel";
        private const string sCTheoricSystemResKey = "CurrentLoopTheoricSystemRes";
        private const string sCTheoricModelDoneKey = "CurrentLoopTheoricModelDone";
        private const string sCTheoricalChannel1Key = "CurrentLoopTheoricalChannel1";
        private const string sCTheoricalChannel2Key = "CurrentLoopTheoricalChannel2";
        private const string sCDumpingRateKey = "CurrentLoopDumpingRate";
        private const string sCDumpingRateMaxKey = "CurrentLoopDumpingRateMax";
        private const string sCDumpingRateMinKey = "CurrentLoopDumpingRateMin";
        private const string sCBandwidthKey = "CurrentLoopBandwidth";
        private const string sCBandwidthMaxKey = "CurrentLoopBandwidthMax";
        private const string sCBandwidthMinKey = "CurrentLoopBandwidthMin";
        private const string sCDumpingRateTheoricKey = "CurrentLoopDumpingRateTheoric";
        private const string sCDumpingRateMaxTheoricKey = "CurrentLoopDumpingRateMaxTheoric";
        private const string sCDumpingRateMinTheoricKey = "CurrentLoopDumpingRateMinTheoric";
        private const string sCBandwidthTheoricKey = "CurrentLoopBandwidthTheoric";
        private const string sCBandwidthMaxTheoricKey = "CurrentLoopBandwidthMaxTheoric";
        private const string sCBandwidthMinTheoricKey = "CurrentLoopBandwidthMinTheoric";
        private const string sCDesignSourceKey = "CurrentLoopDesignSource";
        private const string sCControllerKey = "CurrentLoopController";
        private const string sCTheoricControllerKey = "CurrentLoopTheoricController";
        private const string sCControllerDoneKey = "CurrentLoopControllerDone";
        private const string sCTheoricControllerDoneKey = "CurrentLoopTheoricControllerDone";
        private const string sCPlotTypeKey = "CurrentLoopPlotType";
        private const string sCOpenLoopChannel1Key = "CurrentLoopOpenLoopChannel1";
        private const string sCOpenLoopChannel2Key = "CurrentLoopOpenLoopChannel2";
        private const string sCCloseLoopChannel1Key = "CurrentLoopCloseLoopChannel1";
        private const string sCCloseLoopChannel2Key = "CurrentLoopCloseLoopChannel2";


        private IRegionManager _regionManager;

        /// <summary>
        /// _myMC stays null until OnNavigatedTo resolves a drive by name. Many methods dereference
        /// it without a check, so commands are only usable after navigation has bound a drive.
        /// </summary>
        private MCManagerClass _mcManager = null;
        private MotionController _myMC = null;
        private DataTransformer _dt = null;

        // Data members
        private SettingsCurrentLoop _settings = null;
        /// <summary>
        /// _settings holds the values being edited and _settingsSynch the values last confirmed by
        /// the drive. The *Color properties, AreNotSynchedValues and CreateSavingValues all compare
        /// the two as plain strings.
        /// </summary>
        private SettingsCurrentLoop _settingsSynch = null;
        /// <summary>
        /// These are the brushes the *Color properties return: _modified when the edited text
        /// differs from the synced text, _base otherwise.
        /// </summary>
        private SolidColorBrush _base = null;
        private SolidColorBrush _modified = null;
        /// <summary>
        /// The delegate is kept in a field so that one delegate instance is handed to
        /// addUpdateSettingDelegate on navigation.
        /// </summary>
        private MCManager.Models.UpdateSettingDelegate _updateSettingDelegate = null;

        /// <summary>
        /// Plot colours: every Bode sweep draws magnitude with Brush1 in channel set 1 and phase
        /// with Brush2 in channel set 2.
        /// </summary>
        private Brush Brush1 = null;
        private Brush Brush2 = null;

        /// <summary>
        /// These are the progress dialogs. Each command that starts a worker builds a fresh
        /// _loadingViewModel, and the matching Completed handler closes the dialog through
        /// whichever view model is current at that moment.
        /// </summary>
        private LoadingWindow _loadingWindow;
        private LoadingViewModel _loadingViewModel;
        private LoadingViewWithCancelWindow _loadingWindowWithCancel;

        // Visibility Values
        private RadPaneGroup _loopsPanes;
        /// <summary>
        /// Pane selection, the modelling-enable flag and the current level with its range are all
        /// persisted by SaveParameters and restored by GetParameters.
        /// </summary>
        private string sSelectedPane = null;
        private bool _bModelizeEnabled = false;
        private Visibility _calculateMaxCurrentVisibility = Visibility.Visible;
        private int _i32CurrentLevel = 0;
        private int _i32MaxCurrentLevel = 0;
        private int _i32MinCurrentLevel = 0;

        // Motor Data
        private SettingsMotor _motor = null;

        // Units Data
        private SettingsUnits _units = null;

        // Actual Values
        private SolidColorBrush _successColor = null;
        private SolidColorBrush _failedColor = null;

        // Normalized Wizard
        private CONTLIB._tModel _model;
        /// <summary>
        /// WorkerDoModellize fills these from the experiment on the drive. The Bode workers and
        /// OnCalcController reuse them for the identified-plant design, and ConfigSaver keeps them
        /// between visits.
        /// </summary>
        private CONTLIB._tSystemRes _sysResolution;

        // BackgoundWoker w/ Normalize Wizard
        private BackgroundWorker _bWorkerCalculateMaxCurrent = null;
        private BackgroundWorker _bWorkerModellize = null;

        // Modelling Plots
        private BackgroundWorker _bWorkerCalcTheoric = null;
        private string _plotTypeModelling;
        private ObservableCollection<string> _plotTypesModelling;
        /// <summary>
        /// After a sweep, each plot collection holds one LoopChannel: set 1 carries magnitude and
        /// set 2 carries phase against frequency.
        /// </summary>
        private ObservableCollection<LoopChannel> _theoricalChannels1;
        private ObservableCollection<LoopChannel> _theoricalChannels2;

        // Modelling Results
        private bool _modelDone = false;
        private bool _theoricModelDone = false;
        /// <summary>
        /// OnCalcTheoricModel builds this model from motor parameters. _theoricModelDone enables
        /// the controller calculation when the design source is motor parameters.
        /// </summary>
        private CONTLIB._tModel _theoricModel;
        private CONTLIB._tSystemRes _theoricSysResolution;
        private string _identifyModelResult;

        // BandWidth & DumpingRate
        private double _dumpingRate = 1;
        /// <summary>
        /// Every tuning value exists twice: once for the identified plant and once for the theoric,
        /// motor-parameter design. DumpingRate, Bandwidth and their boundary properties choose the
        /// pair by DesignSource. The modelling and theoric-model steps overwrite the lower bounds
        /// and damping bounds and clamp the values into them.
        /// </summary>
        private double _dumpingDownBoundary = 0.7;
        private double _dumpingHighBoundary = 2;
        private double _bandwidth = 200;
        private double _bandwidthDownBoundary = 0;
        private double _bandwidthHighBoundary = 1000;
        private double _theoricDumpingRate = 1;
        private double _theoricDumpingDownBoundary = 0.7;
        private double _theoricDumpingHighBoundary = 2;
        private double _theoricBandwidth = 200;
        private double _theoricBandwidthDownBoundary = 0;
        private double _theoricBandwidthHighBoundary = 1000;
        /// <summary>
        /// The current loop rate in Hz. OnCalcController turns it into a sampling time, so the
        /// default 10000 gives 1/10000 = 0.0001 s.
        /// </summary>
        private double _currentLoopFrecuency = DEFAULT_CURRENT_LOOP_FRECUENCY;

        // Design Source
        private string _designSource;
        private ObservableCollection<string> _designSourceValues;

        // Control Plots
        private CONTLIB._tController _controllerModel;
        /// <summary>
        /// These are the controller structures the library fills for each design source. The open-
        /// and closed-loop Bode workers read the one that matches DesignSource.
        /// </summary>
        private CONTLIB._tController _theoricControllerModel;
        private BackgroundWorker _bWorkerOpenLoop = null;
        private BackgroundWorker _bWorkerCloseLoop = null;
        private string _plotTypeDesign;
        private ObservableCollection<string> _plotTypesDesign;
        private Visibility _openLoopVisibility;
        private Visibility _closeLoopVisibility;
        /// <summary>
        /// The controller-done flags are split per design source, and the CalcControllerDone
        /// property picks one of them.
        /// </summary>
        private bool _calcControllerDone = false;
        private bool _calcControllerTheoricDone = false;
        private ObservableCollection<LoopChannel> _openLoopChannels1;
        private ObservableCollection<LoopChannel> _openLoopChannels2;
        private ObservableCollection<LoopChannel> _closeLoopChannels1;
        private ObservableCollection<LoopChannel> _closeLoopChannels2;

        // Results
        private int _i32CalculateMaxCurrentResult;
        /// <summary>
        /// _bRunModellize is set by the confirmation dialog's Closed handler. The two int results
        /// are written on the UI thread by their workers and read by the Completed handlers, where
        /// 0 means success.
        /// </summary>
        private bool _bRunModellize;
        private int _i32ModelizeResult;

        // Upper Toolbar
        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        /// <summary>
        /// This is a copy of the toolbar's upper items taken before this view adds its buttons.
        /// removeToolbarIcons reinstalls it as the upper list.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;


        // Constructor & Destructor

        public LoopsCurrentViewModel()
        {
            // Services are resolved first. No drive is bound yet, so nothing in the constructor
            // may touch _myMC.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            _mcManager = MCManagerClass.Instance;

            _dt = new DataTransformer();                    // Tool for transform parameters

            // Data members
            _settings = new SettingsCurrentLoop();
            _settingsSynch = new SettingsCurrentLoop();     // Settings synchronized with Drive
            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);
            // onUpdateSettingValues is stored so that OnNavigatedTo can register exactly this
            // instance with the drive.
            _updateSettingDelegate = onUpdateSettingValues;

            // Actual Values & Colors
            _successColor = new SolidColorBrush(System.Windows.Media.Colors.GreenYellow);
            _failedColor = new SolidColorBrush(System.Windows.Media.Colors.Red);

            // Colors for plots
            Brush1 = new SolidColorBrush(System.Windows.Media.Colors.OrangeRed);
            Brush2 = new SolidColorBrush(System.Windows.Media.Colors.GreenYellow);

            // Create scopes
            createPlotTypes();

            // Visibility Values
            SelectedPane = sCModellingPane;
            // The selected pane starts on modelling. The max-current step is shown and modelling
            // is blocked until that step succeeds or GetParameters finds the calibration value 0.
            CalculateMaxCurrentVisibility = Visibility.Visible;
            ModelizeEnabled = false;

            // Normalize Wizard
            _bWorkerCalculateMaxCurrent = new BackgroundWorker();
            _bWorkerCalculateMaxCurrent.DoWork += new DoWorkEventHandler(WorkerDoCalculateMaxCurrent);
            _bWorkerCalculateMaxCurrent.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCalculateMaxCurrentCompleted);

            // The level starts at 50 within 0..100. WorkerDoCalculateMaxCurrent later replaces the
            // maximum and pulls this value down if it exceeds it.
            CurrentLevel = 50;
            MaxCurrentLevel = 100;
            MinCurrentLevel = 0;

            ModelizeDone = false;
            IdentifyModelResult = "";

            // Background worker for Turning
            _bWorkerModellize = new BackgroundWorker();
            // The modelling worker runs the drive experiment. Its Completed handler chains into
            // the Bode plot of the identified model.
            _bWorkerModellize.DoWork += new DoWorkEventHandler(WorkerDoModellize);
            _bWorkerModellize.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerModellizeCompleted);

            // Normalized wizard - Theoric Model
            _bWorkerCalcTheoric = new BackgroundWorker();
            // Despite the name, this worker plots the Bode response of _model, the identified
            // plant.
            _bWorkerCalcTheoric.DoWork += new DoWorkEventHandler(WorkerDoCalcTheoric);
            _bWorkerCalcTheoric.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCalcTheoricCompleted);

            // Theoric Model
            _theoricModelDone = false;

            // DumpingRate & BandWidth
            _dumpingRate = 1;
            // These repeat the field initialisers. Both designs start with damping 1 within [0.7,
            // 2] and bandwidth 200 within [0, 1000], until modelling or GetParameters changes
            // them.
            _dumpingDownBoundary = 0.7;
            _dumpingHighBoundary = 2;
            _bandwidth = 200;
            _bandwidthDownBoundary = 0;
            _bandwidthHighBoundary = 1000;
            _theoricDumpingRate = 1;
            _theoricDumpingDownBoundary = 0.7;
            _theoricDumpingHighBoundary = 2;
            _theoricBandwidth = 200;
            _theoricBandwidthDownBoundary = 0;
            _theoricBandwidthHighBoundary = 1000;

            _currentLoopFrecuency = DEFAULT_CURRENT_LOOP_FRECUENCY;

            // Controller
            _calcControllerDone = false;
            // CreateDesignSourceValues, called next, selects the identified plant first. That
            // order matters: selecting motor parameters would execute CalcTheoricModelCommand,
            // which is only created further down in this constructor.
            _calcControllerTheoricDone = false;

            // Design Source
            CreateDesignSourceValues();

            // Background worker for control plots
            _bWorkerOpenLoop = new BackgroundWorker();
            // The open- and closed-loop workers each fill their own pair of plot collections.
            // Their Completed handlers only close the progress dialog.
            _bWorkerOpenLoop.DoWork += new DoWorkEventHandler(WorkerDoOpenLoop);
            _bWorkerOpenLoop.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerOpenLoopCompleted);

            _bWorkerCloseLoop = new BackgroundWorker();
            _bWorkerCloseLoop.DoWork += new DoWorkEventHandler(WorkerDoCloseLoop);
            _bWorkerCloseLoop.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCloseLoopCompleted);

            // CommandPallete
            ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
            // Each command forwards to the On* method with the same stem. All are created with no
            // can-execute check, so they are always enabled.
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);
            SaveValuesCommand = new DelegateCommand<object>(OnSaveValues);
            ReviewValuesCommand = new DelegateCommand<object>(OnReviewValues);
            ReadValuesCommand = new DelegateCommand<object>(OnReadValues);
            CalculateMaxCurrentCommand = new DelegateCommand<object>(OnCalculateMaxCurrent);
            ModelizeCommand = new DelegateCommand<object>(OnModellize);
            CancelModelizeCommand = new DelegateCommand<object>(OnCancelModellize);
            CalcTheoricCommand = new DelegateCommand<object>(OnCalcTheoric);
            CalcTheoricModelCommand = new DelegateCommand<object>(OnCalcTheoricModel);
            CalcControllerCommand = new DelegateCommand<object>(OnCalcController);
            ShowDiagramCommand = new DelegateCommand<object>(OnShowDiagram);
            OpenLoopCommand = new DelegateCommand<object>(OnOpenLoop);
            CloseLoopCommand = new DelegateCommand<object>(OnCloseLoop);
            ExperimentalCommand = new DelegateCommand<object>(OnExperimentalCommand);
        }

        // Navigation

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Any navigation request to this view reuses an instance already present in the
            // region.
            return true;
        }

        /// <summary>
        /// Binds the view to the drive named by the "ID" parameter; without that parameter nothing
        /// is bound and the constructor defaults remain. The drive is resolved first because the
        /// toolbar setup and GetParameters both dereference _myMC. Get/Save delegates are
        /// registered with the menu, and the drive's setting-update callback is hooked up. When the
        /// source is motor parameters, the theoric model is computed again after the restore; the
        /// DesignSource setter inside GetParameters may already have run it once.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string name = (string)navigationContext.Parameters["ID"];

                // Get Drive Number
                _myMC = _mcManager.getOnlineMCByName(name);

                _mcManager.CurrentDriveInfo.Name = name;

                // Register Methods for Save/Get
                MCMenu.Instance.addGetParametersDelegate(GetParameters);
                // OnNavigatedFrom later passes null to these same two methods.
                MCMenu.Instance.addSaveParametersDelegate(SaveParameters);

                // Update Setting Delegate - Will be called when any thread read a setting value
                _myMC.addUpdateSettingDelegate(_updateSettingDelegate);

                // Add Toolbar icons
                addToolbarIcons();

                // Get Current Settings
                GetParameters();

                // Calculate theretical model
                if (DesignSource == sCDesignSourceByMotorParameters) CalcTheoricModelCommand.Execute(null);
            }
        }

        /// <summary>
        /// Runs when the view is left. With a live connection, pending gain edits are first shown
        /// in a review window, and SaveParameters then persists the view state. The finally block
        /// removes the toolbar buttons and clears the menu delegates, even when an error occurred
        /// or the connection was lost.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                if (!_myMC.ConnectionLost)
                {
                    // New values not synchronized with Drive - Dialog Values Review
                    if (AreNotSynchedValues())
                    {
                        // Only the changed rows are listed. The review object, together with
                        // SaveValuesCommand, is published as the MainRegion context before the
                        // window opens.
                        SaveValuesReview saveValuesReview = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);
                        _regionManager.Regions["MainRegion"].Context = saveValuesReview;

                        LeaveSettingWindow window = new LeaveSettingWindow();
                        window.Header = "Values Review";
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        window.Owner = Application.Current.MainWindow;
                        window.ResizeMode = ResizeMode.NoResize;
                        // The window is modal, so SaveParameters below runs only after the user
                        // has closed it.
                        window.ShowDialog();
                    }

                    // Save Parameters
                    SaveParameters();
                }
            }
            catch (Exception e) { ShowError("Error found", e.Message); }
            finally
            {
                // Remove Toolbar icons
                removeToolbarIcons();

                // Unregister Methods for Sav/Get
                MCMenu.Instance.addGetParametersDelegate(null);
                MCMenu.Instance.addSaveParametersDelegate(null);
            }
        }

        public bool KeepAlive
        {
            // Because this returns false, Prism removes the view when it is deactivated. Anything
            // that must survive a revisit goes through ConfigSaver in SaveParameters.
            get { return false; }
        }

        // Property values

        public string HeaderImage
        {
            // The header icon path is resolved from a file name through the shared image
            // converter.
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "loop_48.png", null); }
        }

        public string InfoImage
        {
            get { return "../Resources/info_small.png"; }
        }

        // Visibility

        public RadPaneGroup LoopsPanes
        {
            get { return _loopsPanes; }
            // The view sets this property. setActivePane iterates its items, so it must be
            // assigned before GetParameters restores a saved pane.
            set { _loopsPanes = value; OnPropertyChanged("LoopsPanes"); }
        }

        public string SelectedPane
        {
            get { return sSelectedPane; }
            set { sSelectedPane = value; OnPropertyChanged("SelectedPane"); }
        }

        // Upper values

        public string ProportionalGain
        {
            get { return _settings.ProportionalGain; }
            // The text is stored in _settings, and the colour property is raised too, because the
            // colour depends on this value.
            set { _settings.ProportionalGain = value; OnPropertyChanged("ProportionalGain"); OnPropertyChanged("ProportionalGainColor"); }
        }

        public System.Windows.Media.Brush ProportionalGainColor
        {
            // This is a text comparison. An edited "120" against a synced "120" gives _base, while
            // "120.0" gives _modified even though the numbers are equal.
            get { return (_settings.ProportionalGain != _settingsSynch.ProportionalGain) ? _modified : _base; }
        }

        public string IntegralGain
        {
            get { return _settings.IntegralGain; }
            set { _settings.IntegralGain = value; OnPropertyChanged("IntegralGain"); OnPropertyChanged("IntegralGainColor"); }
        }

        public System.Windows.Media.Brush IntegralGainColor
        {
            get { return (_settings.IntegralGain != _settingsSynch.IntegralGain) ? _modified : _base; }
        }

        public string ConstantScaling
        {
            get { return _settings.ConstantScaling; }
            // The scaling is re-raised with its colour, just like the two gains.
            set { _settings.ConstantScaling = value; OnPropertyChanged("ConstantScaling"); OnPropertyChanged("ConstantScalingColor"); }
        }

        public System.Windows.Media.Brush ConstantScalingColor
        {
            get { return (_settings.ConstantScaling != _settingsSynch.ConstantScaling) ? _modified : _base; }
        }

        // Current Loop Wizard - Plots
        public bool ModelizeEnabled
        {
            get { return _bModelizeEnabled; }
            set { _bModelizeEnabled = value; OnPropertyChanged("ModelizeEnabled"); }
        }

        public Visibility CalculateMaxCurrentVisibility
        {
            get { return _calculateMaxCurrentVisibility; }
            // GetParameters collapses this property when the calibration value is 0, and otherwise
            // shows it.
            set { _calculateMaxCurrentVisibility = value; OnPropertyChanged("CalculateMaxCurrentVisibility"); }
        }

        public string IdentifyModelResult
        {
            get { return _identifyModelResult; }
            // ResultMessageColor is raised too, since that brush is derived from this text.
            set { _identifyModelResult = value; OnPropertyChanged("IdentifyModelResult"); OnPropertyChanged("ResultMessageColor"); }
        }

        public int CurrentLevel
        {
            get { return _i32CurrentLevel; }
            // The setter has no range check. The level is passed to contlibNET_Tune_ModelizePlant,
            // and only WorkerDoCalculateMaxCurrent clamps it to MaxCurrentLevel.
            set
            {
                _i32CurrentLevel = value;
                OnPropertyChanged("CurrentLevel");
            }
        }

        public int MaxCurrentLevel
        {
            get { return _i32MaxCurrentLevel; }
            set
            {
                _i32MaxCurrentLevel = value;
                OnPropertyChanged("MaxCurrentLevel");
            }
        }

        public int MinCurrentLevel
        {
            get { return _i32MinCurrentLevel; }
            set
            {
                _i32MinCurrentLevel = value;
                OnPropertyChanged("MinCurrentLevel");
            }
        }

        public System.Windows.Media.Brush ResultMessageColor
        {
            get
            {
                // Only the two constant messages get a colour. Any other result returns null,
                // leaving the binding without a brush.
                if (IdentifyModelResult == sCSuccessMessage)
                {
                    return _successColor;
                }
                else if (IdentifyModelResult == sCFailedMessage)
                {
                    return _failedColor;
                }
                return null;
            }
        }

        public string VelocityUnits
        {
            // This is empty until GetParameters loads the unit settings.
            get { return (_units != null) ? _units.VelocityUnit : ""; }
        }

        public string PlotTypeModelling
        {
            get { return _plotTypeModelling; }
            // The modelling plot name only appears in the progress message of OnCalcTheoric.
            set { _plotTypeModelling = value; OnPropertyChanged("PlotTypeModelling"); }
        }

        public ObservableCollection<string> PlotTypesModelling
        {
            get { return _plotTypesModelling; }
            set
            {
                _plotTypesModelling = value;
                OnPropertyChanged("PlotTypesModelling");
            }
        }

        public bool ModelizeDone
        {
            get { return _modelDone; }
            set
            {
                _modelDone = value;
                OnPropertyChanged("ModelizeDone");
                // CalcControllerEnabled depends on this flag when the design source is not motor
                // parameters, so it is re-announced here.
                OnPropertyChanged("CalcControllerEnabled");
            }
        }

        public ObservableCollection<LoopChannel> TheoricalChannels1
        {
            get { return _theoricalChannels1; }
            set
            {
                _theoricalChannels1 = value;
                OnPropertyChanged("TheoricalChannels1");
            }
        }

        public ObservableCollection<LoopChannel> TheoricalChannels2
        {
            get { return _theoricalChannels2; }
            set
            {
                _theoricalChannels2 = value;
                OnPropertyChanged("TheoricalChannels2");
            }
        }

        // Design Source
        public string DesignSource
        {
            get { return _designSource; }
            set
            {
                // The field is set before anything else, so the theoric-model calculation
                // triggered below already routes DumpingRate, Bandwidth and their boundaries to
                // the theoric fields.
                _designSource = value;

                OnPropertyChanged("DesignSource");

                if (value == sCDesignSourceByMotorParameters) CalcTheoricModelCommand.Execute(null);

                // Every property whose getter switches on DesignSource is re-announced, so
                // bindings read the other design's values.
                OnPropertyChanged("CalcControllerEnabled");
                OnPropertyChanged("CalcControllerDone");
                OnPropertyChanged("CalcTheoricModelVisibility");
                OnPropertyChanged("DumpingRate");
                OnPropertyChanged("DumpingDownBoundary");
                OnPropertyChanged("DumpingHighBoundary");
                OnPropertyChanged("Bandwidth");
                OnPropertyChanged("BandwidthDownBoundary");
                OnPropertyChanged("BandwidthHighBoundary");
                OnPropertyChanged("BandwidthBarEnabled");
            }
        }

        public Visibility CalcTheoricModelVisibility
        {
            // The button for computing the theoric model is visible only for motor parameters,
            // which is why OnCalcTheoricModel always runs with that source active.
            get { return (DesignSource == sCDesignSourceByMotorParameters) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public ObservableCollection<string> DesignSourceValues
        {
            get { return _designSourceValues; }
            set
            {
                _designSourceValues = value;
                OnPropertyChanged("DesignSourceValues");
            }
        }

        public bool CalcControllerEnabled
        {
            // The controller calculation is enabled once the model for the current source exists:
            // _theoricModelDone for motor parameters, ModelizeDone for any other source.
            get { return (DesignSource == sCDesignSourceByMotorParameters) ? _theoricModelDone : ModelizeDone; }
        }

        public double DumpingRate
        {
            // Returns the identified or the theoric damping, depending on DesignSource. Any other
            // source shows an error and gives 0. The five boundary and bandwidth properties below
            // follow the same pattern.
            get
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    return _dumpingRate;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    return _theoricDumpingRate;
                }
                else
                {
                    ShowError("Error found", "Design Source Not Valid");
                    return 0;
                }
            }
            set
            {
                // With an unknown source the setter stores nothing, but it still raises the
                // change.
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    _dumpingRate = value;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    _theoricDumpingRate = value;
                }
                OnPropertyChanged("DumpingRate");
            }
        }

        public double DumpingDownBoundary
        {
            get
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    return _dumpingDownBoundary;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    return _theoricDumpingDownBoundary;
                }
                else
                {
                    ShowError("Error found", "Design Source Not Valid");
                    return 0;
                }
            }
            set
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    _dumpingDownBoundary = value;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    _theoricDumpingDownBoundary = value;
                }
                OnPropertyChanged("DumpingDownBoundary");
            }
        }

        public double DumpingHighBoundary
        {
            get
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    return _dumpingHighBoundary;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    return _theoricDumpingHighBoundary;
                }
                else
                {
                    ShowError("Error found", "Design Source Not Valid");
                    return 0;
                }
            }
            set
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    _dumpingHighBoundary = value;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    _theoricDumpingHighBoundary = value;
                }
                OnPropertyChanged("DumpingHighBoundary");
            }
        }

        public double Bandwidth
        {
            get
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    return _bandwidth;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    return _theoricBandwidth;
                }
                else
                {
                    ShowError("Error found", "Design Source Not Valid");
                    return 0;
                }
            }
            set
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    _bandwidth = value;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    _theoricBandwidth = value;
                }
                OnPropertyChanged("Bandwidth");
            }
        }

        public double BandwidthDownBoundary
        {
            get
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    return _bandwidthDownBoundary;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    return _theoricBandwidthDownBoundary;
                }
                else
                {
                    ShowError("Error found", "Design Source Not Valid");
                    return 0;
                }
            }
            set
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    _bandwidthDownBoundary = value;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    _theoricBandwidthDownBoundary = value;
                }
                OnPropertyChanged("BandwidthDownBoundary");
                // The bar's enable state depends on both boundaries, so it is re-announced when
                // either one changes.
                OnPropertyChanged("BandwidthBarEnabled");
            }
        }

        public double BandwidthHighBoundary
        {
            get
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    return _bandwidthHighBoundary;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    return _theoricBandwidthHighBoundary;
                }
                else
                {
                    ShowError("Error found", "Design Source Not Valid");
                    return 0;
                }
            }
            set
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    _bandwidthHighBoundary = value;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    _theoricBandwidthHighBoundary = value;
                }
                OnPropertyChanged("BandwidthHighBoundary");
                OnPropertyChanged("BandwidthBarEnabled");
            }
        }

        public bool BandwidthBarEnabled
        {
            get
            {
                // Equal boundaries leave no range, for example a minimum and maximum both 1000, so
                // the bar is disabled. Any difference enables it.
                return !(BandwidthHighBoundary == BandwidthDownBoundary);
            }
        }

        public bool CalcControllerDone
        {
            // The done flag of the current design source decides whether the Bode plots have a
            // controller to draw.
            get
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    return _calcControllerDone;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    return _calcControllerTheoricDone;
                }
                else
                {
                    ShowError("Error found", "Design Source Not Valid");
                    return false;
                }
            }
            set
            {
                if (DesignSource == sCDesignSourceByIdentificationPlant)
                {
                    _calcControllerDone = value;
                }
                else if (DesignSource == sCDesignSourceByMotorParameters)
                {
                    _calcControllerTheoricDone = value;
                }
                OnPropertyChanged("CalcControllerDone");
            }
        }

        // Current Loop Design
        public string PlotTypeDesign
        {
            get { return _plotTypeDesign; }
            set
            {
                _plotTypeDesign = value;
                OnPropertyChanged("PlotTypeDesign");

                // Only the two listed plot names switch visibility. Any other value leaves both
                // visibilities as they were.
                if (value == "System Open Loop")
                {
                    OpenLoopVisibility = Visibility.Visible;
                    CloseLoopVisibility = Visibility.Collapsed;
                }
                else if (value == "System Close Loop")
                {
                    OpenLoopVisibility = Visibility.Collapsed;
                    CloseLoopVisibility = Visibility.Visible;
                }
            }
        }

        public ObservableCollection<string> PlotTypesDesign
        {
            get { return _plotTypesDesign; }
            set
            {
                _plotTypesDesign = value;
                OnPropertyChanged("PlotTypesDesign");
            }
        }

        public Visibility OpenLoopVisibility
        {
            get { return _openLoopVisibility; }
            set
            {
                _openLoopVisibility = value;
                OnPropertyChanged("OpenLoopVisibility");
            }
        }

        public Visibility CloseLoopVisibility
        {
            get { return _closeLoopVisibility; }
            set
            {
                _closeLoopVisibility = value;
                OnPropertyChanged("CloseLoopVisibility");
            }
        }

        public ObservableCollection<LoopChannel> OpenLoopChannels1
        {
            get { return _openLoopChannels1; }
            set
            {
                _openLoopChannels1 = value;
                OnPropertyChanged("OpenLoopChannels1");
            }
        }

        public ObservableCollection<LoopChannel> OpenLoopChannels2
        {
            get { return _openLoopChannels2; }
            set
            {
                _openLoopChannels2 = value;
                OnPropertyChanged("OpenLoopChannels2");
            }
        }

        public ObservableCollection<LoopChannel> CloseLoopChannels1
        {
            get { return _closeLoopChannels1; }
            set
            {
                _closeLoopChannels1 = value;
                OnPropertyChanged("CloseLoopChannels1");
            }
        }

        public ObservableCollection<LoopChannel> CloseLoopChannels2
        {
            get { return _closeLoopChannels2; }
            set
            {
                _closeLoopChannels2 = value;
                OnPropertyChanged("CloseLoopChannels2");
            }
        }

        // Callback delegate method

        private void onUpdateSettingValues()
        {
            // The drive calls this through the registered delegate. It re-reads all three gains,
            // which overwrites both the edited and the synced values and so discards unsaved edits
            // to them.
            ReadNetworkValues();
        }

        // CommandPallete -> ToolBar

        public ICommand ToolbarEnableCommand { get; private set; }
        /// <summary>
        /// The button's current text serves as the state flag. The enable text requests
        /// OperationEnabled, and the disable text requests SwitchOn. The button's text, image and
        /// tooltip are swapped only after setStateMachine returns without an exception, so a failed
        /// request leaves the button as it was.
        /// </summary>
        public void OnToolbarEnable(Object arg)
        {
            ToolbarButton button = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if (button != null)
            {
                try
                {
                    if (button.Text == ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.OperationEnabled);

                            button.setText(ResourceTexts.DisableMotorText);
                            button.setImage("../Resources/toolbar_disable.png");
                            button.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (button.Text == ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOn);

                            button.setText(ResourceTexts.EnableMotorText);
                            button.setImage("../Resources/toolbar_enable.png");
                            button.setToolTip(ResourceTexts.EnableMotorDescriptionText);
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
        /// Requests SwitchOnDisabled from the drive. On success, the fault-reset button is disabled
        /// and the enable button re-enabled. Nothing happens if either button or the drive is
        /// missing.
        /// </summary>
        public void OnFaultReset(Object arg)
        {
            ToolbarButton faultResetButton = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton enableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if ((faultResetButton != null) && (enableButton != null))
            {
                if ((_myMC != null))
                {
                    try
                    {
                        _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOnDisabled);

                        faultResetButton.IsEnabled = false;
                        enableButton.IsEnabled = true;
                    }
                    catch
                    {
                        ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                    }
                }
            }
        }

        // Save & Read Sync Values

        public ICommand ReadValuesCommand { get; private set; }
        /// <summary>
        /// Confirmation is asked only when edits differ from the drive, because reading overwrites
        /// them. Without edits, the read runs directly.
        /// </summary>
        public void OnReadValues(Object arg)
        {
            if (AreNotSynchedValues())
            {
                string header = "Upload from drive";
                string body = "Actual modified values will be lost.\nContinue anyway?";

                UserInteractionWindow window = new UserInteractionWindow(UserWindowType.YesNo, header, body);
                window.Owner = Application.Current.MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The handler is attached before the dialog is shown, so it runs when the user
                // closes it.
                window.Closed += OnClosedRead;
                window.ShowDialog();
            }
            else
            {
                // Null event arguments act as an unconditional yes in OnClosedRead.
                OnClosedRead(null, null);
            }
        }

        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // Null arguments mean no dialog was shown. Otherwise only an explicit true proceeds,
            // so No or closing the window keeps the edits.
            if ((e == null) || ((e.DialogResult == true) && (e.DialogResult != null)))
            {
                ReadNetworkValues();
            }
        }

        private void ReadNetworkValues()
        {
            ObservableCollection<MCObjectIOResult> ioResults = new ObservableCollection<MCObjectIOResult>();

            // Proportional Gain
            try
            {
                // Each gain is read with confirmation from the drive. The two gains are parsed as
                // 16-bit unsigned values and the scaling as 8-bit, then turned back into text so
                // that edited and synced strings share one format.
                MCManager.Models.MCObject objectProportionalGain = _myMC.getObjectByIndex("0x2503", "0x01");
                if (objectProportionalGain != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(objectProportionalGain);
                    ushort u16Value = _dt.getNumericValueU16(result.Object.Value);
                    // Setting the property raises the colour once. It is raised again after the
                    // synced copy is updated, so the colour compares the new pair.
                    ProportionalGain = u16Value.ToString();
                    ushort u16SyncValue = _dt.getNumericValueU16(result.Object.SyncValue);
                    _settingsSynch.ProportionalGain = u16SyncValue.ToString();
                    OnPropertyChanged("ProportionalGainColor");
                    
                    ioResults.Add(result);
                }

                MCManager.Models.MCObject objectIntegralGain = _myMC.getObjectByIndex("0x2503", "0x02");
                if (objectIntegralGain != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(objectIntegralGain);
                    ushort u16Value = _dt.getNumericValueU16(result.Object.Value);
                    IntegralGain = u16Value.ToString();
                    ushort u16SyncValue = _dt.getNumericValueU16(result.Object.SyncValue);
                    _settingsSynch.IntegralGain = u16SyncValue.ToString();
                    OnPropertyChanged("IntegralGainColor");

                    ioResults.Add(result);
                }

                MCManager.Models.MCObject objectConstantScaling = _myMC.getObjectByIndex("0x2503", "0x03");
                if (objectConstantScaling != null)
                {
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(objectConstantScaling);
                    byte u8Value = _dt.getNumericValueU8(result.Object.Value);
                    ConstantScaling = u8Value.ToString();
                    byte u8SynchValue = _dt.getNumericValueU8(result.Object.SyncValue);
                    _settingsSynch.ConstantScaling = u8SynchValue.ToString();
                    OnPropertyChanged("ConstantScalingColor");

                    ioResults.Add(result);
                }
        
            }
            catch (Exception ex)
            {
                // An exception stops the remaining reads, but the results gathered so far are
                // still applied below.
                ShowError("Error found", ex.Message);
            }


            // Update Memory Objects
            ObservableCollection<MCObject> objects = _myMC.getObjectsfromIOResult(ioResults);
            // The confirmed reads are split into objects and errors. Errors are printed, and the
            // objects are passed to setControllerNetworkValues even when the list is partial or
            // empty.
            ObservableCollection<MCObjectErrorInfo> errors = _myMC.getErrorsfromIOResult(ioResults);

            // Print Errors in Write
            if (errors.Count > 0)
            {
                _myMC.printReadErrors(errors);
            }

            _myMC.setControllerNetworkValues(objects);
        }

        private bool AreNotSynchedValues()
        {
            // True as soon as any of the three text pairs differs. All three equal, including all
            // empty, counts as synchronised.
            if ((_settingsSynch.ProportionalGain != _settings.ProportionalGain)
                || (_settingsSynch.IntegralGain != _settings.IntegralGain)
                || (_settingsSynch.ConstantScaling != _settings.ConstantScaling))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // Review Values window

        public ICommand ReviewValuesCommand { get; private set; }
        public void OnReviewValues(Object arg)
        {
            // Unlike the exit review, all three rows are listed here, changed or not. The save
            // command is passed along for the window to use.
            SaveValuesReview saveValuesReview = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);
            _regionManager.Regions["MainRegion"].Context = saveValuesReview;

            Save2DriveReviewWindow window = new Save2DriveReviewWindow();
            window.Header = "Values Review";
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Owner = Application.Current.MainWindow;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowDialog();
        }

        // Save Values

        public ICommand SaveValuesCommand { get; private set; }
        public void OnSaveValues(Object arg)
        {
            // A null argument does nothing.
            if (arg == null)
            {
                return;
            }

            // The expected payload layout is: item 0 converts to the bool that decides the final
            // commit, and item 1 is the collection of reviewed rows.
            List<Object> args = (List<Object>)arg;
            bool saveOnDrive = Convert.ToBoolean(args.ElementAt(0));
            ObservableCollection<ValueInfo> values = (ObservableCollection<ValueInfo>)args.ElementAt(1);

            ObservableCollection<MCObjectIOResult> ioResults = new ObservableCollection<MCObjectIOResult>();

            try
            {
                // A row is written only when it is present and marked active; FirstOrDefault takes
                // the first row with the name. Each gain is written to two objects, under 0x2502
                // and under 0x2503, with the same subindex.
                ValueInfo proportionalGainValue = values.FirstOrDefault(value => value.Name == sCProportionalGain);
                if ((proportionalGainValue != null) && (proportionalGainValue.IsActive))
                {
                    MCManager.Models.MCObject proportionalAbsoluteObject = _myMC.getObjectByIndex("0x2502", "0x01");
                    if (proportionalAbsoluteObject != null)
                    {
                        // The UI text is parsed as a double and rounded to an integer string.
                        // Math.Round rounds halves to even by default, so "12.6" becomes "13" and
                        // "12.5" becomes "12".
                        double value = _dt.getNumericValueDouble(ProportionalGain);
                        proportionalAbsoluteObject.Value = Math.Round(value).ToString();

                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(proportionalAbsoluteObject);
                        ioResults.Add(result);
                    }

                    // Only the write under 0x2503 updates the synced copy, because
                    // ReadNetworkValues and GetParameters take the synced value from that same
                    // object.
                    MCManager.Models.MCObject proportionalNormalizedObject = _myMC.getObjectByIndex("0x2503", "0x01");
                    if (proportionalNormalizedObject != null)
                    {
                        double value = _dt.getNumericValueDouble(ProportionalGain);
                        proportionalNormalizedObject.Value = Math.Round(value).ToString();

                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(proportionalNormalizedObject);

                        ushort syncValueU16 = _dt.getNumericValueU16(result.Object.SyncValue);
                        _settingsSynch.ProportionalGain = syncValueU16.ToString();
                        OnPropertyChanged("ProportionalGainColor");

                        ioResults.Add(result);
                    }

                }

                ValueInfo integralGainValue = values.FirstOrDefault(value => value.Name == sCIntegralGain);
                if ((integralGainValue != null) && (integralGainValue.IsActive))
                {
                    MCManager.Models.MCObject integralAbsoluteObject = _myMC.getObjectByIndex("0x2502", "0x02");
                    if (integralAbsoluteObject != null)
                    {
                        double value = _dt.getNumericValueDouble(IntegralGain);
                        integralAbsoluteObject.Value = Math.Round(value).ToString();

                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(integralAbsoluteObject);
                        ioResults.Add(result);
                    }

                    MCManager.Models.MCObject integralNormalizedObject = _myMC.getObjectByIndex("0x2503", "0x02");
                    if (integralNormalizedObject != null)
                    {
                        double value = _dt.getNumericValueDouble(IntegralGain);
                        integralNormalizedObject.Value = Math.Round(value).ToString();

                        // The confirmed write returns the object, and its sync value becomes the
                        // new baseline for the colour comparison.
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(integralNormalizedObject);

                        ushort syncValueU16 = _dt.getNumericValueU16(result.Object.SyncValue);
                        _settingsSynch.IntegralGain = syncValueU16.ToString();
                        OnPropertyChanged("IntegralGainColor");

                        ioResults.Add(result);
                    }

                }

                ValueInfo constantScalingValue = values.FirstOrDefault(value => value.Name == sCConstantScaling);
                if ((constantScalingValue != null) && (constantScalingValue.IsActive))
                {
                    MCManager.Models.MCObject constantScalingAbsoluteObject = _myMC.getObjectByIndex("0x2502", "0x03");
                    if (constantScalingAbsoluteObject != null)
                    {
                        double value = _dt.getNumericValueDouble(ConstantScaling);
                        constantScalingAbsoluteObject.Value = Math.Round(value).ToString();

                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(constantScalingAbsoluteObject);
                        ioResults.Add(result);
                    }

                    MCManager.Models.MCObject constantScalingNormalizedObject = _myMC.getObjectByIndex("0x2503", "0x03");
                    if (constantScalingNormalizedObject != null)
                    {
                        double value = _dt.getNumericValueDouble(ConstantScaling);
                        constantScalingNormalizedObject.Value = Math.Round(value).ToString();

                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(constantScalingNormalizedObject);

                        byte syncValueU8 = _dt.getNumericValueU8(result.Object.SyncValue);
                        _settingsSynch.ConstantScaling = syncValueU8.ToString();
                        OnPropertyChanged("ConstantScalingColor");

                        ioResults.Add(result);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception skips the remaining rows, but the writes that already completed are
                // still processed below.
                ShowError("Error found", ex.Message);
            }


            // Update Memory Objects
            ObservableCollection<MCObject> objects = _myMC.getObjectsfromIOResult(ioResults);
            // Write errors are printed, and whatever objects were written are handed to
            // setControllerNetworkValues.
            ObservableCollection<MCObjectErrorInfo> errors = _myMC.getErrorsfromIOResult(ioResults);

            // Print Errors in Write
            if (errors.Count > 0)
            {
                _myMC.printWriteErrors(errors);
            }

            _myMC.setControllerNetworkValues(objects);

            // Save on Drive
            if (saveOnDrive)
            {
                try
                {
                    // The commit is attempted whenever it was requested, even if some writes above
                    // failed.
                    _myMC.CommitParameters();
                }
                catch (Exception)
                {
                    ShowError("Save Values", "Unable to Commit Parameters to Drive");
                }
            }
        }

        // Current Loop Wizard - Plot1 & Plot2

        public ICommand CalculateMaxCurrentCommand { get; private set; }
        /// <summary>
        /// Starts the max-current worker and then shows a modal progress dialog. That call blocks
        /// until WorkerCalculateMaxCurrentCompleted closes the dialog through _loadingViewModel.
        /// </summary>
        public void OnCalculateMaxCurrent(Object arg)
        {
            try
            {
                if (!_bWorkerCalculateMaxCurrent.IsBusy)
                {
                    _bWorkerCalculateMaxCurrent.RunWorkerAsync();
                }

                _loadingViewModel = new LoadingViewModel();
                _loadingViewModel.IsBusy = true;
                _loadingViewModel.Message = "Calculating Max Current..";

                _loadingWindow = new LoadingWindow();
                _loadingWindow.Height = 150;
                _loadingWindow.Width = 250;

                _loadingWindow.Owner = Application.Current.MainWindow;
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.Background = (Brush)(new BrushConverter().ConvertFrom("#FF636363"));
                _loadingWindow.ModalBackground = (Brush)(new BrushConverter().ConvertFrom("#FFFF0000"));
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);

                _loadingWindow.ShowDialog();
            }
            catch (Exception e)
            {
                ShowError("Error", e.Message);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It reads a value from the drive, passes it to the library's
        /// max-duty calculation and applies the result on the UI thread as the new current-level
        /// ceiling.
        /// </summary>
        private void WorkerDoCalculateMaxCurrent(object sender, DoWorkEventArgs e)
        {
            // The value -1 remains if anything throws before the library call, so the Completed
            // handler sees a failure.
            int i32Result = -1;

            try
            {
                double dPhaseResistance = 0;
                MCManager.Models.MCObject phaseResistance = _myMC.getObjectByIndex("0x2701", "0x01");
                MCObjectIOResult resultPhaseResistance = _myMC.readMCObjectFromNetworkConfirmed(phaseResistance);
                // The raw 16-bit value is passed by ref unscaled.
                dPhaseResistance = _dt.getNumericValueU16(resultPhaseResistance.Object.Value);

                // The library is initialised with the drive's device instance before each
                // calculation. Modelling, the theoric model and the identified-plant controller
                // design do the same before their own library calls.
                CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_Init(_myMC.OnlineInfo.Device.Instance);
                double dMaxDuty = 0;
                i32Result = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_CalculateMaxDuty(_myMC.OnlineInfo.NodeID, ref dPhaseResistance, out dMaxDuty);
                // Any non-zero return counts as a failure. The thrown exception only routes to the
                // error dialog, and i32Result keeps the library's code.
                if (i32Result != 0)
                {
                    throw new Exception();
                }

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // The maximum is truncated, so 87.9 becomes 87. A current level above it is
                    // pulled down to it; a lower level is kept.
                    MaxCurrentLevel = (int)dMaxDuty;
                    if (CurrentLevel > MaxCurrentLevel)
                    {
                        CurrentLevel = MaxCurrentLevel;
                    }
                }));
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    ShowError("Error found", "Error calculating Max Current");
                }));
            }

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The result is stored through the dispatcher so that the Completed handler reads
                // the final value on the UI thread.
                _i32CalculateMaxCurrentResult = i32Result;
            }));
        }

        void WorkerCalculateMaxCurrentCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Closes the progress dialog. Modelling is enabled only after a successful
            // calculation, and a failure leaves ModelizeEnabled as it was.
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (_i32CalculateMaxCurrentResult == 0)
                {
                    ModelizeEnabled = true;
                }
            }));
        }

        public ICommand ModelizeCommand { get; private set; }
        public void OnModellize(Object arg)
        {
            // The flag is reset so an earlier confirmation cannot carry over. The check below
            // relies on the Closed handler having run by the time ShowDialog returns.
            _bRunModellize = false;

            string header = "Identify Model";
            string body = "Motor will move during model identification process.\nContinue anyway?";

            UserInteractionWindow window = new UserInteractionWindow(UserWindowType.YesNo, header, body);
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Closed += OnClosedReadModellize;
            window.ShowDialog();

            if (_bRunModellize)
            {
                RunModelize();
            }
        }

        private void OnClosedReadModellize(object sender, WindowClosedEventArgs e)
        {
            // Only an explicit Yes sets the flag. No, or closing the window, leaves it false.
            if ((e.DialogResult == true) && (e.DialogResult != null))
            {
                _bRunModellize = true;
            }
        }

        private void RunModelize()
        {
            try
            {
                if (!_bWorkerModellize.IsBusy)
                {
                    _bWorkerModellize.RunWorkerAsync();
                }

                // This progress dialog has a cancel button bound to CancelModelizeCommand. It
                // stays open until WorkerModellizeCompleted closes it.
                _loadingWindowWithCancel = new LoadingViewWithCancelWindow("Calculating model...", CancelModelizeCommand);
                _loadingWindowWithCancel.Owner = Application.Current.MainWindow;
                _loadingWindowWithCancel.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindowWithCancel.ShowDialog();
            }
            catch (Exception e)
            {
                ShowError("Error", e.Message);
            }
        }

        /// <summary>
        /// Runs the plant identification on the worker thread. It resets the model, runs the
        /// experiment at the chosen current level, derives bandwidth and damping limits from the
        /// new model and clamps the identified-plant values into them. On success it reports
        /// SUCCESS; on any failure it reports FAILED with an error dialog.
        /// </summary>
        private void WorkerDoModellize(object sender, DoWorkEventArgs e)
        {
            int i32Result = -1;

            try
            {
                // The timeout is passed unchanged to contlibNET_Tune_ModelizePlant.
                const uint ui32Timeout = 250000;

                CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_Init(_myMC.OnlineInfo.Device.Instance);

                // The model is emptied before the call, so data restored from ConfigSaver is not
                // passed in.
                _model.bModelType = false;
                _model.bModelContNDisc = false;
                _model.dTs = 0;
                _model.u16ZeroOrder = 0;
                _model.u16PoleOrder = 0;
                _model.dZeroCoeff = new List<double>();
                _model.dPoleCoeff = new List<Double>();
                _model.u16TotalData = 0;
                _model.dDemandData = new List<Double>();
                _model.dActualData = new List<Double>();

                // System Resolution
                _sysResolution.dPosResolution = 5;
                _sysResolution.dVelResolution = 0;
                _sysResolution.dTorqueResolution = 0;

                // The current level passes through a short cast before becoming a double. 50 stays
                // 50.0, while values outside the 16-bit signed range would wrap in an unchecked
                // conversion.
                i32Result = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_Tune_ModelizePlant(_myMC.OnlineInfo.NodeID, (byte)0, ui32Timeout, ((double)(((short)(_i32CurrentLevel)))), ref _model, ref _sysResolution);
                if (i32Result == 0)
                {
                    // Check min and max values for damping and bandwidth
                    CONTLIB._tBoundary BandWitdthBoundary;
                    // The boundaries start at zero and the library fills them from the new model.
                    BandWitdthBoundary.Min = 0;
                    BandWitdthBoundary.Max = 0;

                    CONTLIB._tBoundary DumpingRateBoundary;
                    DumpingRateBoundary.Min = 0;
                    DumpingRateBoundary.Max = 0;


                    i32Result = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_Tune_CheckControllerBoundaries((byte)0, ref _model, ref BandWitdthBoundary, ref DumpingRateBoundary);
                    if (i32Result == 0)
                    {
                        // Only the lower bandwidth limit comes from the model; the upper limit
                        // stays as CalculateBandwithHighBoundary set it. The bandwidth is clamped
                        // into the range, so 200 with a new minimum of 250 becomes 250.
                        _bandwidthDownBoundary = BandWitdthBoundary.Min;

                        if (_bandwidth < _bandwidthDownBoundary)
                        {
                            _bandwidth = _bandwidthDownBoundary;
                        }
                        else if (_bandwidth > _bandwidthHighBoundary)
                        {
                            _bandwidth = _bandwidthHighBoundary;
                        }

                        // Both damping limits come from the model, and the damping is clamped into
                        // them. For example, 2.5 within [0.7, 2] becomes 2.
                        _dumpingDownBoundary = DumpingRateBoundary.Min;
                        _dumpingHighBoundary = DumpingRateBoundary.Max;

                        if (_dumpingRate < _dumpingDownBoundary)
                        {
                            _dumpingRate = _dumpingDownBoundary;
                        }
                        else if (DumpingRate > _dumpingHighBoundary)
                        {
                            _dumpingRate = _dumpingHighBoundary;
                        }

                        // Marking the model done enables the controller calculation for the
                        // identified plant.
                        ModelizeDone = true;
                        
                        // The fields were written directly off the UI thread, so the bound
                        // properties are announced through the dispatcher.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            OnPropertyChanged("Bandwidth");
                            OnPropertyChanged("BandwidthDownBoundary");
                            OnPropertyChanged("BandwidthHighBoundary");
                            OnPropertyChanged("BandwidthBarEnabled");
                            OnPropertyChanged("DumpingRate");
                            OnPropertyChanged("DumpingDownBoundary");
                            OnPropertyChanged("DumpingHighBoundary");

                            IdentifyModelResult = sCSuccessMessage;
                        }));
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    // A failed identification sets the red FAILED text and shows an error dialog.
                    // Earlier boundaries and the done flag are left untouched.
                    IdentifyModelResult = sCFailedMessage;
                    ShowError("Error found", "Error creating Model");
                }));
            }

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Stored on the UI thread for the Completed handler. The value is 0 only when both
                // the modelling call and the boundary check succeeded.
                _i32ModelizeResult = i32Result;
            }));
        }

        private void WorkerModellizeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Closes the cancel dialog. On success it then plots the identified model's Bode
            // response through CalcTheoricCommand.
            _loadingWindowWithCancel.OnClose(null);

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (_i32ModelizeResult == 0)
                {
                    CalcTheoricCommand.Execute(null);
                }
            }));
        }

        public ICommand CancelModelizeCommand { get; private set; }
        public void OnCancelModellize(Object arg)
        {
            try
            {
                // Asks the library to stop the running experiment. The worker then reports
                // whatever result the modelling call returns.
                CONTLIB.cCONTLIBBaseClass.Instance.conlibNET_StopModelling();
            }
            catch (Exception e)
            {
                ShowError("Error", e.Message);
            }
        }

        public ICommand CalcTheoricCommand { get; private set; }
        /// <summary>
        /// Starts the Bode worker for the identified model and shows a progress dialog that names
        /// the current modelling plot type.
        /// </summary>
        public void OnCalcTheoric(Object arg)
        {
            try
            {
                if (!_bWorkerCalcTheoric.IsBusy)
                {
                    _bWorkerCalcTheoric.RunWorkerAsync();
                }

                _loadingViewModel = new LoadingViewModel();
                _loadingViewModel.IsBusy = true;
                _loadingViewModel.Message = "Calculating " + PlotTypeModelling + " Values..";

                _loadingWindow = new LoadingWindow();
                _loadingWindow.Height = 150;
                _loadingWindow.Width = 300;

                _loadingWindow.Owner = Application.Current.MainWindow;
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.Background = (Brush)(new BrushConverter().ConvertFrom("#FF636363"));
                _loadingWindow.ModalBackground = (Brush)(new BrushConverter().ConvertFrom("#FFFF0000"));
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);

                _loadingWindow.ShowDialog();

            }
            catch (Exception e)
            {
                ShowError("Error", e.Message);
            }
        }

        /// <summary>
        /// Sweeps the open-loop Bode response of the identified model _model on the worker thread.
        /// Magnitude and phase are collected per frequency into two new channels, which then
        /// replace the contents of the theoric channel collections.
        /// </summary>
        private void WorkerDoCalcTheoric(object sender, DoWorkEventArgs e)
        {
            int i32Temp;
            double dMag, dPhase, dFreq;
            int i32Result;

            try
            {
                // Loop Current Plots
                if (_theoricalChannels1 == null)
                {
                    // A collection that does not exist yet is created here. An existing one may
                    // already be bound, so it is cleared on the UI thread instead.
                    _theoricalChannels1 = new ObservableCollection<LoopChannel>();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        _theoricalChannels1.Clear();
                    }));
                }

                if (_theoricalChannels2 == null)
                {
                    _theoricalChannels2 = new ObservableCollection<LoopChannel>();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        _theoricalChannels2.Clear();
                    }));
                }

                LoopChannel channel1 = new LoopChannel(Brush1);
                LoopChannel channel2 = new LoopChannel(Brush2);

                // The sweep has 20000 points from 0.01 up to just below 1000. i=0 gives 0.01,
                // i=10000 gives 500.005, and the last point, i=19999, gives about 999.95. The
                // open- and closed-loop workers use the same grid.
                int i32Total = 20000;
                dMag = 0;
                dPhase = 0;
                dFreq = 0;
                for (i32Temp = 0; i32Temp < i32Total; i32Temp++)
                {
                    dFreq = (((double)i32Temp) / ((double)i32Total)) * (1000 - 0.01) + 0.01;

                    i32Result = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_OpenLoopBode(ref _model, dFreq, ref dMag, ref dPhase);
                    if (i32Result == 0)
                    {
                        channel1.ChartPoints.Add(new LoopChartPoint((double)dFreq, (double)dMag));
                        channel2.ChartPoints.Add(new LoopChartPoint((double)dFreq, (double)dPhase));
                    }
                    else
                    {
                        // A single failing frequency abandons the whole sweep, leaving the plot
                        // collections cleared.
                        throw new Exception();
                    }
                }

                // Points are built off the UI thread in local channels, then added to the bound
                // collections in one dispatcher call.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _theoricalChannels1.Add(channel1);
                    _theoricalChannels2.Add(channel2);
                }));

                OnPropertyChanged("TheoricalChannels1");
                OnPropertyChanged("TheoricalChannels2");
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    ShowError("Error found", "Error calculating Theoric Values");
                }));
            }
        }

        private void WorkerCalcTheoricCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only closes the progress dialog. Success or failure has already been reported by the
            // worker.
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);
        }

        public ICommand CalcTheoricModelCommand { get; private set; }
        /// <summary>
        /// Builds the theoric plant from motor parameters synchronously on the calling thread,
        /// using the drive's cached object values rather than fresh network reads. The controller
        /// boundaries derived from it are applied through the public properties.
        /// </summary>
        public void OnCalcTheoricModel(Object arg)
        {
            try
            {
                // The flag is cleared first, so a failure leaves the controller calculation
                // without a theoric model.
                _theoricModelDone = false;

                CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_Init(_myMC.OnlineInfo.Device.Instance);

                double dPhaseResistance = 0;
                MCManager.Models.MCObject phaseResistance = _myMC.getObjectByIndex("0x2701", "0x01");
                // A missing object or empty text leaves the value at 0.
                if ((phaseResistance != null) && (phaseResistance.Value != ""))
                {
                    ushort uu16temp = _dt.getNumericValueU16(phaseResistance.Value);
                    // The value is stored in thousandths: raw 1500 gives 1.5.
                    dPhaseResistance = ((double)uu16temp) / 1000;
                }
                

                double dPhaseInductance = 0;
                MCManager.Models.MCObject phaseInductance = _myMC.getObjectByIndex("0x2701", "0x02");
                if ((phaseInductance != null) && (phaseInductance.Value != ""))
                {
                    ushort uu16temp = _dt.getNumericValueU16(phaseInductance.Value);
                    // The value is stored in units of 1e-5: raw 250 gives 0.0025.
                    dPhaseInductance = ((double)uu16temp) / 100000;
                }

                _theoricModel.bModelType = false;
                _theoricModel.bModelContNDisc = false;
                _theoricModel.dTs = 0;
                _theoricModel.u16ZeroOrder = 0;
                _theoricModel.u16PoleOrder = 0;
                _theoricModel.dZeroCoeff = new List<double>();
                _theoricModel.dPoleCoeff = new List<Double>();
                _theoricModel.u16TotalData = 0;
                _theoricModel.dDemandData = new List<Double>();
                _theoricModel.dActualData = new List<Double>();

                _theoricSysResolution.dPosResolution = 5;
                _theoricSysResolution.dVelResolution = 0;
                _theoricSysResolution.dTorqueResolution = 0;

                // Only resistance and inductance are supplied. The other four numeric parameters
                // are passed as zero.
                int result = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_Tune_ModelizeTheoricalPlant(_myMC.OnlineInfo.NodeID, (byte)0, dPhaseResistance, dPhaseInductance,
                    0, 0, 0, 0, ref _theoricModel, ref _theoricSysResolution);
                if (result == 0)
                {
                    // Check min and max values for damping and bandwidth
                    CONTLIB._tBoundary BandWitdthBoundary;
                    BandWitdthBoundary.Min = 0;
                    BandWitdthBoundary.Max = 0;

                    CONTLIB._tBoundary DumpingRateBoundary;
                    DumpingRateBoundary.Min = 0;
                    DumpingRateBoundary.Max = 0;

                    result = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_Tune_CheckControllerBoundaries((byte)0, ref _theoricModel, ref BandWitdthBoundary, ref DumpingRateBoundary);
                    if (result == 0)
                    {
                        // Writing through the public properties reaches the theoric fields because
                        // DesignSource is motor parameters whenever this runs, from the setter,
                        // from OnNavigatedTo or from its button. Clamping then works as in
                        // modelling: only the lower bandwidth limit changes.
                        BandwidthDownBoundary = BandWitdthBoundary.Min;

                        if (Bandwidth < BandwidthDownBoundary)
                        {
                            Bandwidth = BandwidthDownBoundary;
                        }
                        else if (Bandwidth > BandwidthHighBoundary)
                        {
                            Bandwidth = BandwidthHighBoundary;
                        }

                        DumpingDownBoundary = DumpingRateBoundary.Min;
                        DumpingHighBoundary = DumpingRateBoundary.Max;

                        if (DumpingRate < DumpingDownBoundary)
                        {
                            DumpingRate = DumpingDownBoundary;
                        }
                        else if (DumpingRate > DumpingHighBoundary)
                        {
                            DumpingRate = DumpingHighBoundary;
                        }

                        _theoricModelDone = true;
                        // The flag is raised only on success, which enables the controller
                        // calculation for motor parameters.
                        OnPropertyChanged("CalcControllerEnabled");
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                ShowError("Error found", "Unable to calculate Theoric Model");
            }
        }

        // Controllers

        public ICommand CalcControllerCommand { get; private set; }
        /// <summary>
        /// Designs the controller for the current source. It clears the old loop plots, gathers
        /// motor and supply values from the drive, and either applies the gains the library
        /// proposes for the identified plant or tunes gains from motor parameters. Errors show a
        /// dialog and leave CalcControllerDone false.
        /// </summary>
        public void OnCalcController(Object arg)
        {
            try
            {
                // The old Bode plots belong to the previous controller, so they are cleared.
                ClearLoopsChartChannels();

                // Only the done flag of the current design source is reset.
                CalcControllerDone = false;

                double dPhaseMarginAchieved = 0;
                // Damping is read through the property, so it is the value of the current source.
                double dDampingRate = DumpingRate;
                List<CONTLIB._tObjValue> proposedValues = new List<CONTLIB._tObjValue>();
                double dRphase = 0;
                double dLphase = 0;
                double dRatedCurrent = 0;
                double dBusVoltage = 0;

                MCManager.Models.MCObject phaseResistance = _myMC.getObjectByIndex("0x2701", "0x01");
                if ((phaseResistance != null) && (phaseResistance.Value != ""))
                {
                    ushort uu16temp = _dt.getNumericValueU16(phaseResistance.Value);
                    dRphase = ((double) uu16temp) / 1000;
                }

                MCManager.Models.MCObject phaseInductance = _myMC.getObjectByIndex("0x2701", "0x02");
                if ((phaseInductance != null) && (phaseInductance.Value != ""))
                {
                    ushort uu16temp = _dt.getNumericValueU16(phaseInductance.Value);
                    dLphase = ((double)uu16temp) / 100000;
                }
                                
                MCManager.Models.MCObject ratedCurrent = _myMC.getObjectByIndex("0x6075", REGISTER_HW_AVAILABLE_REGISTERS_SUBINDEX_VALUE);
                if ((ratedCurrent != null) && (ratedCurrent.Value != ""))
                {
                    uint uu32temp = _dt.getNumericValueU32(ratedCurrent.Value);
                    // The value is stored in thousandths: raw 2500 gives 2.5.
                    dRatedCurrent = ((double)uu32temp) / 1000;
                }

                // Unlike the other inputs, the bus voltage is read fresh from the drive. A null or
                // empty result leaves it at 0, and the value is scaled by 1000 like the rated
                // current.
                MCManager.Models.MCObject busVoltage = _myMC.readMCObjectFromNetwork("0x6079", REGISTER_HW_AVAILABLE_REGISTERS_SUBINDEX_VALUE);
                if ((busVoltage != null) && (busVoltage.Value != ""))
                {
                    uint uu32temp = _dt.getNumericValueU32(busVoltage.Value);
                    dBusVoltage = ((double)uu32temp) / 1000;
                }
                        
                // Any source other than the two known ones does nothing past this point, leaving
                // CalcControllerDone false.
                switch (DesignSource)
                {
                    case sCDesignSourceByIdentificationPlant:
                        double bandWidth = _bandwidth;

                        // A non-zero return aborts the design. Otherwise each proposed object
                        // value goes through setValue, which maps only index 0x2503 subindexes 1
                        // to 3 onto the gains.
                        if (CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_Tune_CalcController((byte)0, ref _model, ref _sysResolution, ref _controllerModel, dDampingRate, bandWidth, ref dPhaseMarginAchieved, proposedValues) != 0)
                        {
                            throw new Exception();
                        }
                        proposedValues.ForEach(setValue);
                        CalcControllerDone = true;
                        break;
                    case sCDesignSourceByMotorParameters:
                        double theoricBandWidth = _theoricBandwidth;
                        
                        // Here the gains come from the CContLib tuning into ctrl. The
                        // CalcController call fills _theoricControllerModel for the Bode plots,
                        // and its return code does not affect the gains. Failures show the
                        // exception text rather than the generic message.
                        try
                        {
                            CONTLIB.tCurrentLoopConstants ctrl = new CONTLIB.tCurrentLoopConstants();
                            CONTLIB.CContLib.Instance.SetMotorParameters(dRphase, dLphase, dRatedCurrent);
                            CONTLIB.CContLib.Instance.SetSystemParameters(dBusVoltage);
                            // Sampling time is the inverse of the loop frequency, so 10000 Hz
                            // gives 0.0001 s.
                            double samplingTime = (1.0 / _currentLoopFrecuency);
                            CONTLIB.CContLib.Instance.SetSamplingTime(samplingTime);
                            CONTLIB.CContLib.Instance.CurrentLoopTuning(dDampingRate, theoricBandWidth, ref ctrl);
                            CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_Tune_CalcController((byte)0, ref _theoricModel, ref _theoricSysResolution, ref _theoricControllerModel, dDampingRate, theoricBandWidth, ref dPhaseMarginAchieved, proposedValues);

                            ProportionalGain = ctrl.i16Kp.ToString(); 
                            IntegralGain = ctrl.i16Ki.ToString();
                            ConstantScaling = ctrl.u8Scale.ToString();
                            CalcControllerDone = true;
                        }
                        catch (Exception ex)
                        {
                            ShowError("Error found", ex.Message);
                        }
                        break;
                }
            }
            catch (Exception)
            {
                ShowError("Error found", "Error calculating Controller");
            }
        }

        private void setValue(CONTLIB._tObjValue proposedValue)
        {
            // Only proposals for the 0x2503 object are applied. Subindexes 1, 2 and 3 set the
            // proportional gain, integral gain and scaling, and anything else is ignored.
            if (proposedValue.u32Index == 9475u)       // 0x2503
            {
                switch (proposedValue.u8SubIndex)
                {
                    case 1:
                        ProportionalGain = proposedValue.i64Value.ToString();
                        break;
                    case 2:
                        IntegralGain = proposedValue.i64Value.ToString();
                        break;
                    case 3:
                        ConstantScaling = proposedValue.i64Value.ToString();
                        break;
                }
            }
        }

        // Diagram

        public ICommand ShowDiagramCommand { get; private set; }
        public void OnShowDiagram(Object arg)
        {
            // Shows a fixed diagram image in a modal window centred on the screen.
            ImageWindow diagramWindow = new ImageWindow("../Resources/CurrentLoop.png");
            diagramWindow.Header = "Current Loop Diagram";
            diagramWindow.Owner = Application.Current.MainWindow;
            diagramWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            diagramWindow.Width = 700;
            diagramWindow.Height = 245;

            diagramWindow.ShowDialog();
        }

        // Open Loop

        public ICommand OpenLoopCommand { get; private set; }
        /// <summary>
        /// Starts the open-loop Bode worker and shows a progress dialog named after the current
        /// design plot type. WorkerOpenLoopCompleted closes it.
        /// </summary>
        public void OnOpenLoop(Object arg)
        {
            try
            {
                if (!_bWorkerOpenLoop.IsBusy)
                {
                    _bWorkerOpenLoop.RunWorkerAsync();
                }

                _loadingViewModel = new LoadingViewModel();
                _loadingViewModel.IsBusy = true;
                _loadingViewModel.Message = "Calculating " + PlotTypeDesign + " Values..";

                _loadingWindow = new LoadingWindow();
                _loadingWindow.Height = 150;
                _loadingWindow.Width = 300;

                _loadingWindow.Owner = Application.Current.MainWindow;
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.Background = (Brush)(new BrushConverter().ConvertFrom("#FF636363"));
                _loadingWindow.ModalBackground = (Brush)(new BrushConverter().ConvertFrom("#FFFF0000"));
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);

                _loadingWindow.ShowDialog();
            }
            catch (Exception e)
            {
                ShowError("Error", e.Message);
            }
        }

        /// <summary>
        /// Sweeps the open-loop response of plant plus controller for the current design source
        /// over the shared 20000-point grid. The results go to the open-loop channel collections.
        /// </summary>
        private void WorkerDoOpenLoop(object sender, DoWorkEventArgs e)
        {
            int i32Temp;
            double dMag, dPhase, dFreq;
            int i32Result;


            try
            {
                // Loop Current Plots
                if (_openLoopChannels1 == null)
                {
                    _openLoopChannels1 = new ObservableCollection<LoopChannel>();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        _openLoopChannels1.Clear();
                    }));
                }

                if (_openLoopChannels2 == null)
                {
                    _openLoopChannels2 = new ObservableCollection<LoopChannel>();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        _openLoopChannels2.Clear();
                    }));
                }

                LoopChannel channel1 = new LoopChannel(Brush1);
                LoopChannel channel2 = new LoopChannel(Brush2);

                int i32Total = 20000;
                dMag = 0;
                dPhase = 0;
                dFreq = 0;
                for (i32Temp = 0; i32Temp < i32Total; i32Temp++)
                {
                    dFreq = (((double)i32Temp) / ((double)i32Total)) * (1000 - 0.01) + 0.01;
                    // i32Result is reset for each frequency, and the switch then sets it from the
                    // library call for the current source.
                    i32Result = 0;

                    switch (DesignSource)
                    {
                        case sCDesignSourceByIdentificationPlant:
                            i32Result = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_OpenLoopControllerBode((byte)0, ref _model, ref _controllerModel, dFreq, ref dMag, ref dPhase);
                            break;
                        case sCDesignSourceByMotorParameters:
                            i32Result = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_OpenLoopControllerBode((byte)0, ref _theoricModel, ref _theoricControllerModel, dFreq, ref dMag, ref dPhase);
                            break;
                    }


                    if (i32Result == 0)
                    {
                        channel1.ChartPoints.Add(new LoopChartPoint((double)dFreq, (double)dMag));
                        channel2.ChartPoints.Add(new LoopChartPoint((double)dFreq, (double)dPhase));
                    }
                    else
                    {
                        // A failing frequency abandons the sweep, leaving the open-loop
                        // collections cleared, and shows an error through the dispatcher.
                        throw new Exception();
                    }
                }

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _openLoopChannels1.Add(channel1);
                    _openLoopChannels2.Add(channel2);
                }));

                OnPropertyChanged("OpenLoopChannels1");
                OnPropertyChanged("OpenLoopChannels2");
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    ShowError("Error found", "Error calculating Theoric Values");
                }));
            }
        }

        private void WorkerOpenLoopCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);
        }

        // Close Loop

        public ICommand CloseLoopCommand { get; private set; }
        /// <summary>
        /// Same flow as OnOpenLoop, but for the closed-loop worker.
        /// </summary>
        public void OnCloseLoop(Object arg)
        {
            try
            {
                if (!_bWorkerCloseLoop.IsBusy)
                {
                    _bWorkerCloseLoop.RunWorkerAsync();
                }

                _loadingViewModel = new LoadingViewModel();
                _loadingViewModel.IsBusy = true;
                _loadingViewModel.Message = "Calculating " + PlotTypeDesign + " Values..";

                _loadingWindow = new LoadingWindow();
                _loadingWindow.Height = 150;
                _loadingWindow.Width = 300;

                _loadingWindow.Owner = Application.Current.MainWindow;
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.Background = (Brush)(new BrushConverter().ConvertFrom("#FF636363"));
                _loadingWindow.ModalBackground = (Brush)(new BrushConverter().ConvertFrom("#FFFF0000"));
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);

                _loadingWindow.ShowDialog();
            }
            catch (Exception e)
            {
                ShowError("Error", e.Message);
            }
        }

        /// <summary>
        /// Sweeps the closed-loop response of plant plus controller for the current design source,
        /// with the same grid, threading and failure handling as the open-loop worker.
        /// </summary>
        private void WorkerDoCloseLoop(object sender, DoWorkEventArgs e)
        {
            int i32Temp;
            double dMag, dPhase, dFreq;
            int i32Result;


            try
            {
                // Loop Current Plots
                if (_closeLoopChannels1 == null)
                {
                    _closeLoopChannels1 = new ObservableCollection<LoopChannel>();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        _closeLoopChannels1.Clear();
                    }));
                }

                if (_closeLoopChannels2 == null)
                {
                    _closeLoopChannels2 = new ObservableCollection<LoopChannel>();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        _closeLoopChannels2.Clear();
                    }));
                }

                LoopChannel channel1 = new LoopChannel(Brush1);
                LoopChannel channel2 = new LoopChannel(Brush2);

                int i32Total = 20000;
                dMag = 0;
                dPhase = 0;
                dFreq = 0;

                for (i32Temp = 0; i32Temp < i32Total; i32Temp++)
                {
                    dFreq = (((double)i32Temp) / ((double)i32Total)) * (1000 - 0.01) + 0.01;
                    i32Result = 0;

                    switch (DesignSource)
                    {
                        case sCDesignSourceByIdentificationPlant:
                            i32Result = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_CloseLoopBode((byte)0, ref _model, ref _controllerModel, dFreq, ref dMag, ref dPhase);
                            break;
                        case sCDesignSourceByMotorParameters:
                            i32Result = CONTLIB.cCONTLIBBaseClass.Instance.contlibNET_CloseLoopBode((byte)0, ref _theoricModel, ref _theoricControllerModel, dFreq, ref dMag, ref dPhase);
                            break;
                    }


                    if (i32Result == 0)
                    {
                        channel1.ChartPoints.Add(new LoopChartPoint((double)dFreq, (double)dMag));
                        channel2.ChartPoints.Add(new LoopChartPoint((double)dFreq, (double)dPhase));
                    }
                    else
                    {
                        throw new Exception();
                    }
                }

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _closeLoopChannels1.Add(channel1);
                    _closeLoopChannels2.Add(channel2);
                }));

                OnPropertyChanged("CloseLoopChannels1");
                OnPropertyChanged("CloseLoopChannels2");
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    ShowError("Error found", "Error calculating Theoric Values");
                }));
            }
        }

        private void WorkerCloseLoopCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);
        }

        // Experimental

        public ICommand ExperimentalCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation before experimental tuning. The actual work happens in
        /// onCloseConfirmDialog, and only on Yes.
        /// </summary>
        public void OnExperimentalCommand(Object arg)
        {
            string header = "Experimental tuning";
            string body = "This will stop any motion and clear any scope.\nDo you want to continue?";

            UserInteractionWindow window = new UserInteractionWindow(UserWindowType.YesNo, header, body);
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Closed += onCloseConfirmDialog;
            window.ShowDialog();
        }

        private void onCloseConfirmDialog(object sender, WindowClosedEventArgs e)
        {
            if ((e.DialogResult == true) && (e.DialogResult != null))
            {
                NavigationManager.Models.WindowsManager windowsManager;
                windowsManager = NavigationManager.Models.WindowsManager.Instance;
                // Both windows are created for the drive's name before commands are sent to them.
                // The motion window gets start and then homing; the scope gets stop and then
                // monitoring mode.
                windowsManager.createWindow("Scope", _myMC.Name);
                windowsManager.createWindow("Motion", _myMC.Name);

                windowsManager.sendMotionCommand(MotionCommands.DRVSTART, _myMC.Name);
                windowsManager.sendMotionCommand(MotionCommands.Homing, _myMC.Name);
                windowsManager.sendScopeCommand("Stop", _myMC.Name);
                windowsManager.sendScopeCommand("MonitoringMode", _myMC.Name);
            }
        }

        // Read & Save Methods
        private void GetParameters()
        {
            // Read Network config values - Current Loop Settings
            try
            {
                // Loads the view from the drive's object cache and from the saved state. _settings
                // is replaced by the helper's CurrentLoopSettings object, so gain edits land in
                // it, and SaveParameters assigns it back. The gains are parsed like in
                // ReadNetworkValues, and the cached sync values become the baseline.
                _settings = _myMC.ConfigHelper.CurrentLoopSettings;

                MCManager.Models.MCObject proportionalGainObject = _myMC.getObjectByIndex("0x2503", "0x01");
                if (proportionalGainObject != null)
                {
                    ushort u16Value = _dt.getNumericValueU16(proportionalGainObject.Value);
                    ProportionalGain = u16Value.ToString();
                    ushort u16SyncValue = _dt.getNumericValueU16(proportionalGainObject.SyncValue);
                    _settingsSynch.ProportionalGain = u16SyncValue.ToString();
                }

                MCManager.Models.MCObject integralGainObject = _myMC.getObjectByIndex("0x2503", "0x02");
                if (integralGainObject != null)
                {
                    ushort u16Value = _dt.getNumericValueU16(integralGainObject.Value);
                    IntegralGain = u16Value.ToString();
                    ushort u16SyncValue = _dt.getNumericValueU16(integralGainObject.SyncValue);
                    _settingsSynch.IntegralGain = u16SyncValue.ToString();
                }

                MCManager.Models.MCObject constantScalingObject = _myMC.getObjectByIndex("0x2503", "0x03");
                if (constantScalingObject != null)
                {
                    byte u8Value = _dt.getNumericValueU8(constantScalingObject.Value);
                    ConstantScaling = u8Value.ToString();
                    byte u8SynchValue = _dt.getNumericValueU8(constantScalingObject.SyncValue);
                    _settingsSynch.ConstantScaling = u8SynchValue.ToString();
                }

            }
            catch (Exception e)
            {
                // A failure here is reported separately. The unit and motor settings, the saved
                // state and the calibration flag below are still loaded.
                ShowError("Error found", "Error reading parameters: " + e.Message);
            }

            // The colours are refreshed once after all three pairs are set, since _settingsSynch
            // is written directly here.
            UpdateParametersColor();

            try
            {
                // Read Network config values - Units Settings
                _units = _myMC.ConfigHelper.UnitsSettings;

                // Read Network config values - Motor Settings
                _motor = _myMC.ConfigHelper.MotorSettings;

                // Update Units Converter
                _myMC.UnitsConverter.updateParameterValues();

                // Calculate Bandwidth high limit from the hardware registers
                CalculateBandwithHighBoundary();
													 
                // Read MCM configuration - MCM can store old values in memory
                if (_myMC.ConfigSaver.getSavedObject(sCSelectedPaneKey) != null)
                {
                    // The saved pane key marks that an earlier visit stored state. Every other key
                    // is then assumed present, because each value is cast or unboxed directly.
                    // setActivePane needs LoopsPanes to be set by now.
                    SelectedPane = (string)_myMC.ConfigSaver.getSavedObject(sCSelectedPaneKey);
                    setActivePane(SelectedPane);

                    ModelizeEnabled = (bool)_myMC.ConfigSaver.getSavedObject(sCModelizeEnabledKey);
                    CurrentLevel = (int)_myMC.ConfigSaver.getSavedObject(sCCurrentLevelKey);
                    MaxCurrentLevel = (int)_myMC.ConfigSaver.getSavedObject(sCCurrentLevelMaxKey);
                    MinCurrentLevel = (int)_myMC.ConfigSaver.getSavedObject(sCCurrentLevelMinKey);

                    // The bandwidth upper limits are not restored. They keep the values
                    // CalculateBandwithHighBoundary computed just before.
                    _dumpingRate = (double)_myMC.ConfigSaver.getSavedObject(sCDumpingRateKey);
                    _dumpingHighBoundary = (double)_myMC.ConfigSaver.getSavedObject(sCDumpingRateMaxKey);
                    _dumpingDownBoundary = (double)_myMC.ConfigSaver.getSavedObject(sCDumpingRateMinKey);
                    _bandwidth = ((double)_myMC.ConfigSaver.getSavedObject(sCBandwidthKey));
                    _bandwidthDownBoundary = (double)_myMC.ConfigSaver.getSavedObject(sCBandwidthMinKey);
                    _theoricDumpingRate = (double)_myMC.ConfigSaver.getSavedObject(sCDumpingRateTheoricKey);
                    _theoricDumpingHighBoundary = (double)_myMC.ConfigSaver.getSavedObject(sCDumpingRateMaxTheoricKey);
                    _theoricDumpingDownBoundary = (double)_myMC.ConfigSaver.getSavedObject(sCDumpingRateMinTheoricKey);
                    _theoricBandwidth = (double)_myMC.ConfigSaver.getSavedObject(sCBandwidthTheoricKey);
                    _theoricBandwidthDownBoundary = (double)_myMC.ConfigSaver.getSavedObject(sCBandwidthMinTheoricKey);
                    IdentifyModelResult = (string)_myMC.ConfigSaver.getSavedObject(sCModelResultKey);

                    _model = (CONTLIB._tModel)_myMC.ConfigSaver.getSavedObject(sCModelKey);
                    _sysResolution = (CONTLIB._tSystemRes)_myMC.ConfigSaver.getSavedObject(sCSystemResKey);
                    _modelDone = (bool)_myMC.ConfigSaver.getSavedObject(sCModelDoneKey);
                    _theoricModel = (CONTLIB._tModel)_myMC.ConfigSaver.getSavedObject(sCTheoricModelKey);
                    _theoricSysResolution = (CONTLIB._tSystemRes)_myMC.ConfigSaver.getSavedObject(sCTheoricSystemResKey);
                    _theoricModelDone = (bool)_myMC.ConfigSaver.getSavedObject(sCTheoricModelDoneKey);
                    // The restored plot collections replace the current ones through their
                    // properties, so bindings pick them up.
                    TheoricalChannels1 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCTheoricalChannel1Key);
                    TheoricalChannels2 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCTheoricalChannel2Key);
                
                    _controllerModel = (CONTLIB._tController)_myMC.ConfigSaver.getSavedObject(sCControllerKey);
                    _calcControllerDone = (bool)_myMC.ConfigSaver.getSavedObject(sCControllerDoneKey);
                    _theoricControllerModel = (CONTLIB._tController)_myMC.ConfigSaver.getSavedObject(sCTheoricControllerKey);
                    _calcControllerTheoricDone = (bool)_myMC.ConfigSaver.getSavedObject(sCTheoricControllerDoneKey);

                    PlotTypeDesign = (string)_myMC.ConfigSaver.getSavedObject(sCPlotTypeKey);
                    OpenLoopChannels1 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCOpenLoopChannel1Key);
                    OpenLoopChannels2 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCOpenLoopChannel2Key);
                    CloseLoopChannels1 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCCloseLoopChannel1Key);
                    CloseLoopChannels2 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCCloseLoopChannel2Key);

                    // DesignSource is restored last. Its setter re-announces the source-dependent
                    // properties once all fields are back, and for motor parameters it recomputes
                    // the theoric model from the current drive objects.
                    DesignSource = (string)_myMC.ConfigSaver.getSavedObject(sCDesignSourceKey);
                }

                // This object's value overrides the restored ModelizeEnabled. A value of 0 enables
                // modelling directly and hides the max-current step; any other value requires the
                // max-current step first.
                MCManager.Models.MCObject calibratedObject = _myMC.getObjectByIndex(REGISTER_HW_CONFIGURATION_INDEX, "0x07");
                if (calibratedObject != null)
                {
                    byte u8Value = _dt.getNumericValueU8(calibratedObject.Value);
                    if (u8Value == (byte)0)
                    {
                        ModelizeEnabled = true;
                        CalculateMaxCurrentVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ModelizeEnabled = false;
                        CalculateMaxCurrentVisibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", "Error reading configuration: " + e.Message);
            }
        }

        private void SaveParameters()
        {
            // Save Network config values - Current Loop Settings
            try
            {
                // The edited settings go back to the helper, and each gain is set on both the
                // 0x2502 and 0x2503 objects, matching the pairs OnSaveValues writes.
                _myMC.ConfigHelper.CurrentLoopSettings = _settings;

                _myMC.setObjectValue("0x2502", "0x01", ProportionalGain);
                _myMC.setObjectValue("0x2503", "0x01", ProportionalGain);
                _myMC.setObjectValue("0x2502", "0x02", IntegralGain);
                _myMC.setObjectValue("0x2503", "0x02", IntegralGain);
                _myMC.setObjectValue("0x2502", "0x03", ConstantScaling);
                _myMC.setObjectValue("0x2503", "0x03", ConstantScaling);
            }
            catch (Exception e)
            {
                ShowError("Error found", "Error saving parameters: " + e.Message);
            }

            // Save MCM configuration - MCM can store old values in memory
            try
            {
                // The view state is stored under the same keys GetParameters reads. Failures here
                // are reported apart from the gain values above.
                _myMC.ConfigSaver.addSavedObject(sCSelectedPaneKey, SelectedPane);
                _myMC.ConfigSaver.addSavedObject(sCModelizeEnabledKey, ModelizeEnabled);
                _myMC.ConfigSaver.addSavedObject(sCCurrentLevelKey, CurrentLevel);
                _myMC.ConfigSaver.addSavedObject(sCCurrentLevelMaxKey, MaxCurrentLevel);
                _myMC.ConfigSaver.addSavedObject(sCCurrentLevelMinKey, MinCurrentLevel);
                _myMC.ConfigSaver.addSavedObject(sCDumpingRateKey, _dumpingRate);
                _myMC.ConfigSaver.addSavedObject(sCDumpingRateMaxKey, _dumpingHighBoundary);
                _myMC.ConfigSaver.addSavedObject(sCDumpingRateMinKey, _dumpingDownBoundary);
                _myMC.ConfigSaver.addSavedObject(sCBandwidthKey, _bandwidth);
                _myMC.ConfigSaver.addSavedObject(sCBandwidthMinKey, _bandwidthDownBoundary);
                _myMC.ConfigSaver.addSavedObject(sCDumpingRateTheoricKey, _theoricDumpingRate);
                _myMC.ConfigSaver.addSavedObject(sCDumpingRateMaxTheoricKey, _theoricDumpingHighBoundary);
                _myMC.ConfigSaver.addSavedObject(sCDumpingRateMinTheoricKey, _theoricDumpingDownBoundary);
                _myMC.ConfigSaver.addSavedObject(sCBandwidthTheoricKey, _theoricBandwidth);
                _myMC.ConfigSaver.addSavedObject(sCBandwidthMinTheoricKey, _theoricBandwidthDownBoundary);
                _myMC.ConfigSaver.addSavedObject(sCModelResultKey, IdentifyModelResult);
                
                _myMC.ConfigSaver.addSavedObject(sCModelDoneKey, _modelDone);
                _myMC.ConfigSaver.addSavedObject(sCTheoricModelDoneKey, _theoricModelDone);
                _myMC.ConfigSaver.addSavedObject(sCModelKey, _model);
                _myMC.ConfigSaver.addSavedObject(sCSystemResKey, _sysResolution);
                _myMC.ConfigSaver.addSavedObject(sCTheoricModelKey, _theoricModel);
                _myMC.ConfigSaver.addSavedObject(sCTheoricSystemResKey, _theoricSysResolution);
                _myMC.ConfigSaver.addSavedObject(sCTheoricalChannel1Key, TheoricalChannels1);
                _myMC.ConfigSaver.addSavedObject(sCTheoricalChannel2Key, TheoricalChannels2);


                _myMC.ConfigSaver.addSavedObject(sCDesignSourceKey, DesignSource);
                _myMC.ConfigSaver.addSavedObject(sCControllerKey, _controllerModel);
                _myMC.ConfigSaver.addSavedObject(sCTheoricControllerKey, _theoricControllerModel);
                _myMC.ConfigSaver.addSavedObject(sCControllerDoneKey, _calcControllerDone);
                _myMC.ConfigSaver.addSavedObject(sCTheoricControllerDoneKey, _calcControllerTheoricDone);
                _myMC.ConfigSaver.addSavedObject(sCPlotTypeKey, PlotTypeDesign);
                _myMC.ConfigSaver.addSavedObject(sCOpenLoopChannel1Key, OpenLoopChannels1);
                _myMC.ConfigSaver.addSavedObject(sCOpenLoopChannel2Key, OpenLoopChannels2);
                _myMC.ConfigSaver.addSavedObject(sCCloseLoopChannel1Key, CloseLoopChannels1);
                _myMC.ConfigSaver.addSavedObject(sCCloseLoopChannel2Key, CloseLoopChannels2);
            }
            catch (Exception e)
            {
                ShowError("Error found", "Error saving configuration: " + e.Message);
            }
        }

        private void UpdateParametersColor()
        {
            // Raises all three colour properties after both settings copies have been changed
            // directly.
            OnPropertyChanged("ProportionalGainColor");
            OnPropertyChanged("IntegralGainColor");
            OnPropertyChanged("ConstantScalingColor");
        }

        // Others

        private void setActivePane(string sPane)
        {
            // The first pane whose name matches is taken, and the tab index follows from the
            // matched name. A name other than the two known panes leaves the selection unchanged.
            RadPane activePane = null;

            foreach (RadPane pane in LoopsPanes.Items)
            {
                if (pane.Name == sPane)
                {
                    activePane = pane;
                    break;
                }
            }

            if (activePane.Name == sCModellingPane)
            {
                LoopsPanes.SelectedIndex = 0;
            }
            else if (activePane.Name == sCDesignPane)
            {
                LoopsPanes.SelectedIndex = 1;
            }
        }

        private void createPlotTypes()
        {
            // Modelling Types
            _plotTypesModelling = new ObservableCollection<string>();
            _plotTypesModelling.Add("Identified Model");
            OnPropertyChanged("PlotTypesModelling");

            // The single modelling plot type becomes the selection.
            PlotTypeModelling = _plotTypesModelling.ElementAt(0);

            // Design Types
            _plotTypesDesign = new ObservableCollection<string>();
            _plotTypesDesign.Add("System Open Loop");
            _plotTypesDesign.Add("System Close Loop");
            OnPropertyChanged("PlotTypesDesign");

			// Selecting the second design plot makes the closed-loop plot visible and hides the
			// open-loop one, through the setter.
			PlotTypeDesign = _plotTypesDesign.ElementAt(1); 
		}

		// Calculate the bandwidth high boundary from the hardware registers
		private void CalculateBandwithHighBoundary()
		{
            // Derives the bandwidth ceiling and the loop frequency from hardware registers. One
            // register is kept in reserve. The frequency object is read only when the number this
            // subindex requires fits within the remaining count; otherwise, or when the value is
            // unusable, the defaults of 1000 and 10000 Hz apply.
            ushort freeRegisters = 1; // Reserved for Security
            ushort availableRegisters;
            
            try
            {
                MCManager.Models.MCObject availableHardwareRegistersInDrive = _myMC.getObjectByIndex(REGISTER_HW_AVAILABLE_REGISTERS_INDEX, REGISTER_HW_AVAILABLE_REGISTERS_SUBINDEX_VALUE);
                // Any failure reading the drive's count, including a missing object, falls back to
                // the default constant, parsed the same way.
                availableRegisters = _dt.getNumericValueU16(availableHardwareRegistersInDrive.Value);
            }
            catch (Exception)
            {
                availableRegisters = _dt.getNumericValueU16(DEFAULT_HW_AVAILABLE_REGISTERS_VALUE);
            }

	        // The subtraction is on unsigned 16-bit values, so a count of 0 wraps to 65535.
	        availableRegisters = (ushort)(availableRegisters - freeRegisters);

	        // The subindex constant, read as a number, is taken as the count of registers the
	        // frequency setting requires.
	        ushort hwRegistersUsedForCurrentLoopFreq = _dt.getNumericValueU16(REGISTER_HW_CONFIGURATION_SUBINDEX_CURRENT_LOOP_FRECUENCY);

	        if (hwRegistersUsedForCurrentLoopFreq <= availableRegisters)
	        {
                try
                {
		            // Hardware Configuration -> Frequency Current Loop
                    MCManager.Models.MCObject currentLoopFrecuency = _myMC.getObjectByIndex(REGISTER_HW_CONFIGURATION_INDEX, REGISTER_HW_CONFIGURATION_SUBINDEX_CURRENT_LOOP_FRECUENCY);
		            hwRegistersUsedForCurrentLoopFreq = _dt.getNumericValueU16(currentLoopFrecuency.Value);

                    // 0 and 65535 are treated as unset.
                    if (hwRegistersUsedForCurrentLoopFreq == 0 || hwRegistersUsedForCurrentLoopFreq == 65535)
                    {
                        _bandwidthHighBoundary = DEFAULT_BANDWIDTH_HIGH_BOUNDARY;
                        _currentLoopFrecuency = DEFAULT_CURRENT_LOOP_FRECUENCY;  // Hardware value could be 65535 (FFFF)
                    }
                    else
                    {
                        // The ceiling is one fifth of the loop frequency, rounded. 10000 gives
                        // 2000, and 8333 gives 1666.6, which rounds to 1667.
                        _bandwidthHighBoundary = Math.Round((((double)hwRegistersUsedForCurrentLoopFreq) / 5), 0);
                        _currentLoopFrecuency = hwRegistersUsedForCurrentLoopFreq;      //Hardware value
                    }
                }
                catch
                {
                    _bandwidthHighBoundary = DEFAULT_BANDWIDTH_HIGH_BOUNDARY;
                    _currentLoopFrecuency = DEFAULT_CURRENT_LOOP_FRECUENCY;             //Default value
                }
            }
	        else
	        {
		        _bandwidthHighBoundary = DEFAULT_BANDWIDTH_HIGH_BOUNDARY;
                _currentLoopFrecuency = DEFAULT_CURRENT_LOOP_FRECUENCY;                 // Not enough available registers
	        }

            // The theoric design shares the same ceiling.
            _theoricBandwidthHighBoundary = (_bandwidthHighBoundary);
		}

        // Design Source
        private void CreateDesignSourceValues()
        {
            _designSourceValues = new ObservableCollection<string>();
            _designSourceValues.Add(sCDesignSourceByIdentificationPlant);
            _designSourceValues.Add(sCDesignSourceByMotorParameters);

            // The identified plant is the initial source, so the setter does not start the
            // theoric-model calculation.
            DesignSource = _designSourceValues.ElementAt(0);

            DesignSourceValues = _designSourceValues;
        }

        // Control Plots

        private void ClearLoopsChartChannels()
        {
            // Runs on the UI thread from OnCalcController, so the bound collections can be cleared
            // directly. Collections not yet created are skipped.
            if (_openLoopChannels1 != null)
            {
                _openLoopChannels1.Clear();
                OnPropertyChanged("OpenLoopChannels1");
            }

            if (_openLoopChannels2 != null)
            {
                _openLoopChannels2.Clear();
                OnPropertyChanged("OpenLoopChannels2");

            }

            if (_closeLoopChannels1 != null)
            {
                _closeLoopChannels1.Clear();
                OnPropertyChanged("CloseLoopChannels1");
            }

            if (_closeLoopChannels2 != null)
            {
                _closeLoopChannels2.Clear();
                OnPropertyChanged("CloseLoopChannels2");
            }
        }

        private ObservableCollection<ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            ObservableCollection<ValueInfo> values = new ObservableCollection<ValueInfo>();

            // Each row carries the old (synced) text, the new (edited) text, a placeholder unit
            // and whether the two match.
            values.Add(
                new ValueInfo(
                    sCProportionalGain,                                     // Name
                    _settingsSynch.ProportionalGain,                        // old Value
                    _settings.ProportionalGain,                             // New Value
                    "-",                                                    // Unit
                    ((_settingsSynch.ProportionalGain == _settings.ProportionalGain))     // Synchronized?
                )
            );

            values.Add(
                new ValueInfo(
                    sCIntegralGain,                                         // Name
                    _settingsSynch.IntegralGain,                            // old Value
                    _settings.IntegralGain,                                 // New Value
                    "-",                                                    // Unit
                    ((_settingsSynch.IntegralGain == _settings.IntegralGain))         // Synchronized?
                )
            );

            values.Add(
                new ValueInfo(
                    sCConstantScaling,                                      // Name
                    _settingsSynch.ConstantScaling,                         // old Value
                    _settings.ConstantScaling,                              // New Value
                    "-",                                                    // Unit
                    ((_settingsSynch.ConstantScaling == _settings.ConstantScaling))   // Synchronized?
                )
            );

            // With bOnlyChanged set, only mismatched rows remain. For example, if only the
            // integral gain was edited, a single row is returned.
            if (bOnlyChanged)
            {
                ObservableCollection<ValueInfo> tempValues = new ObservableCollection<ValueInfo>();

                foreach (ValueInfo v in values)
                {
                    if (!v.IsSync)
                    {
                        tempValues.Add(v);
                    }
                }
                values = tempValues;
            }

            return values;
        }

        // Upper Toolbar

        private void addToolbarIcons()
        {
            // Status updates are paused while the collections are rebuilt, and switched back on at
            // both exits.
            Toolbar.Instance.UpdateStatusEnabled = false;

            _upperToolbarItems = Toolbar.Instance.UpperItems;

            if (_upperToolbarItems == null)
            {
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            }
            // The backup is taken before any additions, so removeToolbarIcons can bring back the
            // list as it was.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);

            _lowerToolbarItems = Toolbar.Instance.LowerItems;

            if (_lowerToolbarItems == null)
            {
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();
            }

            if (_myMC != null)
            {
                // These four tool buttons are created with no command here.
                ToolbarButton motionButton = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null);
                _upperToolbarItems.Add(motionButton);

                ToolbarButton scopeButton = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null);
                _upperToolbarItems.Add(scopeButton);

                ToolbarButton composerButton = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null);
                _upperToolbarItems.Add(composerButton);

                ToolbarButton convertButton = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null);
                _upperToolbarItems.Add(convertButton);

                ToolbarSeparator toolsSeparator = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(toolsSeparator);

                COMMNETAPI.EStateMachineStatusManaged currentState = COMMNETAPI.EStateMachineStatusManaged.Unknown;

                try
                {
                    currentState = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    // If the drive state cannot be read, the method stops after the tool buttons:
                    // no enable, fault-reset or lower-toolbar buttons are added.
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                try
                {
                    ToolbarButton enableButton = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);
                    ToolbarButton faultResetButton = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png", "Execute Fault Reset", FaultResetCommand);

                    // In OperationEnabled the button is built with the disable text, which is what
                    // OnToolbarEnable tests. In Fault only fault reset is enabled; in any other
                    // state only enable is.
                    if (currentState == COMMNETAPI.EStateMachineStatusManaged.OperationEnabled)
                    {
                        enableButton = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                        enableButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }
                    else if (currentState == COMMNETAPI.EStateMachineStatusManaged.Fault)
                    {
                        enableButton.IsEnabled = false;
                        faultResetButton.IsEnabled = true;
                    }
                    else
                    {
                        enableButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }

                    _upperToolbarItems.Add(enableButton);
                    ToolbarSeparator enableSeparator = new ToolbarSeparator("EnableSeparator");
                    _upperToolbarItems.Add(enableSeparator);

                    _upperToolbarItems.Add(faultResetButton);
                    ToolbarSeparator faultSeparator = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(faultSeparator);
                }
                catch (Exception)
                {
                    
                }

                // Lower Toolbar

                ToolbarButton saveButton = new ToolbarButton("CurrentLoopSaveButton", "Download 'Current Loop' Settings to Drive", "../Resources/download.png", "Save values to Drive", ReviewValuesCommand);
                ToolbarButton loadButton = new ToolbarButton("CurrentLoopLoadButton", "Upload 'Current Loop' Settings from Drive", "../Resources/upload.png", "Load values from Drive", ReadValuesCommand);

                // Upload is added before download, and the lower toolbar is made visible.
                _lowerToolbarItems.Add(loadButton);
                _lowerToolbarItems.Add(saveButton);

                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        private void removeToolbarIcons()
        {
            // Clearing the live upper collection removes this view's buttons, because it is the
            // same collection addToolbarIcons appended to when the toolbar had one. The backup
            // copy then becomes the upper list, and the lower list is emptied and hidden.
            Toolbar.Instance.UpdateStatusEnabled = false;

            // Remove Upper Toolbar
            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;

            // Remove Lower Toolbar
            if (Toolbar.Instance.LowerItems != null) {
                Toolbar.Instance.LowerItems.Clear();
            }
            Toolbar.Instance.IsLowerVisible = false;

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        // Others

        public void ShowError(string sHeader, string sMessage)
        {
            // Nothing is shown once the connection is lost. Otherwise a modal error dialog is
            // shown, owned by the main window.
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow errorWindow = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                errorWindow.Owner = Application.Current.MainWindow;
                errorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                errorWindow.ShowDialog();
            }
        }
    }
}
