/*
 * Backs a WPF settings screen for a motion controller's velocity loop. It shows six loop gains and
 * a torque-demand low-pass filter, and marks each value as changed when the edited value differs
 * from the last value synchronised with the drive. Entering the view with an "ID" parameter
 * attaches to that drive, loads the values from its object table, restores saved tuning state and
 * adds toolbar buttons. Leaving the view offers a review of unsynchronised values, stores
 * everything back and restores the toolbar. Tuning runs native library calls on background
 * workers: model identification, then a theoretical Bode sweep, then a controller calculation
 * whose proposed gains flow into the same bound properties, plus open- and closed-loop sweeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.ServiceLocation;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.ChartView;
using COMMNETAPI;
using MCManager;
using MCManager.Models;
using MCManager.Views;
using MCManager.ViewModels;
using NavigationManager.Models;
using MCSettings.Models;
using MCSettings.Views;
using CONTLIB;
using MCLocalization.Resources;


namespace MCSettings.ViewModels
{
    /// <summary>
    /// Prism drives the lifetime: IsNavigationTarget, OnNavigatedTo and OnNavigatedFrom are called
    /// by the region, and KeepAlive returns false so the region removes the instance when it is
    /// deactivated. Any state that must outlive a visit is therefore pushed into the controller's
    /// ConfigHelper and ConfigSaver in SaveParameters and pulled back in GetParameters.
    /// </summary>
    public class LoopsVelocityViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        //Constants
        private const string sCAccelerationFFGain = "Acceleration FF Gain";
        /// <summary>
        /// These names label the rows built by CreateSavingValues. OnSaveValues finds rows by the
        /// same strings, so the two places must stay in step or a value is never written.
        /// </summary>
        private const string sCProportionalGain = "Proportional Gain";
        private const string sCDerivativeGain = "Derivative Gain";
        private const string sCIntegralGain = "Integral Gain";
        private const string sCIntegralAWGain = "Integral AW Gain";
        private const string sCIntegralLimit = "Integral Limit";
        private const string sCCutOffFrequency = "Cut Off Frequency";

        /// <summary>
        /// ResultMessageColor compares IdentifyModelResult against these two strings. The result
        /// text therefore doubles as the state that picks the green or red brush.
        /// </summary>
        private const string sCSuccessMessage = "SUCCESS";
        private const string sCFailedMessage = "FAILED";

        /// <summary>
        /// These must equal the Name of the panes inside LoopsPanes. setActivePane maps the first
        /// to tab index 0 and the second to tab index 1.
        /// </summary>
        private const string sCModellingPane = "VelocityLoopModellingPane";
        private const string sCDesignPane = "VelocityLoopDesignPane";

        //Keys for saving Configuration
        private const string sCSelectedPaneKey = "VelocityLoopSelectedPane";
        /// <summary>
        /// Keys into the drive's ConfigSaver. SaveParameters writes this set and GetParameters
        /// reads it back. The selected-pane key, the model key and the controller key each decide
        /// whether a whole group is restored.
        /// </summary>
        private const string sCCurrentLevelKey = "VelocityLoopCurrentLevel";
        private const string sCCurrentLevelMaxKey = "VelocityLoopCurrentLevelMax";
        private const string sCCurrentLevelMinKey = "VelocityLoopCurrentLevelMin";
        private const string sCModelKey = "VelocityLoopModel";
        private const string sCSystemResKey = "VelocityLoopSystemRes";
        private const string sCModelResultKey = "VelocityLoopModelResult";
        private const string sCTheoricalChannel1Key = "VelocityLoopTheoricalChannel1"; 
        private const string sCTheoricalChannel2Key = "VelocityLoopTheoricalChannel2";
        private const string sCDumpingRateKey = "VelocityLoopDumpingRate";
        private const string sCDumpingRateMaxKey = "VelocityLoopDumpingRateMax";
        private const string sCDumpingRateMinKey = "VelocityLoopDumpingRateMin";
        private const string sCBandwidthKey = "VelocityLoopBandwidth";
        private const string sCBandwidthMaxKey = "VelocityLoopBandwidthMax";
        private const string sCBandwidthMinKey = "VelocityLoopBandwidthMin";
        private const string sCControllerKey = "VelocityLoopController";
        private const string sCPlotTypeKey = "VelocityLoopPlotType";
        private const string sCOpenLoopChannel1Key = "VelocityLoopOpenLoopChannel1";
        private const string sCOpenLoopChannel2Key = "VelocityLoopOpenLoopChannel2";
        private const string sCCloseLoopChannel1Key = "VelocityLoopCloseLoopChannel1";
        private const string sCCloseLoopChannel2Key = "VelocityLoopCloseLoopChannel2";

        #region Fields

            //region Manager
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// _myMC stays null until OnNavigatedTo finds the drive by name. Nearly every handler,
        /// including ShowError and ShowWarning, reads it directly, so they expect navigation to
        /// have happened first.
        /// </summary>
        private MCManagerClass _mcManager;
        private MotionController _myMC;
        private DataTransformer _dt;

        //region VM
        //Settings
        private SettingsVelocityLoop _settings;
        /// <summary>
        /// _settings holds the edited values bound to the view, and _settingsSynch holds the values
        /// taken from each object's SyncValue. Every *Color property and AreNotSynchedValues
        /// compare the two field by field as strings, so "100" and "0100" count as different.
        /// </summary>
        private SettingsVelocityLoop _settingsSynch;

        //region Parameter Colors
        private SolidColorBrush _base;
        /// <summary>
        /// _base and _modified are the only two brushes the *Color properties return: _modified
        /// when the edited and synchronised strings differ, _base otherwise.
        /// </summary>
        private SolidColorBrush _modified;

        /// <summary>
        /// These set the line colours of every sweep. Brush1 draws the first channel, which holds
        /// magnitude in dB, and Brush2 draws the second, which holds phase.
        /// </summary>
        private Brush Brush1;
        private Brush Brush2;

        //Region Read values
        //Delegates
        private UpdateSettingDelegate _updateSettingDelegate;

        //region Configuration
        private LoadingWindow _loadingWindow;
        /// <summary>
        /// The plain loading window and its view model are shared by the three plot sweeps; each
        /// worker's completion handler closes whichever _loadingViewModel is current.
        /// </summary>
        private LoadingViewModel _loadingViewModel;
        private LoadingViewWithCancelWindow _loadingWindowWithCancel;

        //Region Identify Model
        private RadPaneGroup _loopsPanes;
        /// <summary>
        /// This is persisted under sCSelectedPaneKey and reapplied to the pane group through
        /// setActivePane when the view is revisited.
        /// </summary>
        private string sSelectedPane;
        /// <summary>
        /// GetParameters looks up both filter objects and stores them here. A null object means its
        /// read, write and save steps are skipped, and TorqueDemandLowPassFilterVisibility
        /// collapses the filter controls unless both were found.
        /// </summary>
        private MCObject _torqueDemandLowPassFilterEnabledObject;
        private MCObject _torqueDemandLowPassFilterCutoffFrecuencyObject;

        /// <summary>
        /// CurrentLevel is passed as a double to the model identification call. Min and Max only
        /// bound the input control, and all three are persisted.
        /// </summary>
        private int _i32CurrentLevel;
        private int _i32MaxCurrentLevel;
        private int _i32MinCurrentLevel;

        private SettingsUnits _units;
        private SolidColorBrush _successColor;
        private SolidColorBrush _failedColor;

        /// <summary>
        /// The library fills the plant model during identification, and it is passed by ref to the
        /// boundary check, the controller calculation and all three Bode sweeps. It is persisted
        /// with SysResolution, so a restored model lets the later steps run without identifying
        /// again.
        /// </summary>
        private _tModel MotorModel;
        private _tSystemRes SysResolution;

        //Modellize thread
        private BackgroundWorker _bWorkerModellize;
        //Calculate Theoric thread
        private BackgroundWorker _bWorkerCalcTheoric;

        //Plot Types and Sizes are managed with Object Collections
        private string _plotTypeModelling;
        /// <summary>
        /// The modelling plot list holds a single entry; its selected name is only used in the
        /// loading message of the theoretical sweep.
        /// </summary>
        private ObservableCollection<string> _plotTypesModelling;
 
        /// <summary>
        /// ModelizeDone and _calcControllerDone gate what SaveParameters persists: model data only
        /// when identification has succeeded or was restored, and controller data only when a
        /// controller was calculated as well.
        /// </summary>
        private bool _modelizeDone;

        //Region Characteristic Frecuency Response
        private ObservableCollection<LoopChannel> _theoricalChannels1;
        /// <summary>
        /// The chart bindings observe these collections. The workers clear them and add to them
        /// through the dispatcher because the collections belong to the UI thread.
        /// </summary>
        private ObservableCollection<LoopChannel> _theoricalChannels2;

        /// <summary>
        /// The constructor sets default ranges; a successful identification replaces them with the
        /// library's limits and clamps the chosen values into them.
        /// </summary>
        private string _identifyModelResult;
        private double _dumpingRate;
        private double _dumpingDownBoundary;
        private double _dumpingHighBoundary;
        private double _bandwidth;
        private double _bandwidthDownBoundary;
        private double _bandwidthHighBoundary;

        //Region Velocity Loop Design
        private _tController ControllerModel;
        /// <summary>
        /// This receives the phase result of the controller calculation by ref. ControllerModel,
        /// filled by the same call, is read by both the open-loop and closed-loop sweeps.
        /// </summary>
        private double _dPhaseAchieved;
        private double _dBandwidthAchieved;
        private double _dDampingRateAchieved;

        //Open loop Thread
        private BackgroundWorker _bWorkerOpenLoop;

        //Close loop Thread
        private BackgroundWorker _bWorkerCloseLoop;

        private string _plotTypeDesign;
        private ObservableCollection<string> _plotTypesDesign;

        private Visibility _openLoopVisibility;
        private Visibility _closeLoopVisibility;

        private bool _calcControllerDone;

        private ObservableCollection<LoopChannel> _openLoopChannels1;
        private ObservableCollection<LoopChannel> _openLoopChannels2;

        private ObservableCollection<LoopChannel> _closeLoopChannels1;
        private ObservableCollection<LoopChannel> _closeLoopChannels2;

        /// <summary>
        /// The confirmation dialog's Closed handler sets this flag, and OnModellize reads it once
        /// ShowDialog returns.
        /// </summary>
        private bool _bRunModellize;

        /// <summary>
        /// This holds the last return code of identification. It is written on the UI thread and
        /// read in WorkerModellizeCompleted to decide whether the theoretical sweep starts
        /// automatically.
        /// </summary>
        private int _i32ModelizeResult;

        /// <summary>
        /// _upperToolbarItemsBak is a copy taken before this view adds its buttons;
        /// removeToolbarIcons puts it back as the toolbar's upper items.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        #endregion

        #region Constructor

        /// <summary>
        /// createPlotTypes runs before the range defaults so that selecting "System Close Loop"
        /// already sets the open and closed plot visibilities. Each default sits inside its initial
        /// range: level 100 within 0..100, damping 1 within 0.7..2 and bandwidth 50 within 0..100.
        /// </summary>
        public LoopsVelocityViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();

            _settings = new SettingsVelocityLoop();
            _settingsSynch = new SettingsVelocityLoop();

            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);

            // The delegate is kept in a field so the same instance can be registered with the
            // drive in OnNavigatedTo; each call triggers a fresh network read.
            _updateSettingDelegate = new UpdateSettingDelegate(onUpdateSettingValues);

            //Identify Model Init
            createPlotTypes();
            SelectedPane = sCModellingPane;
            IdentifyModelResult = "";
            CurrentLevel = 100;
            MaxCurrentLevel = 100;
            MinCurrentLevel = 0;

            //Colors for Results
            _successColor = new SolidColorBrush(Colors.GreenYellow);
            _failedColor = new SolidColorBrush(Colors.Red);

            //Modellize Thread
            _bWorkerModellize = new BackgroundWorker();
            // Each worker is wired once here. Every launching method checks IsBusy first because a
            // BackgroundWorker throws if RunWorkerAsync is called while it is still running.
            _bWorkerModellize.DoWork += WorkerDoModellize;
            _bWorkerModellize.RunWorkerCompleted += WorkerModellizeCompleted;
            ModelizeDone = false;

            //Calc Theoric Thread
            _bWorkerCalcTheoric = new BackgroundWorker();
            _bWorkerCalcTheoric.DoWork += WorkerDoCalcTheoric;
            _bWorkerCalcTheoric.RunWorkerCompleted += WorkerCalcTheoricCompleted;
            Brush1 = new SolidColorBrush(Colors.OrangeRed);
            Brush2 = new SolidColorBrush(Colors.GreenYellow);

            //Characteristic Frecuency Response Init
            DumpingRate = 1;
            // These ranges only hold until identification runs. After that, WorkerDoModellize
            // overwrites both pairs with the limits returned by the library.
            DumpingDownBoundary = 0.7;
            DumpingHighBoundary = 2;
            Bandwidth = 50;
            BandwidthDownBoundary = 0;
            BandwidthHighBoundary = 100;

            //Velocity Loop Design Init

            //Open Loop Thread
            _bWorkerOpenLoop = new BackgroundWorker();
            _bWorkerOpenLoop.DoWork += WorkerDoOpenLoop;
            _bWorkerOpenLoop.RunWorkerCompleted += WorkerOpenLoopCompleted;
            _bWorkerCloseLoop = new BackgroundWorker();
            _bWorkerCloseLoop.DoWork += WorkerDoCloseLoop;
            _bWorkerCloseLoop.RunWorkerCompleted += WorkerCloseLoopCompleted;

            CalcControllerDone = false;
            _dBandwidthAchieved = 0;
            _dDampingRateAchieved = 0;

            //Toolbar Commands

            ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);

            //Commissioning Commands
            SaveValuesCommand = new DelegateCommand<object>(OnSaveValues);
            ReviewValuesCommand = new DelegateCommand<object>(OnReviewValues);
            ReadValuesCommand = new DelegateCommand<object>(OnReadValues);

            //Integrator Commands
            ModelizeCommand = new DelegateCommand<object>(OnModellize);
            CancelModelizeCommand = new DelegateCommand<object>(OnCancelModellize);

            //Controlador Commands
            CalcTheoricCommand = new DelegateCommand<object>(OnCalcTheoric);
            CalcControllerCommand = new DelegateCommand<object>(OnCalcController);
            ShowDiagramCommand = new DelegateCommand<object>(OnShowDiagram);

            OpenLoopCommand = new DelegateCommand<object>(OnOpenLoop);
            CloseLoopCommand = new DelegateCommand<object>(OnCloseLoop);

            ExperimentalCommand = new DelegateCommand<object>(OnExperimentalCommand);
        }

        #endregion
        #region Identify Model

        public string HeaderImage
        {
            get
            {
                // The file name is resolved through ResourceNames.ImageConverter, with the other
                // converter arguments passed as null.
                return (string)ResourceNames.ImageConverter.Convert(null, null, "loop_48.png", null);
            }
        }

        public string InfoImage
        {
            get
            {
                return "../Resources/info_small.png";
            }
        }

        public RadPaneGroup LoopsPanes
        {
            get { return _loopsPanes; }
            set
            {
                _loopsPanes = value;
                OnPropertyChanged("LoopsPanes");
            }
        }

        public string SelectedPane
        {
            get { return sSelectedPane; }
            set
            {
                sSelectedPane = value;
                OnPropertyChanged("SelectedPane");
            }
        }

        /// <summary>
        /// Each gain property stores the text straight into _settings and raises both the value and
        /// its Color property, so the changed marker follows every edit. For example, entering
        /// "120" while the drive reports "100" turns the field to the modified brush.
        /// </summary>
        public string ProportionalGain
        {
            get { return _settings.ProportionalGain; }
            set
            {
                _settings.ProportionalGain = value;
                OnPropertyChanged("ProportionalGain");
                OnPropertyChanged("ProportionalGainColor");
            }
        }

        /// <summary>
        /// Comparison is by string against _settingsSynch. When the two match again, for example
        /// after a read or a confirmed write, the base brush returns.
        /// </summary>
        public Brush ProportionalGainColor
        {
            get
            {
                if (_settings.ProportionalGain != _settingsSynch.ProportionalGain)
                    return _modified;
                else
                    return _base;
            }
        }

        public string IntegralGain
        {
            get { return _settings.IntegralGain; }
            set
            {
                _settings.IntegralGain = value;
                OnPropertyChanged("IntegralGain");
                OnPropertyChanged("IntegralGainColor");
            }
        }

        public Brush IntegralGainColor
        {
            get
            {
                if (_settings.IntegralGain != _settingsSynch.IntegralGain)
                    return _modified;
                else
                    return _base;
            }
        }

        public string DerivativeGain
        {
            get { return _settings.DerivativeGain; }
            set
            {
                _settings.DerivativeGain = value;
                OnPropertyChanged("DerivativeGain");
                OnPropertyChanged("DerivativeGainColor");
            }
        }

        public Brush DerivativeGainColor
        {
            get
            {
                if (_settings.DerivativeGain != _settingsSynch.DerivativeGain)
                    return _modified;
                else
                    return _base;
            }
        }

        public string IntegralAWGain
        {
            get { return _settings.IntegralAWGain; }
            set
            {
                _settings.IntegralAWGain = value;
                OnPropertyChanged("IntegralAWGain");
                OnPropertyChanged("IntegralAWGainColor");
            }
        }

        public Brush IntegralAWGainColor
        {
            get
            {
                if (_settings.IntegralAWGain != _settingsSynch.IntegralAWGain)
                    return _modified;
                else
                    return _base;
            }
        }

        public string AccelerationFFGain
        {
            get { return _settings.AccelerationFFGain; }
            set
            {
                _settings.AccelerationFFGain = value;
                OnPropertyChanged("AccelerationFFGain");
                OnPropertyChanged("AccelerationFFGainColor");
            }
        }

        public Brush AccelerationFFGainColor
        {
            get
            {
                if (_settings.AccelerationFFGain != _settingsSynch.AccelerationFFGain)
                    return _modified;
                else
                    return _base;
            }
        }

        /// <summary>
        /// The setter clamps the integral limit to 0..1000. Entering "1500" shows the error and
        /// stores "1000"; entering "-5" shows it and stores "0"; "300" is stored as typed. The
        /// clamp also applies when ReadNetworkValues, GetParameters or setValue assign through this
        /// property.
        /// </summary>
        public string IntegralLimit
        {
            get { return _settings.IntegralLimit; }
            set
            {
                try
                {
                    // The parse is 64-bit, so even large inputs reach the range checks rather than
                    // overflowing first.
                    long value32 = _dt.getNumericValue64(value);
                    if (value32 > 1000)
                    {
                        ShowError("Error", "Integral limit must be a number between 0-1000.");
                        _settings.IntegralLimit = "1000";
                    }
                    else if (value32 < 0)
                    {
                        ShowError("Error", "Integral limit must be a number between 0-1000.");
                        _settings.IntegralLimit = "0";
                    }
                    else
                    {
                        _settings.IntegralLimit = value;
                    }

                    OnPropertyChanged("IntegralLimit");
                    OnPropertyChanged("IntegralLimitColor");
                }
                catch
                {
                    // If parsing throws, only the message appears: the stored value and its change
                    // notifications are left as they were, so the field keeps showing the previous
                    // limit.
                    ShowError("Error", "Integral limit must be a number between 0-1000.");
                }

            }
        }

        public Brush IntegralLimitColor
        {
            get
            {
                if (_settings.IntegralLimit != _settingsSynch.IntegralLimit)
                    return _modified;
                else
                    return _base;
            }
        }
 
        /// <summary>
        /// Every set through this property shows the warning before storing the value. Loading code
        /// writes _settings.IsFilterEnabled directly and raises the notification itself, so reading
        /// from the drive never triggers the warning.
        /// </summary>
        public bool IsFilterEnabled
        {
            get { return _settings.IsFilterEnabled; }
            set
            {
                ShowWarning("Warning", "Changing filter may affect to Position Loop.");
                _settings.IsFilterEnabled = value;
                OnPropertyChanged("IsFilterEnabled");
            }
        }

        public string CutOffFrequency
        {
            get { return _settings.CutOffFrequency; }
            set
            {
                _settings.CutOffFrequency = value;
                OnPropertyChanged("CutOffFrequency");
                OnPropertyChanged("CutOffFrequencyColor");
            }
        }

        public Brush CutOffFrequencyColor
        {
            get
            {
                if (_settings.CutOffFrequency != _settingsSynch.CutOffFrequency)
                    return _modified;
                else
                    return _base;
            }
        }

        /// <summary>
        /// ResultMessageColor is derived from this text, so it is raised alongside any change to
        /// the result.
        /// </summary>
        public string IdentifyModelResult
        {
            get { return _identifyModelResult; }
            set
            {
                _identifyModelResult = value;
                OnPropertyChanged("IdentifyModelResult");
                OnPropertyChanged("ResultMessageColor");
            }
        }

        public int CurrentLevel
        {
            get { return _i32CurrentLevel; }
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

        /// <summary>
        /// Any other text, including the empty string set in the constructor, returns null and
        /// leaves the colour to the view.
        /// </summary>
        public Brush ResultMessageColor
        {
            get
            {
                if (IdentifyModelResult == sCSuccessMessage)
                    return _successColor;
                if (IdentifyModelResult == sCFailedMessage)
                    return _failedColor;
                return null;
            }
        }

        /// <summary>
        /// This returns empty until GetParameters copies the units settings from the drive
        /// configuration.
        /// </summary>
        public string VelocityUnits
        {
            get
            {
                if (_units != null)
                    return _units.VelocityUnit;
                return "";
            }
        }

        public string PlotTypeModelling
        {
            get { return _plotTypeModelling; }
            set
            {
                _plotTypeModelling = value;
                OnPropertyChanged("PlotTypeModelling");
            }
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
            get { return _modelizeDone; }
            set
            {
                _modelizeDone = value;
                OnPropertyChanged("ModelizeDone");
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

        public double DumpingRate
        {
            get { return _dumpingRate; }
            set
            {
                _dumpingRate = value;
                OnPropertyChanged("DumpingRate");
            }
        }

        public double DumpingDownBoundary
        {
            get { return _dumpingDownBoundary; }
            set
            {
                _dumpingDownBoundary = value;
                OnPropertyChanged("DumpingDownBoundary");
            }
        }

        public double DumpingHighBoundary
        {
            get { return _dumpingHighBoundary; }
            set
            {
                _dumpingHighBoundary = value;
                OnPropertyChanged("DumpingHighBoundary");
            }
        }

        public double Bandwidth
        {
            get { return _bandwidth; }
            set
            {
                _bandwidth = value;
                OnPropertyChanged("Bandwidth");
            }
        }

        public double BandwidthDownBoundary
        {
            get { return _bandwidthDownBoundary; }
            set
            {
                _bandwidthDownBoundary = value;
                OnPropertyChanged("BandwidthDownBoundary");
                // Both bound setters raise BandwidthBarEnabled because its value depends on the
                // pair.
                OnPropertyChanged("BandwidthBarEnabled");
            }
        }

        public double BandwidthHighBoundary
        {
            get { return _bandwidthHighBoundary; }
            set
            {
                _bandwidthHighBoundary = value;
                OnPropertyChanged("BandwidthHighBoundary");
                OnPropertyChanged("BandwidthBarEnabled");
            }
        }
        #endregion

        #region Velocity Loop Design

        public double BandwidthAchieved
        {
            get { return _dBandwidthAchieved; }
            set
            {
                _dBandwidthAchieved = value;
                OnPropertyChanged("BandwidthAchieved");
            }
        }

        /// <summary>
        /// The bar is disabled when the two bounds coincide. For example, bounds of 0 and 0 disable
        /// it, while 0 and 100 enable it.
        /// </summary>
        public bool BandwidthBarEnabled
        {
            get { return BandwidthHighBoundary != BandwidthDownBoundary; }
        }

        public double DampingRateAchieved
        {
            get { return _dDampingRateAchieved; }
            set
            {
                _dDampingRateAchieved = value;
                OnPropertyChanged("DampingRateAchieved");
            }
        }

        public string PlotTypeDesign
        {
            get { return _plotTypeDesign; }
            set
            {
                _plotTypeDesign = value;
                OnPropertyChanged("PlotTypeDesign");

                // Only the two known names change visibility. Any other value leaves both chart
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

        public bool CalcControllerDone
        {
            get { return _calcControllerDone; }
            set
            {
                _calcControllerDone = value;
                OnPropertyChanged("CalcControllerDone");
            }
        }

        public Visibility TorqueDemandLowPassFilterVisibility
        {
            get
            {
                // Both filter objects must exist for the filter controls to show; GetParameters
                // raises this after looking them up.
                if ((_torqueDemandLowPassFilterEnabledObject == null) || (_torqueDemandLowPassFilterCutoffFrecuencyObject == null))
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        #endregion
        #region IRegionLifetime Impl

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always accepting lets Prism reuse an existing instance for any navigation request to
            // this view.
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing happens: no drive is attached, and _myMC stays as
            // it was.
            if (navigationContext.Parameters["ID"] != null)
            {
                string id = navigationContext.Parameters["ID"];
                // The drive must be looked up first because the delegate registration, the toolbar
                // state query and GetParameters all use _myMC.
                _myMC = _mcManager.getOnlineMCByName(id);
                _mcManager.CurrentDriveInfo.Name = id;

                MCMenu.Instance.addGetParametersDelegate(new GetParametersDelegate(GetParameters));
                MCMenu.Instance.addSaveParametersDelegate(new SaveParametersDelegate(SaveParameters));

                _myMC.addUpdateSettingDelegate(_updateSettingDelegate);

                addToolbarIcons();

                GetParameters();
            }
        }

        /// <summary>
        /// Runs on leaving the view. With the connection up, it offers a review of unsynchronised
        /// values and then stores the edited values and tuning state; in every case it restores the
        /// toolbar and detaches the menu delegates.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                if (!_myMC.ConnectionLost)
                {
                    if (AreNotSynchedValues())
                    {
                        // The review holds only changed rows (CreateSavingValues(true)) and
                        // carries SaveValuesCommand, so the user can write them to the drive
                        // before leaving. It reaches the dialog through the MainRegion context.
                        SaveValuesReview review = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);
                        _regionManager.Regions["MainRegion"].Context = review;

                        LeaveSettingWindow leaveWindow = new LeaveSettingWindow();
                        leaveWindow.Header = "Values Review";
                        leaveWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        leaveWindow.Owner = Application.Current.MainWindow;
                        leaveWindow.ResizeMode = ResizeMode.NoResize;
                        leaveWindow.ShowDialog();
                    }

                    // SaveParameters runs whether or not the user saved in the review, so edited
                    // values are kept in the drive's object table and configuration either way.
                    SaveParameters();
                }

            }
            catch (System.Exception e)
            {
                ShowError("Error found", e.Message);
            }
            finally
            {
                // The finally block restores the toolbar and clears the menu delegates by passing
                // null to the same add methods, even if saving threw.
                removeToolbarIcons();

                MCMenu.Instance.addGetParametersDelegate(null);
                MCMenu.Instance.addSaveParametersDelegate(null);
            }
        }

        public bool KeepAlive
        {
            get { return false; }
        }
        #endregion

        #region update value

        /// <summary>
        /// The drive invokes this through the delegate registered in OnNavigatedTo; each call
        /// re-reads the values over the network and refreshes both settings sets.
        /// </summary>
        private void onUpdateSettingValues()
        {
            //Update read/write buttons with connection/disconnect
            ReadNetworkValues();

        }
        #endregion

        #region Command Actions

        #region Toolbar actions

        public ICommand ToolbarEnableCommand { get; private set; }

        /// <summary>
        /// The button's current text acts as the motor state. If it reads Enable, the drive is
        /// moved to OperationEnabled and the button flips to Disable; if it reads Disable, the
        /// drive goes to SwitchOn and the button flips back. A missing button or a null drive does
        /// nothing.
        /// </summary>
        public void OnToolbarEnable(object arg)
        {
            ToolbarButton enableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if (enableButton != null)
            {
                try
                {
                    if (enableButton.Text == ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);

                            enableButton.setText(ResourceTexts.DisableMotorText);
                            enableButton.setImage("../Resources/toolbar_disable.png");
                            enableButton.setToolTip(ResourceTexts.DisableMotorDescriptionText);

                        }
                    }
                    else if (enableButton.Text == ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOn);

                            enableButton.setText(ResourceTexts.EnableMotorText);
                            enableButton.setImage("../Resources/toolbar_enable.png");
                            enableButton.setToolTip(ResourceTexts.EnableMotorDescriptionText);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }
            }
        }

        public ICommand FaultResetCommand { get; private set; }

        /// <summary>
        /// Requests SwitchOnDisabled, then disables the button found under "FaultResetButton" and
        /// enables the motor button. Both buttons must exist in the toolbar, which addToolbarIcons
        /// only guarantees when the state query succeeded.
        /// </summary>
        public void OnFaultReset(object arg)
        {
            ToolbarButton enableButton = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton enableMotorButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if ((enableButton != null) && (enableMotorButton != null))
            {
                if (_myMC != null)
                {
                    try
                    {
                        _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);

                        enableButton.IsEnabled = false;
                        enableMotorButton.IsEnabled = true;
                    }
                    catch
                    {
                        ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                    }
                }

            }
        }
        #endregion
        #region Commissioning Actions

        public ICommand ReadValuesCommand { get; private set; }

        /// <summary>
        /// Uploading overwrites the edited values, so a Yes/No prompt appears only when some value
        /// differs from its synchronised copy. Otherwise the read starts straight away.
        /// </summary>
        public void OnReadValues(object arg)
        {
            if (AreNotSynchedValues())
            {

                string header = "Upload from drive";
                string message = "Actual modified values will be lost." + "\n" + "Continue anyway?";

                UserInteractionWindow messageWindow =
                    new UserInteractionWindow(UserWindowType.YesNo, header, message);

                messageWindow.Owner = Application.Current.MainWindow;
                messageWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                messageWindow.Closed += OnClosedRead;
                messageWindow.ShowDialog();
            }
            else
            {
                OnClosedRead(null, null);
            }
        }

        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // A null argument marks the direct call from OnReadValues; otherwise the read only
            // runs on an explicit Yes.
            if ((e == null) || (e.DialogResult == true))
            {
                ReadNetworkValues();
            }
        }

        /// <summary>
        /// Reads the drive objects one after another with confirmed network reads. Each Value goes
        /// through the bound property, so notifications and the integral limit clamp apply, while
        /// each SyncValue goes straight into _settingsSynch. Every IO result is collected, and
        /// after the try block they are reported and pushed back to the controller, even if a read
        /// threw partway.
        /// </summary>
        private void ReadNetworkValues()
        {
            ObservableCollection<MCObjectIOResult> listResultsIO = new ObservableCollection<MCObjectIOResult>();

            try
            {
                //Read Prop Gain
                MCObject propGainObject = _myMC.getObjectByIndex("0x2501", "0x01");

                if (propGainObject != null)
                {
                    // The read result carries both values. Value becomes the edited setting and
                    // SyncValue the comparison base, and the Color property is raised because
                    // _settingsSynch changed behind the property.
                    MCObjectIOResult propGainIOresult = _myMC.readMCObjectFromNetworkConfirmed(propGainObject);
                    uint val32 = _dt.getNumericValueU32(propGainIOresult.Object.Value);
                    ProportionalGain = convertPropGainFromNative2User(val32.ToString());
                    uint valsync32 = _dt.getNumericValueU32(propGainIOresult.Object.SyncValue);
                    _settingsSynch.ProportionalGain = convertPropGainFromNative2User(valsync32.ToString());
                    OnPropertyChanged("ProportionalGainColor");
                    listResultsIO.Add(propGainIOresult);
                }

                //Read Int Gain
                MCObject intGainObject = _myMC.getObjectByIndex("0x2501", "0x02");

                if (intGainObject != null)
                {
                    MCObjectIOResult intGainIOresult = _myMC.readMCObjectFromNetworkConfirmed(intGainObject);
                    uint val32 = _dt.getNumericValueU32(intGainIOresult.Object.Value);
                    IntegralGain = convertIntGainFromNative2User(val32.ToString());
                    uint valsync32 = _dt.getNumericValueU32(intGainIOresult.Object.SyncValue);
                    _settingsSynch.IntegralGain = convertIntGainFromNative2User(valsync32.ToString());
                    OnPropertyChanged("IntegralGainColor");
                    listResultsIO.Add(intGainIOresult);
                }

                //Read Der Gain
                MCObject derGainObject = _myMC.getObjectByIndex("0x2501", "0x03");

                if (derGainObject != null)
                {
                    MCObjectIOResult derGainIOresult = _myMC.readMCObjectFromNetworkConfirmed(derGainObject);
                    uint val32 = _dt.getNumericValueU32(derGainIOresult.Object.Value);
                    DerivativeGain = convertDerGainFromNative2User(val32.ToString());
                    uint valsync32 = _dt.getNumericValueU32(derGainIOresult.Object.SyncValue);
                    _settingsSynch.DerivativeGain = convertDerGainFromNative2User(valsync32.ToString());
                    OnPropertyChanged("DerivativeGainColor");
                    listResultsIO.Add(derGainIOresult);
                }

                //Read Int AW Gain
                MCObject intAWGainObject = _myMC.getObjectByIndex("0x2501", "0x04");

                if (intAWGainObject != null)
                {
                    MCObjectIOResult intAWGainIOresult = _myMC.readMCObjectFromNetworkConfirmed(intAWGainObject);
                    uint val32 = _dt.getNumericValueU32(intAWGainIOresult.Object.Value);
                    IntegralAWGain = convertIntAwFromNative2User(val32.ToString());
                    uint valsync32 = _dt.getNumericValueU32(intAWGainIOresult.Object.SyncValue);
                    _settingsSynch.IntegralAWGain = convertIntAwFromNative2User(valsync32.ToString());
                    OnPropertyChanged("IntegralAWGainColor");
                    listResultsIO.Add(intAWGainIOresult);
                }

                //Read Acc Gain
                MCObject accGainObject = _myMC.getObjectByIndex("0x2501", "0x05");

                if (accGainObject != null)
                {
                    MCObjectIOResult accGainIOresult = _myMC.readMCObjectFromNetworkConfirmed(accGainObject);
                    uint val32 = _dt.getNumericValueU32(accGainIOresult.Object.Value);
                    AccelerationFFGain = convertAccFromNative2User(val32.ToString());
                    uint valsync32 = _dt.getNumericValueU32(accGainIOresult.Object.SyncValue);
                    _settingsSynch.AccelerationFFGain = convertAccFromNative2User(valsync32.ToString());
                    OnPropertyChanged("AccelerationFFGainColor");
                    listResultsIO.Add(accGainIOresult);
                }

                //Read Integrator Limit
                MCObject intLimitObject = _myMC.getObjectByIndex("0x2501", "0x06");

                if (intLimitObject != null)
                {
                    MCObjectIOResult intLimitIOresult = _myMC.readMCObjectFromNetworkConfirmed(intLimitObject);
                    uint val32 = _dt.getNumericValueU32(intLimitIOresult.Object.Value);
                    // Here the clamp can leave the two sides apart: a drive value of 1500 becomes
                    // an edited "1000" against a synchronised "1500", so the field shows as
                    // modified.
                    IntegralLimit = val32.ToString();
                    uint valsync32 = _dt.getNumericValueU32(intLimitIOresult.Object.SyncValue);
                    _settingsSynch.IntegralLimit = valsync32.ToString();
                    OnPropertyChanged("IntegralLimitColor");
                    listResultsIO.Add(intLimitIOresult);
                }

                if (_torqueDemandLowPassFilterEnabledObject != null)
                {
                    //Read LPFilter Enabled
                    MCObjectIOResult lpfEnabledIOresult = _myMC.readMCObjectFromNetworkConfirmed(_torqueDemandLowPassFilterEnabledObject);
                    // Any nonzero byte counts as enabled; only 0 means disabled.
                    byte val8 = _dt.getNumericValueU8(lpfEnabledIOresult.Object.Value);
                    
                    if (val8 == 0)
                    {
                        _settings.IsFilterEnabled = false;
                    }
                    else
                    {
                        _settings.IsFilterEnabled = true;
                    }

                    byte valsync8 = _dt.getNumericValueU8(lpfEnabledIOresult.Object.SyncValue);
                    
                    if (valsync8 == 0)
                    {
                        _settingsSynch.IsFilterEnabled = false;
                    }
                    else
                    {
                        _settingsSynch.IsFilterEnabled = true;
                    }
                    OnPropertyChanged("IsFilterEnabled");

                    listResultsIO.Add(lpfEnabledIOresult);
                }

                if (_torqueDemandLowPassFilterCutoffFrecuencyObject != null)
                {
                    //Read LP Filter Cut Off Frequency
                    MCObjectIOResult lpfCutOffFrequencyIOresult = _myMC.readMCObjectFromNetworkConfirmed(_torqueDemandLowPassFilterCutoffFrecuencyObject);
                    ushort val16 = _dt.getNumericValueU16(lpfCutOffFrequencyIOresult.Object.Value);
                    CutOffFrequency = val16.ToString();
                    
                    ushort valsync16 = _dt.getNumericValueU16(lpfCutOffFrequencyIOresult.Object.SyncValue);
                    _settingsSynch.CutOffFrequency = valsync16.ToString();
                    OnPropertyChanged("CutOffFrequencyColor");
                    listResultsIO.Add(lpfCutOffFrequencyIOresult);
                }

            }
            catch (Exception ex)
            {
                // An exception stops the remaining reads, but the results collected so far still
                // reach the error report and setControllerNetworkValues below.
                ShowError("Error found", ex.Message);
            }

            // Successful values are pushed to the controller's network-value state and read errors
            // are printed; an empty list simply yields empty collections.
            ObservableCollection<MCObject> retValues = _myMC.getObjectsfromIOResult(listResultsIO);
            ObservableCollection<MCObjectErrorInfo> retErrors = _myMC.getErrorsfromIOResult(listResultsIO);

            if (retErrors.Count > 0)
            {
                _myMC.printReadErrors(retErrors);
            }

            _myMC.setControllerNetworkValues(retValues);

        }

        /// <summary>
        /// Returns true as soon as any of the eight edited fields differs from its synchronised
        /// copy. OnReadValues, OnNavigatedFrom and the review flow use this result.
        /// </summary>
        private bool AreNotSynchedValues()
        {
            if ((_settingsSynch.AccelerationFFGain != _settings.AccelerationFFGain)
                || (_settingsSynch.ProportionalGain != _settings.ProportionalGain)
                || (_settingsSynch.DerivativeGain != _settings.DerivativeGain)
                || (_settingsSynch.IntegralGain != _settings.IntegralGain)
                || (_settingsSynch.IntegralAWGain != _settings.IntegralAWGain)
                || (_settingsSynch.IntegralLimit != _settings.IntegralLimit)
                || (_settingsSynch.CutOffFrequency != _settings.CutOffFrequency)
                || (_settingsSynch.IsFilterEnabled != _settings.IsFilterEnabled))
            {
                return true;
            }

            if (IsFilterEnabled) 
            {
                if (_settingsSynch.CutOffFrequency != _settings.CutOffFrequency)
                {
                    return true;
                }
            }

            return false;

        }


        public ICommand ReviewValuesCommand { get; private set; }

        public void OnReviewValues(object arg)
        {
            // The manual review lists all seven rows (false), so synchronised values appear too;
            // the dialog's save action runs SaveValuesCommand with the user's choices.
            SaveValuesReview review = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);
            _regionManager.Regions["MainRegion"].Context = review;

            Save2DriveReviewWindow saveWindow = new Save2DriveReviewWindow();
            saveWindow.Header = "Values Review";
            saveWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            saveWindow.Owner = Application.Current.MainWindow;
            saveWindow.ResizeMode = ResizeMode.NoResize;
            saveWindow.ShowDialog();
        }


        public ICommand SaveValuesCommand { get; private set; }

        /// <summary>
        /// The argument must be a List&lt;object&gt; holding, at index 0, something
        /// Convert.ToBoolean accepts (commit after writing) and, at index 1, the ValueInfo rows. A
        /// null argument does nothing.
        /// </summary>
        public void OnSaveValues(object arg)
        {
            if (arg==null)
                return;

            List<object> objectContext = (List<object>)arg;
            bool bSaveToDriveAfterWrite = Convert.ToBoolean(objectContext.ElementAt(0));
            ObservableCollection<ValueInfo> saveValues = (ObservableCollection<ValueInfo>)objectContext.ElementAt(1);


            ObservableCollection<MCObjectIOResult> retValuesIO = new ObservableCollection<MCObjectIOResult>();

            try
            {
                //Write Prop Gain
                ValueInfo dataValueProp = saveValues.FirstOrDefault(value => (value.Name == sCProportionalGain));
                // A value is written only if its row exists and is active. Rows are found by the
                // name constants, so a missing row skips that value silently.
                if ((dataValueProp != null) && dataValueProp.IsActive)
                {
                    MCObject PropGainObject = _myMC.getObjectByIndex("0x2501", "0x01");

                    if (PropGainObject != null)
                    {
                        string newVal = convertPropGainFromUser2Native(ProportionalGain);
                        PropGainObject.Value = newVal;
                        // The confirmed write returns the drive's SyncValue, which becomes the new
                        // synchronised copy, so the Color property reflects what the drive
                        // actually accepted.
                        MCObjectIOResult PropGainIOresult = _myMC.writeMCObjectToNetworkConfirmed(PropGainObject);
                        uint valsync32 = _dt.getNumericValueU32(PropGainIOresult.Object.SyncValue);
                        _settingsSynch.ProportionalGain = convertPropGainFromNative2User(valsync32.ToString());
                        OnPropertyChanged("ProportionalGainColor");
                        retValuesIO.Add(PropGainIOresult);
                    }
                }

                //Write Int Gain
                ValueInfo dataValueInt = saveValues.FirstOrDefault(value => (value.Name == sCIntegralGain));
                if ((dataValueInt != null) && dataValueInt.IsActive)
                {
                    MCObject IntGainObject = _myMC.getObjectByIndex("0x2501", "0x02");

                    if (IntGainObject != null)
                    {
                        string newVal = convertIntGainFromUser2Native(IntegralGain);
                        IntGainObject.Value = newVal;
                        MCObjectIOResult IntGainIOresult = _myMC.writeMCObjectToNetworkConfirmed(IntGainObject);
                        uint valsync32 = _dt.getNumericValueU32(IntGainIOresult.Object.SyncValue);
                        _settingsSynch.IntegralGain = convertIntGainFromNative2User(valsync32.ToString());
                        OnPropertyChanged("IntegralGainColor");
                        retValuesIO.Add(IntGainIOresult);
                    }
                }

                //Write Der Gain
                ValueInfo dataValueDer = saveValues.FirstOrDefault(value => (value.Name == sCDerivativeGain));
                if ((dataValueDer != null) && dataValueDer.IsActive)
                {
                    MCObject DerGainObject = _myMC.getObjectByIndex("0x2501", "0x03");

                    if (DerGainObject != null)
                    {
                        string newVal = convertDerGainFromUser2Native(DerivativeGain);
                        DerGainObject.Value = newVal;
                        MCObjectIOResult DerGainIOresult = _myMC.writeMCObjectToNetworkConfirmed(DerGainObject);
                        uint valsync32 = _dt.getNumericValueU32(DerGainIOresult.Object.SyncValue);
                        _settingsSynch.DerivativeGain = convertDerGainFromNative2User(valsync32.ToString());
                        OnPropertyChanged("DerivativeGainColor");
                        retValuesIO.Add(DerGainIOresult);
                    }
                }

                //Write Int AW Gain
                ValueInfo dataValueIntAw = saveValues.FirstOrDefault(value => (value.Name == sCIntegralAWGain));
                if ((dataValueIntAw != null) && dataValueIntAw.IsActive)
                {
                    MCObject IntAWGainObject = _myMC.getObjectByIndex("0x2501", "0x04");

                    if (IntAWGainObject != null)
                    {
                        string newVal = convertIntAwFromUser2Native(IntegralAWGain);
                        IntAWGainObject.Value = newVal;
                        MCObjectIOResult IntAWGainIOresult = _myMC.writeMCObjectToNetworkConfirmed(IntAWGainObject);
                        uint valsync32 = _dt.getNumericValueU32(IntAWGainIOresult.Object.SyncValue);
                        _settingsSynch.IntegralAWGain = convertIntAwFromNative2User(valsync32.ToString());
                        OnPropertyChanged("IntegralAWGainColor");
                        retValuesIO.Add(IntAWGainIOresult);
                    }
                }

                //Write Acc Gain
                ValueInfo dataValueAcc = saveValues.FirstOrDefault(value => (value.Name == sCAccelerationFFGain));
                if ((dataValueAcc != null) && dataValueAcc.IsActive)
                {
                    MCObject AccGainObject = _myMC.getObjectByIndex("0x2501", "0x05");

                    if (AccGainObject != null)
                    {
                        string newVal = convertAccFromUser2Native(AccelerationFFGain);
                        AccGainObject.Value = newVal;
                        MCObjectIOResult AccGainIOresult = _myMC.writeMCObjectToNetworkConfirmed(AccGainObject);
                        uint valsync32 = _dt.getNumericValueU32(AccGainIOresult.Object.SyncValue);
                        _settingsSynch.AccelerationFFGain = convertAccFromNative2User(valsync32.ToString());
                        OnPropertyChanged("AccelerationFFGainColor");
                        retValuesIO.Add(AccGainIOresult);
                    }
                }

                //Write Integrator Limit
                ValueInfo dataValueIntLimit = saveValues.FirstOrDefault(value => (value.Name == sCIntegralLimit));
                if ((dataValueIntLimit != null) && dataValueIntLimit.IsActive)
                {
                    MCObject intLimitObject = _myMC.getObjectByIndex("0x2501", "0x06");

                    if (intLimitObject != null)
                    {
                        intLimitObject.Value = IntegralLimit;
                        MCObjectIOResult intLimitIOresult = _myMC.writeMCObjectToNetworkConfirmed(intLimitObject);
                        uint valsync32 = _dt.getNumericValueU32(intLimitIOresult.Object.SyncValue);
                        _settingsSynch.IntegralLimit = valsync32.ToString();
                        OnPropertyChanged("IntegralLimitColor");
                        retValuesIO.Add(intLimitIOresult);
                    }
                }

                // The filter enable flag has no review row, so it is written whenever its object
                // exists, regardless of the user's selection, as "0x1" or "0x0".
                if (_torqueDemandLowPassFilterEnabledObject != null)
                {
                    //Write LPFilter Enabled
                    if (IsFilterEnabled)
                    {
                        _torqueDemandLowPassFilterEnabledObject.Value = "0x1";
                    }
                    else
                    {
                        _torqueDemandLowPassFilterEnabledObject.Value = "0x0";
                    }
                    MCObjectIOResult lpfEnabledIOresult = _myMC.writeMCObjectToNetworkConfirmed(_torqueDemandLowPassFilterEnabledObject);
                    _settingsSynch.IsFilterEnabled = _dt.getNumericValueU8(lpfEnabledIOresult.Object.SyncValue) != 0;
                    retValuesIO.Add(lpfEnabledIOresult);
                }

                if (_torqueDemandLowPassFilterCutoffFrecuencyObject != null)
                {
                    //Write LP Filter Cut Off Frequency
                    ValueInfo dataValueLPFILTER = saveValues.FirstOrDefault(value => (value.Name == sCCutOffFrequency));
                    if ((dataValueLPFILTER != null) && dataValueLPFILTER.IsActive)
                    {
                        _torqueDemandLowPassFilterCutoffFrecuencyObject.Value = CutOffFrequency;
                        MCObjectIOResult lpfCutOffFrequencyIOresult = _myMC.writeMCObjectToNetworkConfirmed(_torqueDemandLowPassFilterCutoffFrecuencyObject);
                        ushort valsync16 = _dt.getNumericValueU16(lpfCutOffFrequencyIOresult.Object.SyncValue);
                        _settingsSynch.CutOffFrequency = valsync16.ToString();
                        OnPropertyChanged("CutOffFrequencyColor");
                        retValuesIO.Add(lpfCutOffFrequencyIOresult);
                    }
                }

            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            ObservableCollection<MCObject> retValues = _myMC.getObjectsfromIOResult(retValuesIO);
            ObservableCollection<MCObjectErrorInfo> retErrors = _myMC.getErrorsfromIOResult(retValuesIO);

            if (retErrors.Count > 0)
            {
                _myMC.printWriteErrors(retErrors);
            }

            _myMC.setControllerNetworkValues(retValues);

            // The commit happens only after every write and the error report, so a failed write
            // does not stop the commit attempt.
            if (bSaveToDriveAfterWrite)
            {
                try
                {
                    _myMC.CommitParameters();
                }
                catch (System.Exception)
                {
                    ShowError("Save Values", "Unable to Commit Parameters to Drive");
                }
            }
        }
        #endregion
        #region Identify Model Actions

        public ICommand ModelizeCommand { get; private set; }

        public void OnModellize(object arg)
        {
            // Resetting first stops an earlier Yes from carrying over. RunModelize is reached only
            // if the dialog's Closed handler has set the flag by the time ShowDialog returns.
            _bRunModellize = false;

            string header = "Identify Model";
            string message =
                "Motor will move during model identification process." + "\n" + "Continue anyway?";

            UserInteractionWindow messageWindow =
                new UserInteractionWindow(UserWindowType.YesNo, header, message);

            messageWindow.Owner = Application.Current.MainWindow;
            messageWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            messageWindow.Closed += OnClosedReadModellize;
            messageWindow.ShowDialog();

            if (_bRunModellize)
            {
                RunModelize();
            }
        }

        private void OnClosedReadModellize(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                _bRunModellize = true;
            }

        }

        /// <summary>
        /// Starts the identification worker and then blocks on a loading window whose cancel button
        /// runs CancelModelizeCommand. WorkerModellizeCompleted closes that window.
        /// </summary>
        private void RunModelize()
        {
      
            try
            {
                if (!_bWorkerModellize.IsBusy)
                    _bWorkerModellize.RunWorkerAsync();

                _loadingWindowWithCancel = new LoadingViewWithCancelWindow("Calculating model...", CancelModelizeCommand);
                _loadingWindowWithCancel.Owner = Application.Current.MainWindow;
                _loadingWindowWithCancel.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                _loadingWindowWithCancel.ShowDialog();
            }
            catch (System.Exception ex)
            {
                ShowError("Error", ex.Message);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It initialises the library for the drive's device, identifies
        /// the plant at the chosen current level, then asks for controller limits and clamps the
        /// bandwidth and damping choices into them. A nonzero return code from either call is
        /// turned into an exception so the failure path handles both.
        /// </summary>
        private void WorkerDoModellize(object sender, DoWorkEventArgs e)
        {
            int i32Result = -1;
            try
            {
                //Init de library 
                cCONTLIBBaseClass.Instance.contlibNET_Init(_myMC.OnlineInfo.Device.Instance);

                // The model starts empty. The library fills the orders, coefficients and data
                // lists through the ref parameter.
                MotorModel = new _tModel();
                MotorModel.bModelType = false;
                MotorModel.dTs = 0;
                MotorModel.u16ZeroOrder = 0;
                MotorModel.u16PoleOrder = 0;
                MotorModel.dZeroCoeff = new System.Collections.Generic.List<double>();
                MotorModel.dPoleCoeff = new System.Collections.Generic.List<double>();
                MotorModel.u16TotalData = 0;
                MotorModel.dDemandData = new System.Collections.Generic.List<double>();
                MotorModel.dActualData = new System.Collections.Generic.List<double>();

                SysResolution = new _tSystemRes();
                SysResolution.dPosResolution = 5;
                SysResolution.dVelResolution = 0;

                // The node ID comes from the drive's online info and the current level is
                // converted to double; the other arguments are passed to the library as given.
                i32Result = cCONTLIBBaseClass.Instance.contlibNET_Tune_ModelizePlant(_myMC.OnlineInfo.NodeID, 1,
                    250000u, Convert.ToDouble(_i32CurrentLevel), 
                    ref MotorModel, ref SysResolution);

                if (i32Result == 0)
                {
                    _tBoundary velocityLoopBoundary = new _tBoundary();
                    _tBoundary dampingRateBoundary = new _tBoundary();

                    velocityLoopBoundary.Min = 0;
                    velocityLoopBoundary.Max = 0;
                    dampingRateBoundary.Min = 0;
                    dampingRateBoundary.Max = 0;

                    i32Result = cCONTLIBBaseClass.Instance.contlibNET_Tune_CheckControllerBoundaries(1, 
                        ref MotorModel, ref velocityLoopBoundary, ref dampingRateBoundary);
                    
                    // The boundary call reuses i32Result, so a failure here leaves its own nonzero
                    // code for the completion handler.
                    if (i32Result == 0)
                    {
                        BandwidthDownBoundary = velocityLoopBoundary.Min;
                        BandwidthHighBoundary = velocityLoopBoundary.Max;

                        // Clamping example: with Bandwidth 50 and returned limits 60..200,
                        // Bandwidth becomes 60. With limits 10..40 it becomes 40. Damping is
                        // handled the same way against its own limits.
                        if (Bandwidth < BandwidthDownBoundary) Bandwidth = BandwidthDownBoundary;
                        else if (Bandwidth > BandwidthHighBoundary) Bandwidth = BandwidthHighBoundary;

                        DumpingDownBoundary = dampingRateBoundary.Min;
                        DumpingHighBoundary = dampingRateBoundary.Max;

                        if (DumpingRate < DumpingDownBoundary) DumpingRate = DumpingDownBoundary;
                        else if (DumpingRate > DumpingHighBoundary) DumpingRate = DumpingHighBoundary;

                        ModelizeDone = true;

                        // The result text is set through the dispatcher because it drives bound UI
                        // state on the main thread.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            IdentifyModelResult = sCSuccessMessage;
                        }));

                    }
                    else throw new Exception();
                }
                else throw new Exception();

            }
            catch (System.Exception)
            {
                // On failure the result text becomes FAILED and the error dialog is shown on the
                // UI thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    IdentifyModelResult = sCFailedMessage;
                    ShowError("Error found", "Error creating Model");
                }));
            }

            // The code is stored on the UI thread in every outcome. It stays -1 if an exception
            // occurred before either library call returned.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                _i32ModelizeResult = i32Result;
            }));
        }

        private void WorkerModellizeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The cancel window is closed first. The theoretical sweep then starts only when
            // identification and the boundary check both returned 0.
            _loadingWindowWithCancel.OnClose(null);
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (_i32ModelizeResult == 0)
                {
                    CalcTheoricCommand.Execute(null);
                }
            }));
        }

        public ICommand CancelModelizeCommand { get; private set; }

        public void OnCancelModellize(object arg)
        {
            try
            {
                // Asks the library to stop the running identification. The worker then finishes
                // through its normal path, and the completion handler closes the window.
                cCONTLIBBaseClass.Instance.conlibNET_StopModelling();
            }
            catch (System.Exception ex)
            {
                ShowError("Error", ex.Message);
            }
        }

        #endregion
        #region Characteristic Frecuency Response Actions

        public ICommand CalcTheoricCommand { get; private set; }

        /// <summary>
        /// Starts the theoretical sweep unless it is already running, then shows a modal loading
        /// window. WorkerCalcTheoricCompleted closes it through _loadingViewModel.
        /// </summary>
        public void OnCalcTheoric(object arg)
        {
            try
            {
                if (!_bWorkerCalcTheoric.IsBusy)
                    _bWorkerCalcTheoric.RunWorkerAsync();

                _loadingViewModel = new LoadingViewModel();
                _loadingViewModel.IsBusy = true;
                _loadingViewModel.Message = "Calculating " + PlotTypeModelling + " Values..";

                _loadingWindow = new LoadingWindow();
                _loadingWindow.Height = 150;
                _loadingWindow.Width = 300;
                _loadingWindow.Owner = Application.Current.MainWindow;
                _loadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#FF636363");
                _loadingWindow.ModalBackground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#FFFF0000");
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);

                _loadingWindow.ShowDialog();

            }
            catch (System.Exception ex)
            {
                ShowError("Error", ex.Message);
            }
        }

        /// <summary>
        /// Computes the open-loop Bode response of the identified model on the worker thread and
        /// publishes it as two chart channels. Magnitude goes to TheoricalChannels1 and phase to
        /// TheoricalChannels2.
        /// </summary>
        private void WorkerDoCalcTheoric(object sender, DoWorkEventArgs e)
        {
            try
            {
                // An existing collection is cleared through the dispatcher because the chart
                // observes it. A missing one is created here, off the UI thread, before anything
                // is bound to it.
                if (_theoricalChannels1 == null)
                    _theoricalChannels1 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        _theoricalChannels1.Clear();
                    }));

                if (_theoricalChannels2 == null)
                    _theoricalChannels2 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        _theoricalChannels2.Clear();
                    }));


                LoopChannel channel1 = new LoopChannel(Brush1);
                LoopChannel channel2 = new LoopChannel(Brush2);

                // The loop produces 20000 linearly spaced points: freq = index/20000 × 999.99 +
                // 0.01. So index 0 gives 0.01, index 10000 gives about 500.005 and index 19999
                // gives about 999.95. The step is about 0.05, and 1000 itself is never reached.
                int total = 20000;
                double dbResult = 0;
                double dPhaseResult = 0;

                double currentFreq = 0.0;

                for (int index = 0; index < total; index++)
                {
                    currentFreq = ((double)index / (double)total) * (1000.0 - 0.01) + 0.01;

                    int retVal = cCONTLIBBaseClass.Instance.contlibNET_OpenLoopBode(ref MotorModel,
                        currentFreq, ref dbResult, ref dPhaseResult);

                    // Any nonzero return ends the whole sweep through the exception. The channels
                    // are then never added, so the plots stay empty after the earlier clear.
                    if (retVal == 0)
                    {
                        channel1.ChartPoints.Add(new LoopChartPoint(currentFreq, dbResult));
                        channel2.ChartPoints.Add(new LoopChartPoint(currentFreq, dPhaseResult));
                    }
                    else throw new Exception();
                }

                // Both channels are added in one dispatcher call so magnitude and phase appear
                // together.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    _theoricalChannels1.Add(channel1);
                    _theoricalChannels2.Add(channel2);
                }));

                OnPropertyChanged("TheoricalChannels1");
                OnPropertyChanged("TheoricalChannels2");


            }
            catch (System.Exception)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    ShowError("Error found", "Error calculating Theoric Values");
                }));

            }
        }

        private void WorkerCalcTheoricCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // IsBusy is cleared before closing so the loading view stops its busy state before the
            // window goes.
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);
        }
        #endregion
        #region Velocity Loop Actions


        public ICommand CalcControllerCommand { get; private set; }

        /// <summary>
        /// Feeds the chosen damping rate and bandwidth, with the identified model and resolution,
        /// to the library. The library fills ControllerModel and the achieved phase by ref and
        /// returns proposed object values. On success each proposal goes through setValue, so the
        /// edited gains change and show as modified until they are written to the drive.
        /// </summary>
        public void OnCalcController(object arg)
        {
            try
            {
                double dampingRate = _dumpingRate;
                double velLoopBW = _bandwidth;

                List<_tObjValue> proposedValues = new List<_tObjValue>();

                // The call needs MotorModel and SysResolution from an identification or a restored
                // configuration; a nonzero result is reported as a controller calculation error.
                int retVal = cCONTLIBBaseClass.Instance.contlibNET_Tune_CalcController(1, ref MotorModel,
                    ref SysResolution, ref ControllerModel, dampingRate, velLoopBW, ref _dPhaseAchieved, proposedValues);

                if (retVal == 0)
                {
                    CalcControllerDone = true;

                    //Asig valores
                    foreach (_tObjValue proposedValue in proposedValues) 
                    { 
                        setValue(proposedValue); 

                    }
                }
                else
                    throw new Exception();
            }
            catch (System.Exception)
            {
                ShowError("Error found", "Error calculating Controller");
            }
        }

        private void setValue(_tObjValue proposedValue)
        {
            // Only proposals for object 0x2501 are applied. Subindexes 1 to 6 map to the six loop
            // values, and any other index or subindex is ignored. Values pass through the property
            // setters, so a proposed integral limit of 2000 is clamped to "1000".
            if (proposedValue.u32Index == 0x2501)
            {
                switch (proposedValue.u8SubIndex)
                { 
                    case 1:
                        //Prop Gain
                        ProportionalGain = proposedValue.i64Value.ToString();
                        break;
                    case 2:
                        //Int Gain
                        IntegralGain = proposedValue.i64Value.ToString();
                        break;
                    case 3:
                        //Der Gain
                        DerivativeGain = proposedValue.i64Value.ToString();
                        break;
                    case 4:
                        //IntAW Gain
                        IntegralAWGain = proposedValue.i64Value.ToString();
                        break;
                    case 5:
                        //Acc Gain
                        AccelerationFFGain = proposedValue.i64Value.ToString();
                        break;
                    case 6:
                        //Int Limit
                        IntegralLimit = proposedValue.i64Value.ToString();
                        break;

                    default:
                        break;
                }
 
            }
        }

        #region velocity diagram

        public ICommand ShowDiagramCommand { get; private set; }
        public void OnShowDiagram(object arg)
        {
            // Shows a fixed diagram image in a modal window centred on screen.
            ImageWindow imageWindow = new ImageWindow("../Resources/VelocityLoop.png");

            imageWindow.Header = "Velocity Loop Diagram";
            imageWindow.Owner = Application.Current.MainWindow;
            imageWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            imageWindow.Width = 900;
            imageWindow.Height = 475;

            imageWindow.ShowDialog();

        }

        #endregion

        #region OpenLoop actions


        public ICommand OpenLoopCommand { get; private set; }

        /// <summary>
        /// Same pattern as OnCalcTheoric, but for the open-loop sweep of the model with the
        /// calculated controller; the message names the current design plot type.
        /// </summary>
        public void OnOpenLoop(object arg)
        {
            try
            {
                if (!_bWorkerOpenLoop.IsBusy)
                    _bWorkerOpenLoop.RunWorkerAsync();

                _loadingViewModel = new LoadingViewModel();
                _loadingViewModel.IsBusy = true;
                _loadingViewModel.Message = "Calculating " + PlotTypeDesign + " Values..";

                _loadingWindow = new LoadingWindow();
                _loadingWindow.Height = 150;
                _loadingWindow.Width = 300;
                _loadingWindow.Owner = Application.Current.MainWindow;
                _loadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#FF636363");
                _loadingWindow.ModalBackground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#FFFF0000");
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);

                _loadingWindow.ShowDialog();

            }
            catch (System.Exception ex)
            {
                ShowError("Error", ex.Message);
            }
        }

        /// <summary>
        /// Identical in structure to the theoretical sweep, but each point also uses
        /// ControllerModel, so it relies on a calculated or restored controller. Results go to
        /// OpenLoopChannels1 and OpenLoopChannels2.
        /// </summary>
        private void WorkerDoOpenLoop(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (_openLoopChannels1 == null)
                    _openLoopChannels1 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        _openLoopChannels1.Clear();
                    }));

                if (_openLoopChannels2 == null)
                    _openLoopChannels2 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        _openLoopChannels2.Clear();
                    }));


                LoopChannel channel1 = new LoopChannel(Brush1);
                LoopChannel channel2 = new LoopChannel(Brush2);

                int total = 20000;
                double dbResult = 0;
                double dPhaseResult = 0;

                double currentFreq = 0.0;

                for (int index = 0; index < total; index++)
                {
                    currentFreq = ((double)index / (double)total) * (1000.0 - 0.01) + 0.01;

                    int retVal = cCONTLIBBaseClass.Instance.contlibNET_OpenLoopControllerBode(1, ref MotorModel,
                        ref ControllerModel, currentFreq, ref dbResult, ref dPhaseResult);

                    if (retVal == 0)
                    {
                        channel1.ChartPoints.Add(new LoopChartPoint(currentFreq, dbResult));
                        channel2.ChartPoints.Add(new LoopChartPoint(currentFreq, dPhaseResult));
                    }
                    else throw new Exception();
                }

                // Channels are published together on the UI thread; a nonzero library return
                // before this point leaves both open-loop plots empty.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    _openLoopChannels1.Add(channel1);
                    _openLoopChannels2.Add(channel2);
                }));

                OnPropertyChanged("OpenLoopChannels1");
                OnPropertyChanged("OpenLoopChannels2");


            }
            catch (System.Exception)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    ShowError("Error found", "Error calculating Theoric Values");
                }));

            }
        }

        /// <summary>
        /// Closes the loading window opened by OnOpenLoop.
        /// </summary>
        private void WorkerOpenLoopCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);
        }

        #endregion
        #region CloseLoop acions


        public ICommand CloseLoopCommand { get; private set; }

        /// <summary>
        /// Starts the closed-loop sweep and shows the same modal loading window as the other
        /// sweeps.
        /// </summary>
        public void OnCloseLoop(object arg)
        {
            try
            {
                if (!_bWorkerCloseLoop.IsBusy)
                    _bWorkerCloseLoop.RunWorkerAsync();

                _loadingViewModel = new LoadingViewModel();
                _loadingViewModel.IsBusy = true;
                _loadingViewModel.Message = "Calculating " + PlotTypeDesign + " Values..";

                _loadingWindow = new LoadingWindow();
                _loadingWindow.Height = 150;
                _loadingWindow.Width = 300;
                _loadingWindow.Owner = Application.Current.MainWindow;
                _loadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#FF636363");
                _loadingWindow.ModalBackground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#FFFF0000");
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);

                _loadingWindow.ShowDialog();

            }
            catch (System.Exception ex)
            {
                ShowError("Error", ex.Message);
            }
        }

        private void WorkerDoCloseLoop(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Same sweep layout as the open-loop worker: 20000 points from 0.01 to about
                // 999.95, with magnitude and phase written to the closed-loop channels.
                if (_closeLoopChannels1 == null)
                    _closeLoopChannels1 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        _closeLoopChannels1.Clear();
                    }));

                if (_closeLoopChannels2 == null)
                    _closeLoopChannels2 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        _closeLoopChannels2.Clear();
                    }));


                LoopChannel channel1 = new LoopChannel(Brush1);
                LoopChannel channel2 = new LoopChannel(Brush2);

                int total = 20000;
                double dbResult = 0;
                double dPhaseResult = 0;

                double currentFreq = 0.0;

                for (int index = 0; index < total; index++)
                {
                    currentFreq = ((double)index / (double)total) * (1000.0 - 0.01) + 0.01;

                    int retVal = cCONTLIBBaseClass.Instance.contlibNET_CloseLoopBode(1, 
                        ref MotorModel, ref ControllerModel, currentFreq, ref dbResult, ref dPhaseResult);

                    if (retVal == 0)
                    {
                        channel1.ChartPoints.Add(new LoopChartPoint(currentFreq, dbResult));
                        channel2.ChartPoints.Add(new LoopChartPoint(currentFreq, dPhaseResult));
                    }
                    else throw new Exception();
                }


                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                { 
                    _closeLoopChannels1.Add(channel1);
                    _closeLoopChannels2.Add(channel2);
                }));

                OnPropertyChanged("CloseLoopChannels1");
                OnPropertyChanged("CloseLoopChannels2");
            }
            catch (System.Exception)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    ShowError("Error found", "Error calculating Theoric Values");
                }));


            }
        }

        /// <summary>
        /// Closes the loading window opened by OnCloseLoop.
        /// </summary>
        private void WorkerCloseLoopCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);
        }
        #endregion
        #endregion

        public ICommand ExperimentalCommand { get; private set; }

        public void OnExperimentalCommand(object arg)
        {
            // Experimental tuning is offered only after a Yes in the confirmation dialog;
            // onCloseConfirmDialog acts on the answer.
            string header = "Experimental tuning";
            string message = "This will stop any motion and clear any scope." + "\n" + "Do you want to continue?";

            UserInteractionWindow messageWindow =
                new UserInteractionWindow(UserWindowType.YesNo, header, message);

            messageWindow.Owner = Application.Current.MainWindow;
            messageWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            messageWindow.Closed += onCloseConfirmDialog;
            messageWindow.ShowDialog();
        }

        private void onCloseConfirmDialog(object sender, WindowClosedEventArgs e)
        {
            // On Yes, the Scope and Motion windows for this drive are created first so they exist
            // to receive the commands. The motion side then gets a start and a speed command, and
            // the scope is stopped and put into monitoring mode.
            if (e.DialogResult == true)
            {
                WindowsManager windowsManager = WindowsManager.Instance;

                windowsManager.createWindow("Scope", _myMC.Name);
                windowsManager.createWindow("Motion", _myMC.Name);

                windowsManager.sendMotionCommand(MotionCommands.DRVSTART, _myMC.Name);
                windowsManager.sendMotionCommand(MotionCommands.Speed, _myMC.Name);

                windowsManager.sendScopeCommand("Stop", _myMC.Name);

                windowsManager.sendScopeCommand("MonitoringMode", _myMC.Name);

            }

        }
        #endregion

        #region Configuration

        private void GetParameters()
        {
            // _settings is first replaced with the velocity loop settings from the drive's
            // ConfigHelper. The object values read below are then applied through the bound
            // properties, and their SyncValues go straight to _settingsSynch.
            try
            {
                //PropGain  x2501 s1
                _settings = _myMC.ConfigHelper.VelocityLoopSettings;

                // Values come from the drive's object table as already held (Value and SyncValue),
                // with no network read, so entering the view is quick.
                MCObject PropGainObject = _myMC.getObjectByIndex("0x2501", "0x01");

                if (PropGainObject != null)
                {
                    uint val32 = _dt.getNumericValueU32(PropGainObject.Value);
                    ProportionalGain = convertPropGainFromNative2User(val32.ToString());
                    uint valsync32 = _dt.getNumericValueU32(PropGainObject.SyncValue);
                    _settingsSynch.ProportionalGain = convertPropGainFromNative2User(valsync32.ToString());
                }

                //IntGain  x2501 s2
                MCObject IntGainObject = _myMC.getObjectByIndex("0x2501", "0x02");

                if (IntGainObject != null)
                {
                    uint val32 = _dt.getNumericValueU32(IntGainObject.Value);
                    IntegralGain = convertIntGainFromNative2User(val32.ToString());
                    uint valsync32 = _dt.getNumericValueU32(IntGainObject.SyncValue);
                    _settingsSynch.IntegralGain = convertIntGainFromNative2User(valsync32.ToString());
                }

                //DerGain x2501 s3
                MCObject DerGainObject = _myMC.getObjectByIndex("0x2501", "0x03");

                if (DerGainObject != null)
                {
                    uint val32 = _dt.getNumericValueU32(DerGainObject.Value);
                    DerivativeGain = convertDerGainFromNative2User(val32.ToString());
                    uint valsync32 = _dt.getNumericValueU32(DerGainObject.SyncValue);
                    _settingsSynch.DerivativeGain = convertDerGainFromNative2User(valsync32.ToString());
                }

                //IntAwGain  x2501 s4
                MCObject IntAwGainObject = _myMC.getObjectByIndex("0x2501", "0x04");

                if (IntAwGainObject != null)
                {
                    uint val32 = _dt.getNumericValueU32(IntAwGainObject.Value);
                    IntegralAWGain = convertIntAwFromNative2User(val32.ToString());
                    uint valsync32 = _dt.getNumericValueU32(IntAwGainObject.SyncValue);
                    _settingsSynch.IntegralAWGain = convertIntAwFromNative2User(valsync32.ToString());
                }

                //AccFFGain x2501 s5
                MCObject AccFFGainObject = _myMC.getObjectByIndex("0x2501", "0x05");

                if (AccFFGainObject != null)
                {
                    uint val32 = _dt.getNumericValueU32(AccFFGainObject.Value);
                    AccelerationFFGain = convertAccFromNative2User(val32.ToString());
                    uint valsync32 = _dt.getNumericValueU32(AccFFGainObject.SyncValue);
                    _settingsSynch.AccelerationFFGain = convertAccFromNative2User(valsync32.ToString());
                }

                //IntLimit x2501 s6
                MCObject intLimitObject = _myMC.getObjectByIndex("0x2501", "0x06");

                if (intLimitObject != null)
                {
                    uint val32 = _dt.getNumericValueU32(intLimitObject.Value);
                    IntegralLimit = val32.ToString();
                    uint valsync32 = _dt.getNumericValueU32(intLimitObject.SyncValue);
                    _settingsSynch.IntegralLimit = valsync32.ToString();
                }

                //x2504 s1 VelocityLoopTorquejcmdFilterEnable
                _torqueDemandLowPassFilterEnabledObject = _myMC.getObjectByIndex("0x2504", "0x01");

                // The filter objects found here are kept in fields. Their presence decides whether
                // later reads, writes and saves touch the filter at all.
                if (_torqueDemandLowPassFilterEnabledObject != null)
                {
                    //Read LPFilter Enabled
                    byte val8 = _dt.getNumericValueU8(_torqueDemandLowPassFilterEnabledObject.Value);

                    if (val8 == 0)
                    {
                        _settings.IsFilterEnabled = false;
                    }
                    else
                    {
                        _settings.IsFilterEnabled = true;
                    }

                    byte valsync8 = _dt.getNumericValueU8(_torqueDemandLowPassFilterEnabledObject.SyncValue);

                    if (valsync8 == 0)
                    {
                        _settingsSynch.IsFilterEnabled = false;
                    }
                    else
                    {
                        _settingsSynch.IsFilterEnabled = true;
                    }
                    OnPropertyChanged("IsFilterEnabled");
                }

                //x2504 s2 VelocityLoopTorquejcmdCutoffFrequency
                _torqueDemandLowPassFilterCutoffFrecuencyObject = _myMC.getObjectByIndex("0x2504", "0x02");

                if (_torqueDemandLowPassFilterCutoffFrecuencyObject != null)
                {
                    //Read LP Filter Cut Off Frequency
                    ushort val16 = _dt.getNumericValueU16(_torqueDemandLowPassFilterCutoffFrecuencyObject.Value);
                    CutOffFrequency = val16.ToString();

                    ushort valsync16 = _dt.getNumericValueU16(_torqueDemandLowPassFilterCutoffFrecuencyObject.SyncValue);
                    _settingsSynch.CutOffFrequency = valsync16.ToString();
                }

            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // These notifications run even if the object reads threw. Visibility follows the
            // filter lookups, and the colours are refreshed because _settingsSynch was assigned
            // without property notifications.
            OnPropertyChanged("TorqueDemandLowPassFilterVisibility");

            UpdateParametersColor();

            //Identification Model Configuration
            try
            {
                // Units and unit conversion are refreshed before the saved tuning state is
                // restored; a failure anywhere in this block is shown as a configuration error.
                _units = _myMC.ConfigHelper.UnitsSettings;
                _myMC.UnitsConverter.updateParameterValues();



                // A saved pane name marks that the whole first group was saved together. Each
                // value is then cast back to the type it was saved as, and a missing or mismatched
                // entry throws into the catch.
                if (_myMC.ConfigSaver.getSavedObject(sCSelectedPaneKey) != null)
                {
                    SelectedPane = (string)_myMC.ConfigSaver.getSavedObject(sCSelectedPaneKey);
                    // setActivePane searches LoopsPanes, so the pane group must already be
                    // assigned and must contain a pane with the saved name.
                    setActivePane(SelectedPane);

                    CurrentLevel = (int)_myMC.ConfigSaver.getSavedObject(sCCurrentLevelKey);
                    MaxCurrentLevel = (int)_myMC.ConfigSaver.getSavedObject(sCCurrentLevelMaxKey);
                    MinCurrentLevel = (int)_myMC.ConfigSaver.getSavedObject(sCCurrentLevelMinKey);

                    DumpingRate = (double)_myMC.ConfigSaver.getSavedObject(sCDumpingRateKey);
                    DumpingHighBoundary = (double)_myMC.ConfigSaver.getSavedObject(sCDumpingRateMaxKey);
                    DumpingDownBoundary = (double)_myMC.ConfigSaver.getSavedObject(sCDumpingRateMinKey);

                    Bandwidth = (double)_myMC.ConfigSaver.getSavedObject(sCBandwidthKey);
                    BandwidthHighBoundary = (double)_myMC.ConfigSaver.getSavedObject(sCBandwidthMaxKey);
                    BandwidthDownBoundary = (double)_myMC.ConfigSaver.getSavedObject(sCBandwidthMinKey);

                    IdentifyModelResult = (string)_myMC.ConfigSaver.getSavedObject(sCModelResultKey);
                }

                // A saved model restores the identification results and the theoretical plots. A
                // saved controller, checked inside, also restores the design plot type and both
                // loop plots.
                if (_myMC.ConfigSaver.getSavedObject(sCModelKey) != null)
                {
                    ModelizeDone = true;

                    MotorModel = (_tModel)_myMC.ConfigSaver.getSavedObject(sCModelKey);
                    SysResolution = (_tSystemRes)_myMC.ConfigSaver.getSavedObject(sCSystemResKey);

                    TheoricalChannels1 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCTheoricalChannel1Key);
                    TheoricalChannels2 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCTheoricalChannel2Key);

                    if (_myMC.ConfigSaver.getSavedObject(sCControllerKey)!=null)
                    {
                        CalcControllerDone = true;

                        ControllerModel = (_tController)_myMC.ConfigSaver.getSavedObject(sCControllerKey);

                        PlotTypeDesign = (string)_myMC.ConfigSaver.getSavedObject(sCPlotTypeKey);

                        OpenLoopChannels1 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCOpenLoopChannel1Key);
                        OpenLoopChannels2 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCOpenLoopChannel2Key);

                        CloseLoopChannels1 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCCloseLoopChannel1Key);
                        CloseLoopChannels2 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCCloseLoopChannel2Key);

                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowError("Error found", "Error reading configuration: " + ex.Message);
            }
        }

        /// <summary>
        /// Pushes the edited values into the drive's ConfigHelper and object table, then stores the
        /// tuning state in ConfigSaver under the same keys GetParameters reads. Each half has its
        /// own try block, so a failure in the first does not stop the configuration save.
        /// </summary>
        private void SaveParameters()
        {
            try
            {
                // The edited settings go back to ConfigHelper, which GetParameters reads first on
                // the next visit.
                _myMC.ConfigHelper.VelocityLoopSettings = _settings;

                //PropGain  0x2501 .1.
                string val_to_save_str;
                // Values are set with setObjectValue rather than the confirmed network writes used
                // by OnSaveValues, and the synchronised copies are left untouched.
                val_to_save_str = convertPropGainFromUser2Native(ProportionalGain);
                _myMC.setObjectValue("0x2501", "0x01", val_to_save_str);

                //IntGain  0x2501 .2.
                val_to_save_str = convertIntGainFromUser2Native(IntegralGain);
                _myMC.setObjectValue("0x2501", "0x02", val_to_save_str);

                //DerGain  0x2501 .3.
                val_to_save_str = convertDerGainFromUser2Native(DerivativeGain);
                _myMC.setObjectValue("0x2501", "0x03", val_to_save_str);

                //IntAwGain  0x2501 .4.
                val_to_save_str = convertIntAwFromUser2Native(IntegralAWGain);
                _myMC.setObjectValue("0x2501", "0x04", val_to_save_str);

                //AccFFGain  0x2501 .5.
                val_to_save_str = convertAccFromUser2Native(AccelerationFFGain);
                _myMC.setObjectValue("0x2501", "0x05", val_to_save_str);

                //IntLimit  0x2501 .6.
                _myMC.setObjectValue("0x2501", "0x06", IntegralLimit);

                // The filter objects are written only if they were found in GetParameters; the
                // enable flag is stored as "0x1" or "0x0".
                if (_torqueDemandLowPassFilterEnabledObject != null)
                {
                    if (IsFilterEnabled)
                    {
                        _myMC.setObjectValue(_torqueDemandLowPassFilterEnabledObject, "0x1");
                    }
                    else
                    {
                        _myMC.setObjectValue(_torqueDemandLowPassFilterEnabledObject, "0x0");
                    }
                }

                if (_torqueDemandLowPassFilterCutoffFrecuencyObject != null)
                {
                    _myMC.setObjectValue(_torqueDemandLowPassFilterCutoffFrecuencyObject, CutOffFrequency);
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", "Error saving values: " + ex.Message);
            }

            //Identification Model Configuration
            try
            {
                // Everything in the first group is always saved, so the saved pane key is present
                // on later visits and GetParameters restores the level, damping and bandwidth
                // values together.
                _myMC.ConfigSaver.addSavedObject(sCSelectedPaneKey, SelectedPane);

                _myMC.ConfigSaver.addSavedObject(sCCurrentLevelKey, CurrentLevel);
                _myMC.ConfigSaver.addSavedObject(sCCurrentLevelMaxKey, MaxCurrentLevel);
                _myMC.ConfigSaver.addSavedObject(sCCurrentLevelMinKey, MinCurrentLevel);

                _myMC.ConfigSaver.addSavedObject(sCDumpingRateKey, DumpingRate);
                _myMC.ConfigSaver.addSavedObject(sCDumpingRateMaxKey, DumpingHighBoundary);
                _myMC.ConfigSaver.addSavedObject(sCDumpingRateMinKey, DumpingDownBoundary);

                _myMC.ConfigSaver.addSavedObject(sCBandwidthKey, Bandwidth);
                _myMC.ConfigSaver.addSavedObject(sCBandwidthMaxKey, BandwidthHighBoundary);
                _myMC.ConfigSaver.addSavedObject(sCBandwidthMinKey, BandwidthDownBoundary);

                _myMC.ConfigSaver.addSavedObject(sCModelResultKey, IdentifyModelResult);

                // Model data is stored only after a successful or restored identification, and
                // controller data only when a controller exists as well. This mirrors the nesting
                // in GetParameters.
                if (ModelizeDone)
                {
                    _myMC.ConfigSaver.addSavedObject(sCModelKey, MotorModel);
                    _myMC.ConfigSaver.addSavedObject(sCSystemResKey, SysResolution);

                    _myMC.ConfigSaver.addSavedObject(sCTheoricalChannel1Key, TheoricalChannels1);
                    _myMC.ConfigSaver.addSavedObject(sCTheoricalChannel2Key, TheoricalChannels2);

                    if (CalcControllerDone) 
                    {
                        _myMC.ConfigSaver.addSavedObject(sCControllerKey, ControllerModel);

                        _myMC.ConfigSaver.addSavedObject(sCPlotTypeKey, PlotTypeDesign);
                        _myMC.ConfigSaver.addSavedObject(sCOpenLoopChannel1Key, OpenLoopChannels1);
                        _myMC.ConfigSaver.addSavedObject(sCOpenLoopChannel2Key, OpenLoopChannels2);

                        _myMC.ConfigSaver.addSavedObject(sCCloseLoopChannel1Key, CloseLoopChannels1);
                        _myMC.ConfigSaver.addSavedObject(sCCloseLoopChannel2Key, CloseLoopChannels2);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ShowError("Error found", "Error saving configuration: " + ex.Message);
            }
        }

        /// <summary>
        /// Raises every Color property at once. It is needed after _settingsSynch fields have been
        /// assigned directly, since those assignments raise nothing.
        /// </summary>
        private void UpdateParametersColor()
        {
            OnPropertyChanged("ProportionalGainColor");
            OnPropertyChanged("IntegralGainColor");
            OnPropertyChanged("DerivativeGainColor");
            OnPropertyChanged("IntegralAWGainColor");
            OnPropertyChanged("AccelerationFFGainColor");
            OnPropertyChanged("IntegralLimitColor");
            OnPropertyChanged("CutOffFrequencyColor");
        }

        /// <summary>
        /// Each Native2User method returns its input unchanged. All read, load and write paths for
        /// the five gains pass through these pairs, making each pair the single point where drive
        /// format and display format meet.
        /// </summary>
        private string convertPropGainFromNative2User(string native_value)
        {
            string user_value = native_value; 
            return user_value;
        }

        private string convertIntGainFromNative2User(string native_value)
        {
            string user_value = native_value; 
            return user_value;
        }

        private string convertDerGainFromNative2User(string native_value)
        {
            string user_value = native_value; 
            return user_value;
        }

        private string convertIntAwFromNative2User(string native_value)
        {
            string user_value = native_value; 
            return user_value;
        }

        private string convertAccFromNative2User(string native_value)
        {
            string user_value = native_value; 
            return user_value;
        }

        /// <summary>
        /// Each User2Native method also returns its input unchanged, so the edited text goes to the
        /// drive as typed; the integral limit bypasses these methods entirely.
        /// </summary>
        private string convertPropGainFromUser2Native(string user_value)
        {
            string native_value = user_value;
            return native_value;
        }

        private string convertIntGainFromUser2Native(string user_value)
        {
            string native_value = user_value; 
            return native_value;
        }

        private string convertDerGainFromUser2Native(string user_value)
        {
            string native_value = user_value; 
            return native_value;
        }

        private string convertIntAwFromUser2Native(string user_value)
        {
            string native_value = user_value;
            return native_value;
        }

        private string convertAccFromUser2Native(string user_value)
        {
            string native_value = user_value; 
            return native_value;
        }

        /// <summary>
        /// Builds the seven review rows, each holding the synchronised value, the edited value, a
        /// "-" unit and an IsSync flag set when the two strings match. The filter enable flag has
        /// no row. For example, if only the proportional gain differs, the changed-only list holds
        /// just that one row.
        /// </summary>
        private ObservableCollection<ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            ObservableCollection<ValueInfo> saveValues = new ObservableCollection<ValueInfo>();
            //Add Data

            saveValues.Add(new ValueInfo(sCAccelerationFFGain, _settingsSynch.AccelerationFFGain,
                                _settings.AccelerationFFGain, "-", 
                                (_settingsSynch.AccelerationFFGain == _settings.AccelerationFFGain)));

            saveValues.Add(new ValueInfo(sCProportionalGain, _settingsSynch.ProportionalGain,
                                _settings.ProportionalGain, "-", 
                                (_settingsSynch.ProportionalGain == _settings.ProportionalGain)));

            saveValues.Add(new ValueInfo(sCDerivativeGain, _settingsSynch.DerivativeGain,
                                _settings.DerivativeGain, "-", 
                                (_settingsSynch.DerivativeGain == _settings.DerivativeGain)));

            saveValues.Add(new ValueInfo(sCIntegralGain, _settingsSynch.IntegralGain,
                                _settings.IntegralGain, "-", 
                                (_settingsSynch.IntegralGain == _settings.IntegralGain)));

            saveValues.Add(new ValueInfo(sCIntegralAWGain, _settingsSynch.IntegralAWGain,
                                _settings.IntegralAWGain, "-", 
                                (_settingsSynch.IntegralAWGain == _settings.IntegralAWGain)));

            saveValues.Add(new ValueInfo(sCIntegralLimit, _settingsSynch.IntegralLimit,
                                _settings.IntegralLimit, "-", 
                                (_settingsSynch.IntegralLimit == _settings.IntegralLimit)));

            saveValues.Add(new ValueInfo(sCCutOffFrequency, _settingsSynch.CutOffFrequency,
                                _settings.CutOffFrequency, "-", 
                                (_settingsSynch.CutOffFrequency == _settings.CutOffFrequency)));

            // With bOnlyChanged true, only rows whose IsSync is false are kept; if nothing
            // differs, the result is an empty collection.
            if (bOnlyChanged)
            {
                ObservableCollection<ValueInfo> retCollection = new ObservableCollection<ValueInfo>();
                foreach (ValueInfo valuInfo in saveValues)
                {
                    if (!valuInfo.IsSync)
                        retCollection.Add(valuInfo);
                }
                saveValues = retCollection;
            }

            return saveValues;

        }

        #region Colors

        /// <summary>
        /// Finds the pane whose Name equals sPane and selects tab 0 or 1 from it. The name must
        /// match a pane in LoopsPanes; a match with another name leaves the selection unchanged.
        /// </summary>
        private void setActivePane(string sPane)
        {
            RadPane selectedPane = null;

            foreach (RadPane pane in LoopsPanes.Items)
            {
                if (pane.Name == sPane)
                {
                    selectedPane = pane;
                    break;
                }
            }

            if (selectedPane.Name == sCModellingPane)
                LoopsPanes.SelectedIndex = 0;
            else if (selectedPane.Name == sCDesignPane)
                LoopsPanes.SelectedIndex = 1;
        }

        /// <summary>
        /// The modelling list gets its single entry, and the design list defaults to its second
        /// entry, "System Close Loop". Through the PlotTypeDesign setter, this shows the
        /// closed-loop chart and collapses the open-loop chart.
        /// </summary>
        private void createPlotTypes()
        {
            _plotTypesModelling = new ObservableCollection<string>();

            _plotTypesModelling.Add("Identified Model");

            OnPropertyChanged("PlotTypesModelling");

            PlotTypeModelling = _plotTypesModelling.ElementAt(0);

            //Velocity Loop

            _plotTypesDesign = new ObservableCollection<string>();

            _plotTypesDesign.Add("System Open Loop");
            _plotTypesDesign.Add("System Close Loop");

            OnPropertyChanged("PlotTypesDesign");
            PlotTypeDesign = _plotTypesDesign.ElementAt(1);
        }

        #endregion 

        #region Toolbar Configuration

        /// <summary>
        /// Adds the view's buttons to the shared toolbar while status updates are switched off.
        /// Tool buttons come first, then the enable and fault-reset buttons matching the drive
        /// state, then the upload and download buttons in the lower bar.
        /// </summary>
        private void addToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;
            _upperToolbarItems = Toolbar.Instance.UpperItems;

            if (_upperToolbarItems == null)
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            // The backup is taken before any button is added, so removeToolbarIcons can restore
            // the upper bar as it was. Buttons are added to the toolbar's own UpperItems
            // collection when it exists.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);

            _lowerToolbarItems = Toolbar.Instance.LowerItems;

            if (_lowerToolbarItems == null)
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();

            // With no drive attached, no buttons are added and only the status updates are
            // switched back on.
            if (_myMC != null)
            {
                //Upper Toolbar Elements
                ToolbarButton btnMotion = new ToolbarButton("MotionButton", "Motion",
                    "../Resources/motion.png", "Open Motion for Current Drive", null);
                _upperToolbarItems.Add(btnMotion);

                ToolbarButton btnScope = new ToolbarButton("ScopeButton", "Scope",
                    "../Resources/scope.png", "Open Scope for Current Drive", null);
                _upperToolbarItems.Add(btnScope);

                ToolbarButton btnTrajectory = new ToolbarButton("ComposerButton", "Composer",
                    "../Resources/composer.png", "Open Composer for Current Drive", null);
                _upperToolbarItems.Add(btnTrajectory);

                ToolbarButton btnConverter = new ToolbarButton("UnitsButton", "Units converter",
                    "../Resources/converter.png", "Convert values between different units", null);
                _upperToolbarItems.Add(btnConverter);

                ToolbarSeparator separatorTools = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(separatorTools);

                EStateMachineStatusManaged currentState = EStateMachineStatusManaged.Unknown;

                // If the state query throws, the method returns right here after re-enabling
                // status updates. Neither the state buttons nor the lower read/write buttons are
                // added in that case.
                try
                {
                    currentState = _myMC.getCurrentState();
                }
                catch (System.Exception)
                {
                    Toolbar.Instance.UpdateStatusEnabled = true;

                    return;
                }

                try
                {
                    ToolbarButton enableMotorButton = new ToolbarButton("EnableButton",
                        ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png",
                        ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);

                    ToolbarButton faultResetButton = new ToolbarButton("FaultResetButton",
                        "Fault Reset", "../Resources/toolbar_freset.png",
                        "Execute Fault Reset", FaultResetCommand);

                    // In OperationEnabled the motor button starts as Disable and fault reset is
                    // off. In Fault only fault reset is usable. In any other state the motor
                    // button offers Enable and fault reset is off.
                    if (currentState == EStateMachineStatusManaged.OperationEnabled)
                    {
                        enableMotorButton = new ToolbarButton("EnableButton",
                            ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png",
                            ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                        enableMotorButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }
                    else if (currentState == EStateMachineStatusManaged.Fault)
                    {
                        enableMotorButton.IsEnabled = false;
                        faultResetButton.IsEnabled = true;
                    }
                    else
                    {
                        enableMotorButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }

                    _upperToolbarItems.Add(enableMotorButton);

                    ToolbarSeparator separatorEnable = new ToolbarSeparator("EnableSeparator");
                    _upperToolbarItems.Add(separatorEnable);

                    _upperToolbarItems.Add(faultResetButton);

                    ToolbarSeparator separatorReset = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(separatorReset);

                }
                catch (System.Exception)
                {
                    //Comentado por si no existe el estado en la máquina de estados
                }

                //Comisissioning buttons
                ToolbarButton writeButton = new ToolbarButton("VelocityLoopSaveButton", "Download 'Velocity Loop' Settings to Drive",
                    "../Resources/download.png", "Save values to Drive", ReviewValuesCommand);

                // The upload button runs ReadValuesCommand and the download button opens the
                // review through ReviewValuesCommand. They are added upload first, then the lower
                // bar is made visible.
                ToolbarButton readButton = new ToolbarButton("VelocityLoopLoadButton", "Upload 'Velocity Loop' Settings from Drive",
                    "../Resources/upload.png", "Load values from Drive", ReadValuesCommand);

                _lowerToolbarItems.Add(readButton);
                _lowerToolbarItems.Add(writeButton);

                Toolbar.Instance.LowerItems = _lowerToolbarItems;

                Toolbar.Instance.IsLowerVisible = true;

            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Reverses addToolbarIcons with status updates suspended. The current upper items are
        /// cleared, the backup collection is installed, and the lower items are cleared and hidden.
        /// </summary>
        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;
            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;

            if (Toolbar.Instance.LowerItems != null)
                Toolbar.Instance.LowerItems.Clear();

            Toolbar.Instance.IsLowerVisible = false;

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        #endregion        

        #region Dialogs

        /// <summary>
        /// Errors are shown as modal dialogs owned by the main window, and nothing is shown while
        /// the drive reports a lost connection.
        /// </summary>
        public void ShowError(string sHeader, string sMessage)
        {
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow userMessage = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);

                userMessage.Owner = Application.Current.MainWindow;
                userMessage.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                userMessage.ShowDialog();
            }
        }

        /// <summary>
        /// Warnings follow the same rule as errors: they are suppressed while the drive's
        /// connection is lost.
        /// </summary>
        public void ShowWarning(string sHeader, string sMessage)
        {
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow warningMessage = new UserInteractionWindow(UserWindowType.Warning, sHeader, sMessage);

                warningMessage.Owner = Application.Current.MainWindow;
                warningMessage.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                warningMessage.ShowDialog();
            }
        }
        #endregion

        #endregion
    }
}
