/*
 * Presents a drive's position loop settings for editing, compares them with the values last
 * confirmed by the drive, and writes them back. Seven gains and limits live at index 0x2500
 * subindices 0x01 to 0x07, and an optional torque demand low pass filter lives at 0x2504.
 * Navigation loads values from the drive's cached objects and restores saved UI state; leaving the
 * view stores both back. The toolbar commands read from or write to the network, and
 * BackgroundWorkers run a model identification, then controller design and Bode sweeps through the
 * CONTLIB singleton. Each worker marshals its results onto the UI thread through the application
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;

using Telerik.Windows.Controls;

using CONTLIB;
using MCManager;
using MCManager.Models;
using MCManager.Views;
using MCManager.ViewModels;

using MCSettings.Models;
using MCSettings.Views;

using MCLocalization.Resources;

using COMMNETAPI;


namespace MCSettings.ViewModels
{
    /// <summary>
    /// A Prism region view model. KeepAlive returns false, so the region drops the instance on
    /// navigation away, and all state that must survive is stored through the drive's ConfigSaver
    /// in SaveParameters and reloaded in GetParameters.
    /// </summary>
    public class LoopsPositionViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {

        #region attributes

        /// <summary>
        /// The region manager is taken from the service locator; its MainRegion context is replaced
        /// with a SaveValuesReview before either review window is shown, so that window can bind to
        /// it.
        /// </summary>
        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        /// <summary>
        /// The drive that OnNavigatedTo looks up by name. Nearly every method dereferences it
        /// without a null check, including ShowError and ShowWarning, so the view is only usable
        /// once navigation has supplied an ID.
        /// </summary>
        private MotionController _myMC;
        private DataTransformer _dt;

        /// <summary>
        /// _settings holds the values the user edits and _settingsSynch holds the values last
        /// reported as synchronised with the drive. Each *Color property, AreNotSynchedValues and
        /// CreateSavingValues compare the two field by field as strings.
        /// </summary>
        private SettingsPositionLoop _settings;
        private SettingsPositionLoop _settingsSynch;

        /// <summary>
        /// _base and _modified are the text brushes returned by the *Color properties. _modified is
        /// used whenever the edited string differs from the synchronised one, so "10" and "010"
        /// count as different.
        /// </summary>
        private SolidColorBrush _base;
        private SolidColorBrush _modified;

        //Parameters check

        private const string sCAccelerationFFGain = "Acceleration FF Gain";
        private const string sCVelocityFFGain = "Velocity FF Gain";
        private const string sCProportionalGain = "Proportional Gain";
        private const string sCDerivativeGain = "Derivative Gain";
        private const string sCIntegralGain = "Integral Gain";
        private const string sCIntegralAWGain = "Integral AW Gain";
        private const string sCIntegralLimit = "Integral Limit";
        private const string sCCutOffFrequency = "Cut Off Frequency";

        private const string sCSuccessMessage = "SUCCESS";
        private const string sCFailedMessage = "FAILED";

        //Interactions parameters
        private Brush Brush1;
        private Brush Brush2;

        //Persistence
        private const string sCModellingPane = "PositionLoopModellingPane";
        private const string sCDesignPane = "PositionLoopDesignPane";
        private const string sCSelectedPaneKey = "PositionLoopSelectedPane";
        private const string sCCurrentLevelKey = "PositionLoopCurrentLevel";
        private const string sCCurrentLevelMaxKey = "PositionLoopCurrentLevelMax";
        private const string sCCurrentLevelMinKey = "PositionLoopCurrentLevelMin";
        private const string sCModelKey = "PositionLoopModel";
        private const string sCSystemResKey = "PositionLoopSystemRes";
        private const string sCModelResultKey = "PositionLoopModelResult";
        private const string sCTheoricalChannel1Key = "PositionLoopTheoricalChannel1";
        private const string sCTheoricalChannel2Key = "PositionLoopTheoricalChannel2";
        private const string sCDumpingRateKey = "PositionLoopDumpingRate";
        private const string sCDumpingRateMaxKey = "PositionLoopDumpingRateMax";
        private const string sCDumpingRateMinKey = "PositionLoopDumpingRateMin";
        private const string sCBandwidthKey = "PositionLoopBandwidth";
        private const string sCBandwidthMaxKey = "PositionLoopBandwidthMax";
        private const string sCBandwidthMinKey = "PositionLoopBandwidthMin";
        private const string sCControllerKey = "PositionLoopController";
        private const string sCPlotTypeKey = "PositionLoopPlotType";
        private const string sCOpenLoopChannel1Key = "PositionLoopOpenLoopChannel1";
        private const string sCOpenLoopChannel2Key = "PositionLoopOpenLoopChannel2";
        private const string sCCloseLoopChannel1Key = "PositionLoopCloseLoopChannel1";
        private const string sCCloseLoopChannel2Key = "PositionLoopCloseLoopChannel2";

        /// <summary>
        /// Registered on the drive in OnNavigatedTo; when the drive raises it,
        /// onUpdateSettingValues re-reads all values from the network.
        /// </summary>
        private UpdateSettingDelegate _updateSettingDelegate;
        /// <summary>
        /// The loading windows are modal. Each command starts its worker before calling ShowDialog,
        /// and the matching completed handler closes the window, which lets the command method
        /// return.
        /// </summary>
        private LoadingWindow _loadingWindow;
        private LoadingViewModel _loadingViewModel;
        private LoadingViewWithCancelWindow _loadingWindowWithCancel;

        private RadPaneGroup _loopsPanes;
        private string sSelectedPane;

        /// <summary>
        /// Both filter objects are looked up in GetParameters and stay null when the drive lacks
        /// them. Null hides the filter controls through TorqueDemandLowPassFilterVisibility and
        /// skips the filter in every read, write and review step.
        /// </summary>
        private MCObject _torqueDemandLowPassFilterEnabledObject;
        private MCObject _torqueDemandLowPassFilterCutoffFrecuencyObject;

        /// <summary>
        /// Level passed to model identification, together with the bounds a slider can use. The
        /// constructor sets 100 within 0 to 100, and saved values replace all three in
        /// GetParameters.
        /// </summary>
        private int _i32CurrentLevel;
        private int _i32MaxCurrentLevel;
        private int _i32MinCurrentLevel;

        private SettingsUnits _units;

        private SolidColorBrush _successColor;
        private SolidColorBrush _failedColor;

        /// <summary>
        /// MotorModel, SysResolution and ControllerModel are structs passed by ref into CONTLIB.
        /// MotorModel is filled by identification and reused by every later design and sweep call,
        /// so those steps depend on a prior successful identification or on a model restored from
        /// ConfigSaver.
        /// </summary>
        private _tModel MotorModel;
        private _tSystemRes SysResolution;

        /// <summary>
        /// One BackgroundWorker per long task. Each command checks IsBusy before RunWorkerAsync, so
        /// a second request while one is running does not start another run.
        /// </summary>
        private BackgroundWorker _bWorkerModellize;
        private BackgroundWorker _bWorkerCalcTheoric;
        private string _plotTypeModelling;
        private ObservableCollection<string> _plotTypesModelling;

        /// <summary>
        /// ModelizeDone and CalcControllerDone decide what SaveParameters persists: the model and
        /// theoretical plots only after identification, and the controller and loop plots only when
        /// both flags are set.
        /// </summary>
        private bool _modelizeDone;
        private ObservableCollection<LoopChannel> _theoricalChannels1;
        private ObservableCollection<LoopChannel> _theoricalChannels2;

        private string _identifyModelResult;
        /// <summary>
        /// Requested damping and bandwidth for controller design, with the bounds that the
        /// identification step narrows to the range CONTLIB reports as achievable.
        /// </summary>
        private double _dDumpingRate;
        private double _dDumpingDownBoundary;
        private double _dDumpingHighBoundary;
        private double _dBandwidth;
        private double _dBandwidthDownBoundary;
        private double _dBandwidthHighBoundary;

        private _tController ControllerModel;
        private double _dPhaseAchieved;
        private double _dBandwidthAchieved;
        private double _dDampingRateAchieved;

        private BackgroundWorker _bWorkerOpenLoop;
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
        /// Set by the confirmation dialog's Closed handler and read by OnModellize after ShowDialog
        /// returns; it is reset to false first, so a dismissed dialog leaves it false.
        /// </summary>
        private bool _bRunModellize;
        /// <summary>
        /// Result code written on the UI thread by the identification worker and read by
        /// WorkerModellizeCompleted to decide whether to compute the theoretical plot.
        /// </summary>
        private int _i32ModelizeResult;

        /// <summary>
        /// _upperToolbarItems and _lowerToolbarItems refer to the shared Toolbar lists that this
        /// view adds buttons to; _upperToolbarItemsBak is a copy taken before any additions,
        /// restored by removeToolbarIcons.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        #endregion

        #region constructor
        /// <summary>
        /// Builds brushes and both settings holders, then assigns defaults through the public
        /// setters, which raise PropertyChanged during construction. Commands are created last, so
        /// nothing in the constructor may execute a command.
        /// </summary>
        public LoopsPositionViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();
            _settings = new SettingsPositionLoop();
            _settingsSynch = new SettingsPositionLoop();
            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);
            _successColor = new SolidColorBrush(System.Windows.Media.Colors.GreenYellow);
            _failedColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
            Brush1 = new SolidColorBrush(Colors.OrangeRed);
            Brush2 = new SolidColorBrush(Colors.GreenYellow);
            _updateSettingDelegate = new UpdateSettingDelegate(onUpdateSettingValues);

            // Must run before any PlotTypeDesign read. It selects "System Close Loop", which makes
            // the close loop chart visible and hides the open loop chart from the start.
            createPlotTypes();
            SelectedPane = sCModellingPane;
            IdentifyModelResult = "";
            CurrentLevel = 100;
            MaxCurrentLevel = 100;
            MinCurrentLevel = 0;
            ModelizeDone = false;

            // Each worker pairs a DoWork handler running off the UI thread with a completed
            // handler that runs after DoWork returns, whether or not DoWork caught an error.
            _bWorkerModellize = new BackgroundWorker();
            _bWorkerModellize.DoWork += new DoWorkEventHandler(WorkerDoModellize);
            _bWorkerModellize.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerModellizeCompleted);

            _bWorkerCalcTheoric = new BackgroundWorker();
            _bWorkerCalcTheoric.DoWork += new DoWorkEventHandler(WorkerDoCalcTheoric);
            _bWorkerCalcTheoric.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCalcTheoricCompleted);

            // Starting damping 1.0 lies inside the initial range 0.7 to 2.0, and bandwidth 50 lies
            // inside 0 to 100; identification later clamps both into the ranges CONTLIB returns.
            DumpingRate = 1.0;
            DumpingDownBoundary = 0.7;
            DumpingHighBoundary = 2.0;

            Bandwidth = 50.0;
            BandwidthDownBoundary = 0.0;
            BandwidthHighBoundary = 100.0;

            CalcControllerDone = false;
            _dBandwidthAchieved = 0.0;
            _dDampingRateAchieved = 0.0;

            _bWorkerOpenLoop = new BackgroundWorker();
            _bWorkerOpenLoop.DoWork += new DoWorkEventHandler(WorkerDoOpenLoop);
            _bWorkerOpenLoop.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerOpenLoopCompleted);

            _bWorkerCloseLoop = new BackgroundWorker();
            _bWorkerCloseLoop.DoWork += new DoWorkEventHandler(WorkerDoCloseLoop);
            _bWorkerCloseLoop.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCloseLoopCompleted);               

            // All commands take an object argument; only SaveValuesCommand uses it, receiving a
            // save flag and the list of reviewed values from the review window.
            ToolbarEnableCommand = new DelegateCommand<object>(this.OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(this.OnFaultReset);
            SaveValuesCommand = new DelegateCommand<object>(this.OnSaveValues);
            ReviewValuesCommand = new DelegateCommand<object>(this.OnReviewValues);
            ReadValuesCommand = new DelegateCommand<object>(this.OnReadValues);
            ModelizeCommand = new DelegateCommand<object>(this.OnModellize);
            CancelModelizeCommand = new DelegateCommand<object>(this.OnCancelModellize);
            CalcTheoricCommand = new DelegateCommand<object>(this.OnCalcTheoric);
            CalcControllerCommand = new DelegateCommand<object>(this.OnCalcController);
            ShowDiagramCommand = new DelegateCommand<object>(this.OnShowDiagram);
            OpenLoopCommand = new DelegateCommand<object>(this.OnOpenLoop);
            CloseLoopCommand = new DelegateCommand<object>(this.OnCloseLoop);
            ExperimentalCommand = new DelegateCommand<object>(this.OnExperimentalCommand);
        }
        #endregion

        #region properties

        public string HeaderImage
        {
            get
            {
                return ResourceNames.ImageConverter.Convert(null, null, "loop_48.png", null) as string;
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
        /// Each gain setter stores the string as typed and raises both the value and its *Color
        /// property, so the field turns to the modified brush as soon as it differs from the
        /// synchronised copy.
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
        /// Returns _modified when the edited and synchronised strings differ, else _base. For
        /// example "120" against a synchronised "100" gives the modified brush until a read or
        /// write updates _settingsSynch.
        /// </summary>
        public Brush ProportionalGainColor
        {
            get
            {
                if (_settings.ProportionalGain != _settingsSynch.ProportionalGain)
                    return _modified;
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
                return _base;
            }
        }

        public string VelocityFFGain
        {
            get { return _settings.VelocityFFGain; }
            set
            {
                _settings.VelocityFFGain = value;
                OnPropertyChanged("VelocityFFGain");
                OnPropertyChanged("VelocityFFGainColor");
            }
        }

        public Brush VelocityFFGainColor
        {
            get
            {
                if (_settings.VelocityFFGain != _settingsSynch.VelocityFFGain)
                    return _modified;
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
                return _base;
            }
        }

        /// <summary>
        /// The only validated setter. A value parsed as above 1000 is replaced by "1000" and one
        /// below 0 by "0", each after an error dialog, so setting "1500" stores "1000". Text that
        /// fails to parse shows the error, keeps the old value and raises no PropertyChanged.
        /// </summary>
        public string IntegralLimit
        {
            get { return _settings.IntegralLimit; }
            set
            {
                try
                {
                    // Parsed as a 64-bit value so that inputs outside the 32-bit range still reach
                    // the range checks rather than the catch block.
                    long value1 = _dt.getNumericValue64(value);
                    if (value1 > 1000)
                    {
                        ShowError("Error found", "Integral limit must be a number\n between 0-1000.");
                        _settings.IntegralLimit = "1000";
                    }
                    else if (value1 < 0)
                    {
                        ShowError("Error found", "Integral limit must be a number\n between 0-1000.");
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
                    ShowError("Error found", "Integral limit must be a number\n between 0-1000.");
                }
            }
        }

        public Brush IntegralLimitColor
        {
            get
            {
                if (_settings.IntegralLimit != _settingsSynch.IntegralLimit)
                    return _modified;
                return _base;
            }
        }

        /// <summary>
        /// The warning is shown on every set, including sets from the binding. The read, load and
        /// save paths change _settings.IsFilterEnabled directly, which bypasses this setter and its
        /// warning.
        /// </summary>
        public bool IsFilterEnabled
        {
            get { return _settings.IsFilterEnabled; }
            set
            {
                ShowWarning("Warning", "Changing filter may affect to Velocity Loop.");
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
                return _base;
            }
        }

        /// <summary>
        /// Also raises ResultMessageColor, which derives its brush from this text.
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
            get {return _i32MaxCurrentLevel;}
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
        /// Only the exact strings "SUCCESS" and "FAILED" get a brush; the empty initial value or
        /// any other text returns null.
        /// </summary>
        public Brush ResultMessageColor
        {
            get
            {
                if (IdentifyModelResult == sCSuccessMessage)
                    return _successColor;
                else if (IdentifyModelResult == sCFailedMessage)
                    return _failedColor;
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns an empty string until GetParameters has loaded the drive's unit settings.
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
            get { return _dDumpingRate; }
            set
            {
                _dDumpingRate = value;
                OnPropertyChanged("DumpingRate");
            }
        }

        public double DumpingDownBoundary
        {
            get { return _dDumpingDownBoundary; }
            set
            {
                _dDumpingDownBoundary = value;
                OnPropertyChanged("DumpingDownBoundary");
            }
        }

        public double DumpingHighBoundary
        {
            get { return _dDumpingHighBoundary; }
            set
            {
                _dDumpingHighBoundary = value;
                OnPropertyChanged("DumpingHighBoundary");
            }
        }

        public double Bandwidth
        {
            get { return _dBandwidth; }
            set
            {
                _dBandwidth = value;
                OnPropertyChanged("Bandwidth");
            }
        }

        public double BandwidthDownBoundary
        {
            get { return _dBandwidthDownBoundary; }
            set
            {
                _dBandwidthDownBoundary = value;
                OnPropertyChanged("BandwidthDownBoundary");
                OnPropertyChanged("BandwidthBarEnabled");
            }
        }

        public double BandwidthHighBoundary
        {
            get { return _dBandwidthHighBoundary; }
            set
            {
                _dBandwidthHighBoundary = value;
                OnPropertyChanged("BandwidthHighBoundary");
                OnPropertyChanged("BandwidthBarEnabled");
            }
        }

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
        /// False when both bandwidth bounds are equal, for example if CONTLIB reports a range of 20
        /// to 20, so a slider has no span to move in. Both boundary setters raise this property for
        /// that reason.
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


        /// <summary>
        /// Only the two strings that createPlotTypes adds switch the charts; any other value leaves
        /// both visibilities as they were.
        /// </summary>
        public string PlotTypeDesign
        {
            get { return _plotTypeDesign; }
            set
            {
                _plotTypeDesign = value;
                OnPropertyChanged("PlotTypeDesign");
                if(value == "System Open Loop")
                {
                    OpenLoopVisibility = Visibility.Visible;
                    CloseLoopVisibility = Visibility.Collapsed;
                }
                else if(value == "System Close Loop")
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

        /// <summary>
        /// Visible only when both filter objects were found on the drive, since the enable flag and
        /// the cutoff frequency are edited together.
        /// </summary>
        public Visibility TorqueDemandLowPassFilterVisibility
        {
            get 
            {
                if (_torqueDemandLowPassFilterEnabledObject == null || _torqueDemandLowPassFilterCutoffFrecuencyObject == null)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }

        }

        #endregion

        #region INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Runs only when the navigation carries an ID. The drive name is also written to the
        /// shared CurrentDriveInfo, and the menu delegates let MCMenu trigger this view's
        /// GetParameters and SaveParameters.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string myDriveName = navigationContext.Parameters["ID"];

                _myMC = _mcManager.getOnlineMCByName(myDriveName);
                _mcManager.CurrentDriveInfo.Name = myDriveName;
                
                MCMenu.Instance.addGetParametersDelegate(new GetParametersDelegate(GetParameters));
                MCMenu.Instance.addSaveParametersDelegate(new SaveParametersDelegate(SaveParameters));

                // Registered here but never removed in OnNavigatedFrom, so the drive keeps this
                // delegate after the view is left.
                _myMC.addUpdateSettingDelegate(_updateSettingDelegate);

                // The toolbar goes up before GetParameters so the upload and download buttons are
                // present even if loading values reports an error.
                addToolbarIcons();
                GetParameters();
            }
        }

        /// <summary>
        /// When the drive is still connected and edits differ from the drive, shows the review
        /// window with only the changed values, whose save command may write them. Afterwards the
        /// edited values are always copied into the drive's local objects and ConfigSaver.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                if (!_myMC.ConnectionLost)
                {
                    if (AreNotSynchedValues())
                    {
                        // CreateSavingValues(true) lists only unsynchronised values, so the leave
                        // dialog shows just what would be lost.
                        SaveValuesReview vm = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);
                        _regionManager.Regions["MainRegion"].Context = vm;

                        LeaveSettingWindow saveWindow = new LeaveSettingWindow();
                        saveWindow.Header = "Values Review";
                        saveWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        saveWindow.Owner = Application.Current.MainWindow;
                        saveWindow.ResizeMode = ResizeMode.NoResize;
                        saveWindow.ShowDialog();
                    }
                    SaveParameters();
                }
            }
            catch (Exception e) { ShowError("Error found", e.Message); } //If connection was lost while trying to disconnect
            finally
            {
                removeToolbarIcons();

                MCMenu.Instance.addGetParametersDelegate(null);
                MCMenu.Instance.addSaveParametersDelegate(null);
            }
        }

        /// <summary>
        /// False makes the region discard this view model on navigation away; a new instance
        /// rebuilds state through GetParameters.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }

        #endregion

        #region Update Setting Values

        /// <summary>
        /// Called by the drive through _updateSettingDelegate; re-reads every value from the
        /// network without asking about unsaved edits.
        /// </summary>
        private void onUpdateSettingValues()
        {
            ReadNetworkValues();
        }

        #endregion

        #region Toolbar Button Commands

        public ICommand ToolbarEnableCommand { get; private set; }
        /// <summary>
        /// Decides the direction from the button's current text: the enable text requests
        /// OperationEnabled, the disable text requests SwitchOn. The text, image and tooltip are
        /// swapped only after setStateMachine returns without throwing.
        /// </summary>
        public void OnToolbarEnable(object arg)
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
                            _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                            button.setText(ResourceTexts.DisableMotorText);
                            button.setImage("../Resources/toolbar_disable.png");
                            button.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (button.Text == ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                            button.setText(ResourceTexts.EnableMotorText);
                            button.setImage("../Resources/toolbar_enable.png");
                            button.setToolTip(ResourceTexts.EnableMotorDescriptionText);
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
        /// Requests SwitchOnDisabled, then disables the reset button and re-enables the enable
        /// button. Nothing happens unless both toolbar buttons exist and a drive is set.
        /// </summary>
        public void OnFaultReset(object arg)
        {
            ToolbarButton buttonReset = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton buttonEnable = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if (buttonReset != null && buttonEnable != null && _myMC != null)
            {
                try
                {
                    _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                    buttonReset.IsEnabled = false;
                    buttonEnable.IsEnabled = true;
                }
                catch
                {
                    ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                }
            }
        }

        #endregion

        #region Data Upload/Download button commands

        public ICommand ReadValuesCommand { get; private set; }
        /// <summary>
        /// Asks before overwriting unsaved edits. Without edits it calls OnClosedRead with null
        /// arguments, which that handler treats as approval.
        /// </summary>
        public void OnReadValues(object arg)
        {
            if (AreNotSynchedValues())
            {
                string sHeader = "Upload from drive";
                string sText = "Actual modified values will be lost.\nContinue anyway?";

                UserInteractionWindow interactionWindow = new UserInteractionWindow(UserWindowType.YesNo, sHeader, sText);
                interactionWindow.Owner = Application.Current.MainWindow;
                interactionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                interactionWindow.Closed += new EventHandler<WindowClosedEventArgs>(OnClosedRead);
                interactionWindow.ShowDialog();
            }
            else
                OnClosedRead(null, null);
        }

        /// <summary>
        /// A null event argument means the read was not gated by a dialog; with a dialog only an
        /// explicit Yes (DialogResult true) reads.
        /// </summary>
        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // If read is approved...
            if (e != null && e.DialogResult == true)
            {
                ReadNetworkValues();
            }
            else if (e == null)
                ReadNetworkValues();
        }

        /// <summary>
        /// Reads each object with a confirmed network read, putting Value into the edited property
        /// and SyncValue into _settingsSynch, then refreshes the colour. An exception stops the
        /// remaining reads, but results gathered so far are still passed on for error printing and
        /// setControllerNetworkValues.
        /// </summary>
        private void ReadNetworkValues()
        {
            ObservableCollection<MCObjectIOResult> ioDataList = new ObservableCollection<MCObjectIOResult>();

            try
            {

                // Objects missing from the drive's dictionary are skipped silently and leave their
                // properties unchanged.
                MCObject object1 = _myMC.getObjectByIndex("0x2500", "0x01");
                if (object1 != null)
                {
                    MCObjectIOResult ioRes1 = _myMC.readMCObjectFromNetworkConfirmed(object1);
                    uint value1 = _dt.getNumericValueU32(ioRes1.Object.Value);
                    ProportionalGain = convertPropGainFromNative2User(value1.ToString());
                    uint sync1 = _dt.getNumericValueU32(ioRes1.Object.SyncValue);
                    _settingsSynch.ProportionalGain = convertPropGainFromNative2User(sync1.ToString());
                    OnPropertyChanged("ProportionalGainColor");
                    ioDataList.Add(ioRes1);
                }

                MCObject object2 = _myMC.getObjectByIndex("0x2500", "0x02");
                if (object2 != null)
                {
                    MCObjectIOResult ioRes2 = _myMC.readMCObjectFromNetworkConfirmed(object2);
                    uint value2 = _dt.getNumericValueU32(ioRes2.Object.Value);
                    IntegralGain = convertIntGainFromNative2User(value2.ToString());
                    uint sync2 = _dt.getNumericValueU32(ioRes2.Object.SyncValue);
                    _settingsSynch.IntegralGain = convertIntGainFromNative2User(sync2.ToString());
                    OnPropertyChanged("IntegralGainColor");
                    ioDataList.Add(ioRes2);
                }

                MCObject object3 = _myMC.getObjectByIndex("0x2500", "0x03");
                if (object3 != null)
                {
                    MCObjectIOResult ioRes3 = _myMC.readMCObjectFromNetworkConfirmed(object3);
                    uint value3 = _dt.getNumericValueU32(ioRes3.Object.Value);
                    DerivativeGain = convertDerGainFromNative2User(value3.ToString());
                    uint sync3 = _dt.getNumericValueU32(ioRes3.Object.SyncValue);
                    _settingsSynch.DerivativeGain = convertDerGainFromNative2User(sync3.ToString());
                    OnPropertyChanged("DerivativeGainColor");
                    ioDataList.Add(ioRes3);
                }
                
                MCObject object4 = _myMC.getObjectByIndex("0x2500", "0x04");
                if (object4 != null)
                {
                    MCObjectIOResult ioRes4 = _myMC.readMCObjectFromNetworkConfirmed(object4);
                    uint value4 = _dt.getNumericValueU32(ioRes4.Object.Value);
                    IntegralAWGain = convertIntAwFromNative2User(value4.ToString());
                    uint sync4 = _dt.getNumericValueU32(ioRes4.Object.SyncValue);
                    _settingsSynch.IntegralAWGain = convertIntAwFromNative2User(sync4.ToString());
                    OnPropertyChanged("IntegralAWGainColor");
                    ioDataList.Add(ioRes4);
                }

                MCObject object5 = _myMC.getObjectByIndex("0x2500", "0x05");
                if (object5 != null)
                {
                    MCObjectIOResult ioRes5 = _myMC.readMCObjectFromNetworkConfirmed(object5);
                    uint value5 = _dt.getNumericValueU32(ioRes5.Object.Value);
                    VelocityFFGain = convertAccFromNative2User(value5.ToString());
                    uint sync5 = _dt.getNumericValueU32(ioRes5.Object.SyncValue);
                    _settingsSynch.VelocityFFGain = convertAccFromNative2User(sync5.ToString());
                    OnPropertyChanged("VelocityFFGainColor");
                    ioDataList.Add(ioRes5);
                }

                MCObject object6 = _myMC.getObjectByIndex("0x2500", "0x06");
                if (object6 != null)
                {
                    MCObjectIOResult ioRes6 = _myMC.readMCObjectFromNetworkConfirmed(object6);
                    uint value6 = _dt.getNumericValueU32(ioRes6.Object.Value);
                    AccelerationFFGain = convertAccFromNative2User(value6.ToString());
                    uint sync6 = _dt.getNumericValueU32(ioRes6.Object.SyncValue);
                    _settingsSynch.AccelerationFFGain = convertAccFromNative2User(sync6.ToString());
                    OnPropertyChanged("AccelerationFFGainColor");
                    ioDataList.Add(ioRes6);
                }

                MCObject object7 = _myMC.getObjectByIndex("0x2500", "0x07");
                if (object7 != null)
                {
                    MCObjectIOResult ioRes7 = _myMC.readMCObjectFromNetworkConfirmed(object7);
                    uint value7 = _dt.getNumericValueU32(ioRes7.Object.Value);
                    // Passes through the IntegralLimit setter, so a drive value above 1000 is
                    // shown as "1000" with an error dialog, while the synchronised copy keeps the
                    // drive's number and the field shows as modified.
                    IntegralLimit = value7.ToString();
                    uint sync7 = _dt.getNumericValueU32(ioRes7.Object.SyncValue);
                    _settingsSynch.IntegralLimit = sync7.ToString();
                    OnPropertyChanged("IntegralLimitColor");
                    ioDataList.Add(ioRes7);
                }

                // Written into _settings directly so the filter warning is not shown; any nonzero
                // byte counts as enabled, for example 0x02 reads as true.
                if (_torqueDemandLowPassFilterEnabledObject != null)
                {
                    MCObjectIOResult ioRes8 = _myMC.readMCObjectFromNetworkConfirmed(_torqueDemandLowPassFilterEnabledObject);

                    byte value8 = _dt.getNumericValueU8(ioRes8.Object.Value);
                    if (value8 == 0)
                        _settings.IsFilterEnabled = false;
                    else
                        _settings.IsFilterEnabled = true;

                    byte sync8 = _dt.getNumericValueU8(ioRes8.Object.SyncValue);
                    if (sync8 == 0)
                        _settingsSynch.IsFilterEnabled = false;
                    else
                        _settingsSynch.IsFilterEnabled = true;
                    OnPropertyChanged("IsFilterEnabled");

                    ioDataList.Add(ioRes8);
                }

                if (_torqueDemandLowPassFilterCutoffFrecuencyObject != null)
                {
                    MCObjectIOResult ioRes9 = _myMC.readMCObjectFromNetworkConfirmed(_torqueDemandLowPassFilterCutoffFrecuencyObject);

                    ushort value9 = _dt.getNumericValueU16(ioRes9.Object.Value);
                    CutOffFrequency = value9.ToString();

                    ushort sync9 = _dt.getNumericValueU16(ioRes9.Object.SyncValue);
                    _settingsSynch.CutOffFrequency = sync9.ToString();

                    OnPropertyChanged("CutOffFrequencyColor");
                    ioDataList.Add(ioRes9);
                }

            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // The collected IO results are split into objects and errors; only failed entries are
            // printed, and all returned objects are handed back to the drive.
            ObservableCollection<MCObject> objSet = _myMC.getObjectsfromIOResult(ioDataList);
            ObservableCollection<MCObjectErrorInfo> errors = _myMC.getErrorsfromIOResult(ioDataList);
            if (errors.Count > 0)
                _myMC.printReadErrors(errors);

            _myMC.setControllerNetworkValues(objSet);
        }


        /// <summary>
        /// True when any of the seven values or the filter flag differs. The cutoff frequency
        /// counts only while the filter is enabled, so a changed frequency with the filter off is
        /// not reported.
        /// </summary>
        private bool AreNotSynchedValues()
        {
            if (_settingsSynch.AccelerationFFGain != _settings.AccelerationFFGain ||
                _settingsSynch.VelocityFFGain != _settings.VelocityFFGain ||
                _settingsSynch.ProportionalGain != _settings.ProportionalGain ||
                _settingsSynch.DerivativeGain != _settings.DerivativeGain ||
                _settingsSynch.IntegralGain != _settings.IntegralGain ||
                _settingsSynch.IntegralAWGain != _settings.IntegralAWGain ||
                _settingsSynch.IntegralLimit != _settings.IntegralLimit ||
                _settingsSynch.IsFilterEnabled != _settings.IsFilterEnabled)
                return true;

            if (IsFilterEnabled && _settingsSynch.CutOffFrequency != _settings.CutOffFrequency)
                return true;

            return false;
        }


        public ICommand ReviewValuesCommand { get; private set; }
        /// <summary>
        /// Shows every value with its drive and edited versions; CreateSavingValues(false) keeps
        /// unchanged entries too so the user can pick any of them.
        /// </summary>
        public void OnReviewValues(object arg)
        {
            SaveValuesReview vm = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);
            _regionManager.Regions["MainRegion"].Context = vm;

            Save2DriveReviewWindow reviewWindow = new Save2DriveReviewWindow();
            reviewWindow.Header = "Values Review";
            reviewWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            reviewWindow.Owner = Application.Current.MainWindow;
            reviewWindow.ResizeMode = ResizeMode.NoResize;
            reviewWindow.ShowDialog();
        }

        public ICommand SaveValuesCommand { get; private set; }
        /// <summary>
        /// The argument is a List&lt;object&gt; whose element 0 converts to the commit flag and
        /// element 1 is the ValueInfo collection from the review. A null argument does nothing.
        /// </summary>
        public void OnSaveValues(object arg)
        {
            if (arg != null)
            {
                List<object> objList = (List<object>)arg;
                bool bSave = Convert.ToBoolean(objList.ElementAt(0));
                ObservableCollection<ValueInfo> savingList = (ObservableCollection<ValueInfo>)objList.ElementAt(1);

                ObservableCollection<MCObjectIOResult> ioDataList = new ObservableCollection<MCObjectIOResult>();
                try
                {
                    // A value is written only when an entry with its name exists and is marked
                    // active in the review list; missing or inactive entries are left untouched on
                    // the drive.
                    ValueInfo valueInfo = savingList.FirstOrDefault(value => value.Name == sCProportionalGain);
                    if (valueInfo != null && valueInfo.IsActive)
                    {
                        MCObject object1 = _myMC.getObjectByIndex("0x2500", "0x01");
                        if (object1 != null)
                        {
                            // The edited string is converted to native form and written with
                            // confirmation; the returned SyncValue, not the edited text, becomes
                            // the new synchronised value, so a drive that adjusts the number
                            // leaves the field marked modified.
                            string values = convertPropGainFromUser2Native(ProportionalGain);
                            object1.Value = values;
                            MCObjectIOResult ioRes1 = _myMC.writeMCObjectToNetworkConfirmed(object1);
                            uint sync1 = _dt.getNumericValueU32(ioRes1.Object.SyncValue);

                            _settingsSynch.ProportionalGain = convertPropGainFromNative2User(sync1.ToString());
                            OnPropertyChanged("ProportionalGainColor");
                            ioDataList.Add(ioRes1);
                        }
                    }

                    ValueInfo valueInfo2 = savingList.FirstOrDefault(value => value.Name == sCIntegralGain);
                    if (valueInfo2 != null && valueInfo2.IsActive)
                    {
                        MCObject object2 = _myMC.getObjectByIndex("0x2500", "0x02");
                        if (object2 != null)
                        {
                            string values = convertIntGainFromUser2Native(IntegralGain);
                            object2.Value = values;
                            MCObjectIOResult ioRes2 = _myMC.writeMCObjectToNetworkConfirmed(object2);
                            uint sync2 = _dt.getNumericValueU32(ioRes2.Object.SyncValue);

                            _settingsSynch.IntegralGain = convertIntGainFromNative2User(sync2.ToString());
                            OnPropertyChanged("IntegralGainColor");
                            ioDataList.Add(ioRes2);
                        }
                    }

                    ValueInfo valueInfo3 = savingList.FirstOrDefault(value => value.Name == sCDerivativeGain);
                    if (valueInfo3 != null && valueInfo3.IsActive)
                    {
                        MCObject object3 = _myMC.getObjectByIndex("0x2500", "0x03");
                        if (object3 != null)
                        {
                            string values = convertDerGainFromUser2Native(DerivativeGain);
                            object3.Value = values;
                            MCObjectIOResult ioRes3 = _myMC.writeMCObjectToNetworkConfirmed(object3);
                            uint sync3 = _dt.getNumericValueU32(ioRes3.Object.SyncValue);

                            _settingsSynch.DerivativeGain = convertDerGainFromNative2User(sync3.ToString());
                            OnPropertyChanged("DerivativeGainColor");
                            ioDataList.Add(ioRes3);
                        }
                    }

                    ValueInfo valueInfo4 = savingList.FirstOrDefault(value => value.Name == sCIntegralAWGain);
                    if (valueInfo4 != null && valueInfo4.IsActive)
                    {
                        MCObject object4 = _myMC.getObjectByIndex("0x2500", "0x04");
                        if (object4 != null)
                        {
                            string values = convertIntAwFromUser2Native(IntegralAWGain);
                            object4.Value = values;
                            MCObjectIOResult ioRes4 = _myMC.writeMCObjectToNetworkConfirmed(object4);
                            uint sync4 = _dt.getNumericValueU32(ioRes4.Object.SyncValue);

                            _settingsSynch.IntegralAWGain = convertIntAwFromNative2User(sync4.ToString());
                            OnPropertyChanged("IntegralAWGainColor");
                            ioDataList.Add(ioRes4);
                        }
                    }

                    ValueInfo valueInfo5 = savingList.FirstOrDefault(value => value.Name == sCVelocityFFGain);
                    if (valueInfo5 != null && valueInfo5.IsActive)
                    {
                        MCObject object5 = _myMC.getObjectByIndex("0x2500", "0x05");
                        if (object5 != null)
                        {
                            string values = convertAccFromUser2Native(VelocityFFGain);
                            object5.Value = values;
                            MCObjectIOResult ioRes5 = _myMC.writeMCObjectToNetworkConfirmed(object5);
                            uint sync5 = _dt.getNumericValueU32(ioRes5.Object.SyncValue);

                            _settingsSynch.VelocityFFGain = convertAccFromNative2User(sync5.ToString());
                            OnPropertyChanged("VelocityFFGainColor");
                            ioDataList.Add(ioRes5);
                        }
                    }

                    ValueInfo valueInfo6 = savingList.FirstOrDefault(value => value.Name == sCAccelerationFFGain);
                    if (valueInfo6 != null && valueInfo6.IsActive)
                    {
                        MCObject object6 = _myMC.getObjectByIndex("0x2500", "0x06");
                        if (object6 != null)
                        {
                            string values = convertAccFromUser2Native(AccelerationFFGain);
                            object6.Value = values;
                            MCObjectIOResult ioRes6 = _myMC.writeMCObjectToNetworkConfirmed(object6);
                            uint sync6 = _dt.getNumericValueU32(ioRes6.Object.SyncValue);

                            _settingsSynch.AccelerationFFGain = convertAccFromNative2User(sync6.ToString());
                            OnPropertyChanged("AccelerationFFGainColor");
                            ioDataList.Add(ioRes6);
                        }
                    }

                    ValueInfo valueInfo7 = savingList.FirstOrDefault(value => value.Name == sCIntegralLimit);
                    if (valueInfo7 != null && valueInfo7.IsActive)
                    {
                        MCObject object7 = _myMC.getObjectByIndex("0x2500", "0x07");
                        if (object7 != null)
                        {
                            object7.Value = IntegralLimit;
                            MCObjectIOResult ioRes7 = _myMC.writeMCObjectToNetworkConfirmed(object7);
                            uint sync7 = _dt.getNumericValueU32(ioRes7.Object.SyncValue);

                            _settingsSynch.IntegralLimit = sync7.ToString();
                            OnPropertyChanged("IntegralLimitColor");
                            ioDataList.Add(ioRes7);
                        }
                    }

                    // The filter enable flag has no review entry and is written whenever the
                    // object exists, whatever the user selected, as "0x1" or "0x0".
                    if (_torqueDemandLowPassFilterEnabledObject != null)
                    {
                        if (IsFilterEnabled)
                            _torqueDemandLowPassFilterEnabledObject.Value = "0x1";
                        else
                            _torqueDemandLowPassFilterEnabledObject.Value = "0x0";

                        MCObjectIOResult ioRes8 = _myMC.writeMCObjectToNetworkConfirmed(_torqueDemandLowPassFilterEnabledObject);
                        _settingsSynch.IsFilterEnabled = _dt.getNumericValueU8(ioRes8.Object.SyncValue) != 0;
                        ioDataList.Add(ioRes8);
                    }

                    ValueInfo valueInfo8 = savingList.FirstOrDefault(value => value.Name == sCCutOffFrequency);
                    // The cutoff frequency is written only if its review entry is active, which
                    // CreateSavingValues offers only while the filter is enabled.
                    if (valueInfo8 != null && valueInfo8.IsActive && _torqueDemandLowPassFilterCutoffFrecuencyObject != null)                        
                    {
                        _torqueDemandLowPassFilterCutoffFrecuencyObject.Value = CutOffFrequency;
                        MCObjectIOResult ioRes9 = _myMC.writeMCObjectToNetworkConfirmed(_torqueDemandLowPassFilterCutoffFrecuencyObject);
                        ushort sync9 = _dt.getNumericValueU16(ioRes9.Object.SyncValue);

                        _settingsSynch.CutOffFrequency = sync9.ToString();
                        OnPropertyChanged("CutOffFrequencyColor");
                        ioDataList.Add(ioRes9);
                    }

                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }

                // Runs even after an exception, so writes completed before the failure are still
                // reported and stored on the drive object.
                ObservableCollection<MCObject> objSet = _myMC.getObjectsfromIOResult(ioDataList);
                ObservableCollection<MCObjectErrorInfo> errors = _myMC.getErrorsfromIOResult(ioDataList);
                if (errors.Count > 0)
                    _myMC.printWriteErrors(errors);
                _myMC.setControllerNetworkValues(objSet);

                //Save to drive
                if (bSave)
                {
                    try
                    {
                        // Commits only when the review asked to save; a commit failure is reported
                        // but the values already written stay on the drive.
                        _myMC.CommitParameters();
                    }
                    catch (Exception) 
                    {
                        ShowError("Save Values", "Unable to Commit Parameters to Drive");
                    }
                }
            }
        }


        public ICommand ModelizeCommand { get; private set; }
        /// <summary>
        /// The dialog is modal, so control returns here only after it closes; the flag set by
        /// OnClosedReadModellize then decides whether identification starts.
        /// </summary>
        public void OnModellize(object arg)
        {
            _bRunModellize = false;
            string sHeader = "Identify Model";
            string sText = "Motor will move during model identification process.\nContinue anyway?";

            UserInteractionWindow interactionWindow = new UserInteractionWindow(UserWindowType.YesNo, sHeader, sText);
            interactionWindow.Owner = Application.Current.MainWindow;
            interactionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            interactionWindow.Closed += new EventHandler<WindowClosedEventArgs>(OnClosedReadModellize);
            interactionWindow.ShowDialog();

            if (_bRunModellize)
                RunModelize();
        }

        /// <summary>
        /// Unlike OnClosedRead, e is always supplied here, and only an explicit Yes sets the flag.
        /// </summary>
        private void OnClosedReadModellize(object sender, WindowClosedEventArgs e)
        {
            // If Modellize is approved...
            if (e.DialogResult == true)
            {
                _bRunModellize = true;
            }
        }

        /// <summary>
        /// Starts the identification worker, then blocks in a modal loading window whose cancel
        /// button runs CancelModelizeCommand; WorkerModellizeCompleted closes that window.
        /// </summary>
        private void RunModelize()
        {
            try
            {
                if (!_bWorkerModellize.IsBusy)
                    _bWorkerModellize.RunWorkerAsync();

                _loadingWindowWithCancel = new LoadingViewWithCancelWindow("Calculating model...", this.CancelModelizeCommand);
                _loadingWindowWithCancel.Owner = Application.Current.MainWindow;
                _loadingWindowWithCancel.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindowWithCancel.ShowDialog();
            }
            catch (Exception exc)
            {
                ShowError("Error found", exc.Message);
            }
        }    

        /// <summary>
        /// Runs off the UI thread. It resets the model, identifies the plant, then asks CONTLIB for
        /// reachable bandwidth and damping ranges and clamps the requested values into them. Any
        /// non-success code is turned into an exception, so the failed message and error dialog are
        /// shown on the UI thread.
        /// </summary>
        void WorkerDoModellize(object sender, DoWorkEventArgs e)
        {
            // Starts at -1 so a failure before the identification call leaves a non-success code
            // for WorkerModellizeCompleted.
            int i32Result = -1;

            try
            {
                cCONTLIBBaseClass.Instance.contlibNET_Init(
                    _myMC.OnlineInfo.Device.Instance);

                // The model struct is cleared and given fresh lists before each run, so earlier
                // coefficients and captured data are not reused by CONTLIB.
                MotorModel.bModelType = false;
                MotorModel.dTs = 0;
                MotorModel.u16ZeroOrder = 0;
                MotorModel.u16PoleOrder = 0;
                MotorModel.dZeroCoeff = new List<double>();
                MotorModel.dPoleCoeff = new List<double>();
                MotorModel.u16TotalData = 0;
                MotorModel.dDemandData = new List<double>();
                MotorModel.dActualData = new List<double>();

                SysResolution.dPosResolution = 5;
                SysResolution.dVelResolution = 0;

                // The current level is cast to Int16 before becoming a double, so only its low 16
                // bits are kept; the default 100 is passed as 100.0.
                i32Result = cCONTLIBBaseClass.Instance.contlibNET_Tune_ModelizePlant(
                    _myMC.OnlineInfo.NodeID,
                    2,
                    250000,
                    (double)(Int16)_i32CurrentLevel,
                    ref MotorModel,
                    ref SysResolution);

                if (i32Result == (int)EReturnValue.RET_SUCESS)
                {
                    _tBoundary bReactiveBand;
                    _tBoundary bDamping;

                    bReactiveBand.Min = 0;
                    bReactiveBand.Max = 0;
                    bDamping.Min = 0;
                    bDamping.Max = 0;

                    // Boundaries are computed only after a successful identification, since they
                    // depend on the model just filled in.
                    i32Result = cCONTLIBBaseClass.Instance.contlibNET_Tune_CheckControllerBoundaries(
                        2,
                        ref MotorModel,
                        ref bReactiveBand,
                        ref bDamping);

                    if (i32Result == (int)EReturnValue.RET_SUCESS)
                    {

                        BandwidthDownBoundary = bReactiveBand.Min;
                        BandwidthHighBoundary = bReactiveBand.Max;

                        // Clamps the requested bandwidth into the new range; for example with a
                        // range of 10 to 80, a bandwidth of 5 becomes 10 and 50 is kept. Damping
                        // is clamped the same way below.
                        if (Bandwidth < BandwidthDownBoundary)
                            Bandwidth = BandwidthDownBoundary;
                        else if (Bandwidth > BandwidthHighBoundary)
                            Bandwidth = BandwidthHighBoundary;

                        DumpingDownBoundary = bDamping.Min;
                        DumpingHighBoundary = bDamping.Max;

                        if (DumpingRate < DumpingDownBoundary)
                            DumpingRate = DumpingDownBoundary;
                        else if (DumpingRate > DumpingHighBoundary)
                            DumpingRate = DumpingHighBoundary;

                        ModelizeDone = true;

                        // The result text is set through the dispatcher because it drives bound
                        // UI; the boundary and flag setters above are called directly from the
                        // worker thread.
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                        {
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
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    IdentifyModelResult = sCFailedMessage;
                    ShowError("Error found", "Error creating Model");
                }));
            }

            // Runs after both the success and the failure path, so the completed handler always
            // sees this run's code.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                _i32ModelizeResult = i32Result;
            }));


        }

        /// <summary>
        /// Closes the modal loading window so RunModelize can return, then queues the theoretical
        /// plot only when identification succeeded.
        /// </summary>
        void WorkerModellizeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingWindowWithCancel.OnClose(null);

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                if(_i32ModelizeResult == (int)EReturnValue.RET_SUCESS)
                    CalcTheoricCommand.Execute(null);
            }));            
        }


        public ICommand CancelModelizeCommand { get; private set; }
        /// <summary>
        /// Asks CONTLIB to stop the running identification; the worker then returns with whatever
        /// code the library gives and the completed handler closes the window.
        /// </summary>
        public void OnCancelModellize(object arg)
        {
            try
            {
                cCONTLIBBaseClass.Instance.conlibNET_StopModelling();
            }
            catch (Exception ex)
            {
                ShowError("Error", ex.Message);
            }

        }


        public ICommand CalcTheoricCommand { get; private set; }
        /// <summary>
        /// Starts the sweep and then blocks in a modal loading window that
        /// WorkerCalcTheoricCompleted closes through the loading view model.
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
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.Background = (Brush)new BrushConverter().ConvertFromString("#FF636363");
                _loadingWindow.ModalBackground = (Brush)new BrushConverter().ConvertFromString("#FFFF0000");
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);
                _loadingWindow.ShowDialog();

            }
            catch (Exception ex)
            {
                ShowError("Error", ex.Message);
            }
        }

        /// <summary>
        /// Samples the identified model's open loop Bode response at 20000 frequencies, building
        /// one magnitude channel and one phase channel. Any failed sample aborts the sweep with an
        /// error, leaving the plot collections cleared.
        /// </summary>
        void WorkerDoCalcTheoric(object sender, DoWorkEventArgs e)
        {
            int i;
            double dGainMagDouble;
            double dPhaseDouble;
            double dFrequencyDouble;
            int i32Result;

            try
            {

                // Existing collections may be bound to charts, so they are cleared on the UI
                // thread; a missing one is created here and announced by the PropertyChanged calls
                // at the end.
                if (_theoricalChannels1 == null)
                    _theoricalChannels1 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        _theoricalChannels1.Clear();
                    }));

                if (_theoricalChannels2 == null)
                    _theoricalChannels2 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        _theoricalChannels2.Clear();
                    }));

                LoopChannel channel1 = new LoopChannel(Brush1);
                LoopChannel channel2 = new LoopChannel(Brush2);

                int DivisionCount = 20000;

                dGainMagDouble = 0;
                dPhaseDouble = 0;
                dFrequencyDouble = 0;

                for (i = 0; i < DivisionCount; i++)
                {
                    // Frequencies run linearly from 0.01 up to just below 1000: i = 0 gives 0.01,
                    // i = 10000 gives 500.005, and i = 19999 gives about 999.95, a step of about
                    // 0.05.
                    dFrequencyDouble = ((double)i / (double)DivisionCount * 999.99) + 0.01;
                    i32Result = cCONTLIBBaseClass.Instance.contlibNET_OpenLoopBode(
                        ref MotorModel,
                        dFrequencyDouble,
                        ref dGainMagDouble,
                        ref dPhaseDouble);

                    if (i32Result == (int)EReturnValue.RET_SUCESS)
                    {
                        channel1.ChartPoints.Add(new LoopChartPoint(dFrequencyDouble, dGainMagDouble));
                        channel2.ChartPoints.Add(new LoopChartPoint(dFrequencyDouble, dPhaseDouble));
                    }
                    else
                        throw new Exception();
                }

                // Points are collected into local channels off the UI thread, then both channels
                // are added to the bound collections in a single dispatcher call.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    _theoricalChannels1.Add(channel1);
                    _theoricalChannels2.Add(channel2);
                }));

                OnPropertyChanged("TheoricalChannels1");
                OnPropertyChanged("TheoricalChannels2");

            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ShowError("Error found", "Error calculating Theoric Values");
                }));
            }
        }

        /// <summary>
        /// Clearing IsBusy and closing through the loading view model ends the modal wait in
        /// OnCalcTheoric.
        /// </summary>
        void WorkerCalcTheoricCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);
        }

        public ICommand CalcControllerCommand { get; private set; }
        /// <summary>
        /// Runs synchronously on the UI thread. It designs a controller from the identified model
        /// for the requested damping and bandwidth, stores it in ControllerModel, and applies the
        /// proposed object values through setValue. A non-success code becomes an error dialog and
        /// leaves CalcControllerDone as it was.
        /// </summary>
        public void OnCalcController(object arg)
        {
            try
            {
                double dDumpingRateDouble = _dDumpingRate;
                double dBandwidthDouble = _dBandwidth;
                // CONTLIB fills this list with index, subindex and value entries for the
                // controller it computed.
                List<_tObjValue> proposedValues = new List<_tObjValue>();

                int i32Result = cCONTLIBBaseClass.Instance.contlibNET_Tune_CalcController(
                    2,
                    ref MotorModel,
                    ref SysResolution,
                    ref ControllerModel,
                    dDumpingRateDouble,
                    dBandwidthDouble,
                    ref _dPhaseAchieved,
                    proposedValues);

                if (i32Result == (int)EReturnValue.RET_SUCESS)
                {
                    CalcControllerDone = true;

                    // Proposed values pass through the normal setters, so they show as modified
                    // until written to the drive, and IntegralLimit gets its 0 to 1000 clamp.
                    foreach (_tObjValue proposedValue in proposedValues)
                    {
                        setValue(proposedValue);
                    }
                }
                else
                    throw new Exception();
            }
            catch (Exception)
            {
                ShowError("Error found", "Error calculating controller");
            }
        }

        /// <summary>
        /// Maps an index and subindex pair to the matching property and stores the 64-bit value as
        /// text; pairs with no branch are ignored.
        /// </summary>
        private void setValue(_tObjValue proposedValue)
        {
            // Position Loop Settings
            if (proposedValue.u32Index == (uint)0x2500 && proposedValue.u8SubIndex == (byte)1)
            {
                ProportionalGain = proposedValue.i64Value.ToString();
            }
            else if (proposedValue.u32Index == (uint)0x2500 && proposedValue.u8SubIndex == (byte)2)
            {
                IntegralGain = proposedValue.i64Value.ToString();
            }
            else if (proposedValue.u32Index == (uint)0x2500 && proposedValue.u8SubIndex == (byte)3)
            {
                DerivativeGain = proposedValue.i64Value.ToString();
            }
            else if (proposedValue.u32Index == (uint)0x2500 && proposedValue.u8SubIndex == (byte)4)
            {
                IntegralAWGain = proposedValue.i64Value.ToString();
            }
            else if (proposedValue.u32Index == (uint)0x2500 && proposedValue.u8SubIndex == (byte)5)
            {
                VelocityFFGain = proposedValue.i64Value.ToString();
            }
            else if (proposedValue.u32Index == (uint)0x2500 && proposedValue.u8SubIndex == (byte)6)
            {
                AccelerationFFGain = proposedValue.i64Value.ToString();
            }
            else if (proposedValue.u32Index == (uint)0x2500 && proposedValue.u8SubIndex == (byte)7)
            {
                IntegralLimit = proposedValue.i64Value.ToString();
            }
            else if (proposedValue.u32Index == (uint)0x2501 && proposedValue.u8SubIndex == (byte)7)
            {
                IntegralLimit = proposedValue.i64Value.ToString();
            } 

        }


        public ICommand ShowDiagramCommand { get; private set; }
        public void OnShowDiagram(object arg)
        {
            ImageWindow imageWindow = new ImageWindow("../Resources/PositionLoop.png");
            imageWindow.Header = "Position Loop Diagram";
            imageWindow.Owner = Application.Current.MainWindow;
            imageWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            imageWindow.Width = 900;
            imageWindow.Height = 565; 
            imageWindow.ShowDialog();
        }

        public ICommand OpenLoopCommand { get; private set; }
        /// <summary>
        /// Like OnCalcTheoric but for the designed loop; it needs ControllerModel from
        /// OnCalcController or from saved state.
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
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.Background = (Brush)new BrushConverter().ConvertFromString("#FF636363");
                _loadingWindow.ModalBackground = (Brush)new BrushConverter().ConvertFromString("#FFFF0000");
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);
                _loadingWindow.ShowDialog();

            }
            catch (Exception ex)
            {
                ShowError("Error", ex.Message);
            }
        }

        /// <summary>
        /// Same sampling and marshalling as WorkerDoCalcTheoric, but each point comes from the open
        /// loop response of the model combined with the designed controller.
        /// </summary>
        void WorkerDoOpenLoop(object sender, DoWorkEventArgs e)
        {
            int i;
            double dGainMagDouble;
            double dPhaseDouble;
            double dFrequencyDouble;
            int i32Result;

            try
            {

                if (_openLoopChannels1 == null)
                    _openLoopChannels1 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        _openLoopChannels1.Clear();
                    }));

                if (_openLoopChannels2 == null)
                    _openLoopChannels2 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        _openLoopChannels2.Clear();
                    }));

                LoopChannel channel1 = new LoopChannel(Brush1);
                LoopChannel channel2 = new LoopChannel(Brush2);

                int DivisionCount = 20000;

                dGainMagDouble = 0;
                dPhaseDouble = 0;
                dFrequencyDouble = 0;

                for (i = 0; i < DivisionCount; i++)
                {
                    dFrequencyDouble = ((double)i / (double)DivisionCount * 999.99) + 0.01;
                    i32Result = cCONTLIBBaseClass.Instance.contlibNET_OpenLoopControllerBode(
                        2,
                        ref MotorModel,
                        ref ControllerModel,
                        dFrequencyDouble,
                        ref dGainMagDouble,
                        ref dPhaseDouble);

                    if (i32Result == (int)EReturnValue.RET_SUCESS)
                    {
                        channel1.ChartPoints.Add(new LoopChartPoint(dFrequencyDouble, dGainMagDouble));
                        channel2.ChartPoints.Add(new LoopChartPoint(dFrequencyDouble, dPhaseDouble));
                    }
                    else
                        throw new Exception();
                }

                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    _openLoopChannels1.Add(channel1);
                    _openLoopChannels2.Add(channel2);
                }));

                OnPropertyChanged("OpenLoopChannels1");
                OnPropertyChanged("OpenLoopChannels2");
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ShowError("Error found", "Error calculating Theoric Values");
                }));
            }
        }

        /// <summary>
        /// Closes the loading window opened by OnOpenLoop.
        /// </summary>
        void WorkerOpenLoopCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);
        }

        public ICommand CloseLoopCommand { get; private set; }
        /// <summary>
        /// Starts the close loop sweep and blocks in the same style of loading window as the open
        /// loop command.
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
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.Header = "Please wait";
                _loadingWindow.Background = (Brush)new BrushConverter().ConvertFromString("#FF636363");
                _loadingWindow.ModalBackground = (Brush)new BrushConverter().ConvertFromString("#FFFF0000");
                _loadingWindow.ResizeMode = ResizeMode.NoResize;
                _loadingWindow.CanMove = false;
                _loadingWindow.setDataContext(_loadingViewModel);
                _loadingWindow.ShowDialog();

            }
            catch (Exception ex)
            {
                ShowError("Error", ex.Message);
            }
        }

        /// <summary>
        /// Same as WorkerDoOpenLoop except each point comes from the close loop Bode response of
        /// model and controller.
        /// </summary>
        void WorkerDoCloseLoop(object sender, DoWorkEventArgs e)
        {
            int i;
            double dGainMagDouble;
            double dPhaseDouble;
            double dFrequencyDouble;
            int i32Result;

            try
            {

                if (_closeLoopChannels1 == null)
                    _closeLoopChannels1 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        _closeLoopChannels1.Clear();
                    }));

                if (_closeLoopChannels2 == null)
                    _closeLoopChannels2 = new ObservableCollection<LoopChannel>();
                else
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        _closeLoopChannels2.Clear();
                    }));

                LoopChannel channel1 = new LoopChannel(Brush1);
                LoopChannel channel2 = new LoopChannel(Brush2);

                int DivisionCount = 20000;

                dGainMagDouble = 0;
                dPhaseDouble = 0;
                dFrequencyDouble = 0;

                for (i = 0; i < DivisionCount; i++)
                {
                    dFrequencyDouble = ((double)i / (double)DivisionCount * 999.99) + 0.01;
                    i32Result = cCONTLIBBaseClass.Instance.contlibNET_CloseLoopBode(
                        2,
                        ref MotorModel,
                        ref ControllerModel,
                        dFrequencyDouble,
                        ref dGainMagDouble,
                        ref dPhaseDouble);

                    if (i32Result == (int)EReturnValue.RET_SUCESS)
                    {
                        channel1.ChartPoints.Add(new LoopChartPoint(dFrequencyDouble, dGainMagDouble));
                        channel2.ChartPoints.Add(new LoopChartPoint(dFrequencyDouble, dPhaseDouble));
                    }
                    else
                        throw new Exception();
                }

                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    _closeLoopChannels1.Add(channel1);
                    _closeLoopChannels2.Add(channel2);
                }));

                OnPropertyChanged("CloseLoopChannels1");
                OnPropertyChanged("CloseLoopChannels2");
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ShowError("Error found", "Error calculating Theoric Values");
                }));
            }
        }

        /// <summary>
        /// Closes the loading window opened by OnCloseLoop.
        /// </summary>
        void WorkerCloseLoopCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loadingViewModel.IsBusy = false;
            _loadingViewModel.OnClose(null);
        }

        public ICommand ExperimentalCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation first, because the actions in onCloseConfirmDialog stop motion and
        /// reset the scope.
        /// </summary>
        public void OnExperimentalCommand(object arg)
        {
            string sHeader = "Experimental tuning";
            string sText = "This will stop any motion and clear any scope.\nDo you want to continue?";


            UserInteractionWindow interactionWindow = new UserInteractionWindow(UserWindowType.YesNo, sHeader, sText);
            interactionWindow.Owner = Application.Current.MainWindow;
            interactionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            interactionWindow.Closed += new EventHandler<WindowClosedEventArgs>(onCloseConfirmDialog);
            interactionWindow.ShowDialog();


        }

        /// <summary>
        /// On Yes, opens the Scope and Motion windows for this drive, then starts the drive in
        /// position mode, stops the scope and switches it to monitoring mode, in that order.
        /// </summary>
        private void onCloseConfirmDialog(object sender, WindowClosedEventArgs e)
        {
            if (e.DialogResult == true)
            {
                NavigationManager.Models.WindowsManager manager = NavigationManager.Models.WindowsManager.Instance;
                manager.createWindow("Scope", _myMC.Name);
                manager.createWindow("Motion", _myMC.Name);
                manager.sendMotionCommand(MotionCommands.DRVSTART, _myMC.Name);
                manager.sendMotionCommand(MotionCommands.Position, _myMC.Name);
                manager.sendScopeCommand("Stop", _myMC.Name);
                manager.sendScopeCommand("MonitoringMode", _myMC.Name);
            }
        }

        #endregion

        #region Auxiliar Methods

        /// <summary>
        /// Loads values from the drive objects already held in memory, not from the network, then
        /// restores saved UI and tuning state. Each phase has its own try, so a failure loading
        /// values does not prevent restoring configuration.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                // _settings becomes the drive's shared position loop settings object, so later
                // edits change that object directly; SaveParameters assigns it back.
                _settings = _myMC.ConfigHelper.PositionLoopSettings;

                MCObject object1 = _myMC.getObjectByIndex("0x2500", "0x01");
                if (object1 != null)
                {
                    uint value1 = _dt.getNumericValueU32(object1.Value);
                    ProportionalGain = convertPropGainFromNative2User(value1.ToString());

                    uint sync1 = _dt.getNumericValueU32(object1.SyncValue);
                    _settingsSynch.ProportionalGain = convertPropGainFromNative2User(sync1.ToString());
                }

                MCObject object2 = _myMC.getObjectByIndex("0x2500", "0x02");
                if (object2 != null)
                {
                    uint value2 = _dt.getNumericValueU32(object2.Value);
                    IntegralGain = convertIntGainFromNative2User(value2.ToString());

                    uint sync2 = _dt.getNumericValueU32(object2.SyncValue);
                    _settingsSynch.IntegralGain = convertIntGainFromNative2User(sync2.ToString());
                }

                MCObject object3 = _myMC.getObjectByIndex("0x2500", "0x03");
                if (object3 != null)
                {
                    uint value3 = _dt.getNumericValueU32(object3.Value);
                    DerivativeGain = convertDerGainFromNative2User(value3.ToString());

                    uint sync3 = _dt.getNumericValueU32(object3.SyncValue);
                    _settingsSynch.DerivativeGain = convertDerGainFromNative2User(sync3.ToString());
                }

                MCObject object4 = _myMC.getObjectByIndex("0x2500", "0x04");
                if (object4 != null)
                {
                    uint value4 = _dt.getNumericValueU32(object4.Value);
                    IntegralAWGain = convertIntAwFromNative2User(value4.ToString());

                    uint sync4 = _dt.getNumericValueU32(object4.SyncValue);
                    _settingsSynch.IntegralAWGain = convertIntAwFromNative2User(sync4.ToString());
                }

                MCObject object5 = _myMC.getObjectByIndex("0x2500", "0x05");
                if (object5 != null)
                {
                    uint value5 = _dt.getNumericValueU32(object5.Value);
                    VelocityFFGain = convertAccFromNative2User(value5.ToString());

                    uint sync5 = _dt.getNumericValueU32(object5.SyncValue);
                    _settingsSynch.VelocityFFGain = convertAccFromNative2User(sync5.ToString());
                }

                MCObject object6 = _myMC.getObjectByIndex("0x2500", "0x06");
                if (object6 != null)
                {
                    uint value6 = _dt.getNumericValueU32(object6.Value);
                    AccelerationFFGain = convertAccFromNative2User(value6.ToString());

                    uint sync6 = _dt.getNumericValueU32(object6.SyncValue);
                    _settingsSynch.AccelerationFFGain = convertAccFromNative2User(sync6.ToString());
                }

                MCObject object7 = _myMC.getObjectByIndex("0x2500", "0x07");
                if (object7 != null)
                {
                    uint value7 = _dt.getNumericValueU32(object7.Value);
                    IntegralLimit = value7.ToString();

                    uint sync7 = _dt.getNumericValueU32(object7.SyncValue);
                    _settingsSynch.IntegralLimit = sync7.ToString();
                }

                // The filter objects are looked up on every load, so visibility and later reads
                // and writes follow the currently connected drive.
                _torqueDemandLowPassFilterEnabledObject = _myMC.getObjectByIndex("0x2504", "0x01");
                if (_torqueDemandLowPassFilterEnabledObject != null)
                {
                    byte value8 = _dt.getNumericValueU8(_torqueDemandLowPassFilterEnabledObject.Value);
                    if (value8 == 0)
                        _settings.IsFilterEnabled = false;
                    else
                        _settings.IsFilterEnabled = true;

                    byte sync8 = _dt.getNumericValueU8(_torqueDemandLowPassFilterEnabledObject.SyncValue);
                    if (sync8 == 0)
                        _settingsSynch.IsFilterEnabled = false;
                    else
                        _settingsSynch.IsFilterEnabled = true;
                    OnPropertyChanged("IsFilterEnabled");
                }

                _torqueDemandLowPassFilterCutoffFrecuencyObject = _myMC.getObjectByIndex("0x2504", "0x02");
                if (_torqueDemandLowPassFilterCutoffFrecuencyObject != null)
                {
                    ushort value9 = _dt.getNumericValueU16(_torqueDemandLowPassFilterCutoffFrecuencyObject.Value);
                    CutOffFrequency = value9.ToString();

                    ushort sync9 = _dt.getNumericValueU16(_torqueDemandLowPassFilterCutoffFrecuencyObject.SyncValue);
                    _settingsSynch.CutOffFrequency = sync9.ToString();
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", "Error reading values: " + ex.Message);
            }

            // Raised after the try so the filter controls and all colours refresh even when
            // loading stopped partway.
            OnPropertyChanged("TorqueDemandLowPassFilterVisibility");
            UpdateParametersColor();

            try
            {
                _units = _myMC.ConfigHelper.UnitsSettings;
                _myMC.UnitsConverter.updateParameterValues();

                // The selected pane key gates restoring all the scalar UI state. The casts assume
                // the types SaveParameters stored, so a missing entry of a value type throws and
                // stops the remaining restores.
                if (_myMC.ConfigSaver.getSavedObject(sCSelectedPaneKey) != null)
                {
                    SelectedPane = (string)_myMC.ConfigSaver.getSavedObject(sCSelectedPaneKey);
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

                // The model key gates the model and theoretical plots, and inside it the
                // controller key gates the design results, matching the nesting in SaveParameters.
                if (_myMC.ConfigSaver.getSavedObject(sCModelKey) != null)
                {
                    ModelizeDone = true;
                    MotorModel = (_tModel)_myMC.ConfigSaver.getSavedObject(sCModelKey);
                    SysResolution = (_tSystemRes)_myMC.ConfigSaver.getSavedObject(sCSystemResKey);
                    TheoricalChannels1 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCTheoricalChannel1Key);
                    TheoricalChannels2 = (ObservableCollection<LoopChannel>)_myMC.ConfigSaver.getSavedObject(sCTheoricalChannel2Key);
                    if (_myMC.ConfigSaver.getSavedObject(sCControllerKey) != null)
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
            catch (Exception ex)
            {
                ShowError("Error found", "Error reading configuration: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies edited values into the drive's local objects with setObjectValue, without network
        /// writes, then stores UI state and tuning results in ConfigSaver. Both blocks have their
        /// own try, so a failed value copy still lets the configuration be stored.
        /// </summary>
        private void SaveParameters()
        {

            try
            {
                _myMC.ConfigHelper.PositionLoopSettings = _settings;

                // Values go through the same user-to-native conversions used for network writes,
                // so both paths store the same form.
                string s1 = convertPropGainFromUser2Native(ProportionalGain);
                _myMC.setObjectValue("0x2500", "0x01", s1);

                string s2 = convertIntGainFromUser2Native(IntegralGain);
                _myMC.setObjectValue("0x2500", "0x02", s2);

                string s3 = convertDerGainFromUser2Native(DerivativeGain);
                _myMC.setObjectValue("0x2500", "0x03", s3);

                string s4 = convertIntAwFromUser2Native(IntegralAWGain);
                _myMC.setObjectValue("0x2500", "0x04", s4);

                string s5 = convertAccFromUser2Native(VelocityFFGain);
                _myMC.setObjectValue("0x2500", "0x05", s5);

                string s6 = convertAccFromUser2Native(AccelerationFFGain);
                _myMC.setObjectValue("0x2500", "0x06", s6);

                // The integral limit is stored as edited text with no conversion, matching the
                // read paths, which show the number as is.
                _myMC.setObjectValue("0x2500", "0x07", IntegralLimit);

                if (_torqueDemandLowPassFilterEnabledObject != null)
                {
                    if (IsFilterEnabled)
                        _myMC.setObjectValue(_torqueDemandLowPassFilterEnabledObject, "0x1");
                    else
                        _myMC.setObjectValue(_torqueDemandLowPassFilterEnabledObject, "0x0");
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

            // Scalar state is always stored; the model, resolution and theoretical plots only
            // after identification, and the controller with the loop plots only once a controller
            // was also computed.
            try
            {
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
            catch (Exception ex)
            {
                ShowError("Error found", "Error saving configuration: " + ex.Message);
            }
        }

        /// <summary>
        /// Raises every *Color property so the bindings re-evaluate after values or the
        /// synchronised copy changed in bulk.
        /// </summary>
        private void UpdateParametersColor()
        {
            OnPropertyChanged("ProportionalGainColor");
            OnPropertyChanged("IntegralGainColor");
            OnPropertyChanged("DerivativeGainColor");
            OnPropertyChanged("IntegralAWGainColor");
            OnPropertyChanged("VelocityFFGainColor");
            OnPropertyChanged("AccelerationFFGainColor");
            OnPropertyChanged("IntegralLimitColor");
            OnPropertyChanged("CutOffFrequencyColor");
        }

        /// <summary>
        /// Each conversion returns its argument unchanged; the read and write paths still call the
        /// matching pair for every gain.
        /// </summary>
        private string convertPropGainFromNative2User(string native_value)
        {
            return native_value;
        }

        private string convertIntGainFromNative2User(string native_value)
        {
            return native_value;
        }

        private string convertDerGainFromNative2User(string native_value)
        {
            return native_value;
        }

        private string convertIntAwFromNative2User(string native_value)
        {
            return native_value;
        }

        private string convertAccFromNative2User(string native_value)
        {
            return native_value;
        }

        private string convertPropGainFromUser2Native(string user_value)
        {
            return user_value;
        }
        private string convertIntGainFromUser2Native(string user_value)
        {
            return user_value;
        }
        private string convertDerGainFromUser2Native(string user_value)
        {
            return user_value;
        }
        private string convertIntAwFromUser2Native(string user_value)
        {
            return user_value;
        }
        private string convertAccFromUser2Native(string user_value)
        {
            return user_value;
        }


        /// <summary>
        /// Builds review entries as name, drive value, edited value, "-" and an in-sync flag. With
        /// bOnlyChanged, entries whose flag is true are removed, so an unedited view yields an
        /// empty list. The cutoff frequency is listed only when its object exists and the filter is
        /// enabled.
        /// </summary>
        private ObservableCollection<ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            ObservableCollection<ValueInfo> valuesList = new ObservableCollection<ValueInfo>();

            valuesList.Add(new ValueInfo(sCAccelerationFFGain, _settingsSynch.AccelerationFFGain, _settings.AccelerationFFGain, "-", _settingsSynch.AccelerationFFGain == _settings.AccelerationFFGain));
            valuesList.Add(new ValueInfo(sCVelocityFFGain, _settingsSynch.VelocityFFGain, _settings.VelocityFFGain, "-", _settingsSynch.VelocityFFGain == _settings.VelocityFFGain));
            valuesList.Add(new ValueInfo(sCProportionalGain, _settingsSynch.ProportionalGain, _settings.ProportionalGain, "-", _settingsSynch.ProportionalGain == _settings.ProportionalGain));
            valuesList.Add(new ValueInfo(sCDerivativeGain, _settingsSynch.DerivativeGain, _settings.DerivativeGain, "-", _settingsSynch.DerivativeGain == _settings.DerivativeGain));
            valuesList.Add(new ValueInfo(sCIntegralGain, _settingsSynch.IntegralGain, _settings.IntegralGain, "-", _settingsSynch.IntegralGain == _settings.IntegralGain));
            valuesList.Add(new ValueInfo(sCIntegralAWGain, _settingsSynch.IntegralAWGain, _settings.IntegralAWGain, "-", _settingsSynch.IntegralAWGain == _settings.IntegralAWGain));
            valuesList.Add(new ValueInfo(sCIntegralLimit, _settingsSynch.IntegralLimit, _settings.IntegralLimit, "-", _settingsSynch.IntegralLimit == _settings.IntegralLimit));

            if (_torqueDemandLowPassFilterCutoffFrecuencyObject != null && IsFilterEnabled)
                valuesList.Add(new ValueInfo(sCCutOffFrequency, _settingsSynch.CutOffFrequency, _settings.CutOffFrequency, "-", _settingsSynch.CutOffFrequency == _settings.CutOffFrequency));

            if (bOnlyChanged)
            {
                ObservableCollection<ValueInfo> listChanged = new ObservableCollection<ValueInfo>();
                foreach (ValueInfo valueInfo in valuesList)
                {
                    if (!valueInfo.IsSync)
                        listChanged.Add(valueInfo);
                }
                valuesList = listChanged;
            }

            return valuesList;
        }


        /// <summary>
        /// Finds the pane whose Name equals sPane and selects tab 0 for the modelling pane or 1 for
        /// the design pane. It needs LoopsPanes set by the view and a pane with that name present.
        /// </summary>
        private void setActivePane(string sPane)
        {
            RadPane targetPane = null;

            foreach (RadPane pane in LoopsPanes.Items)
            {
                if (pane.Name == sPane)
                {
                    targetPane = pane;
                    break;
                }
            }

            if (targetPane.Name == sCModellingPane)
                LoopsPanes.SelectedIndex = 0;
            else if (targetPane.Name == sCDesignPane)
                LoopsPanes.SelectedIndex = 1;
        }

        /// <summary>
        /// The modelling list has one entry, selected at once; the design list holds the two
        /// strings that the PlotTypeDesign setter recognises, and the close loop entry is selected.
        /// </summary>
        private void createPlotTypes()
        {
            _plotTypesModelling = new ObservableCollection<string>();
            _plotTypesModelling.Add("Identified Model");
            OnPropertyChanged("PlotTypesModelling");
            PlotTypeModelling = _plotTypesModelling.ElementAt(0);

            _plotTypesDesign = new ObservableCollection<string>();
            _plotTypesDesign.Add("System Open Loop");
            _plotTypesDesign.Add("System Close Loop");
            OnPropertyChanged("PlotTypesDesign");
            PlotTypeDesign = _plotTypesDesign.ElementAt(1);
        }

        /// <summary>
        /// Adds drive tool buttons, enable and fault reset buttons matching the drive state, and
        /// the upload and download buttons. Status updates are disabled while the lists change and
        /// re-enabled on every exit path.
        /// </summary>
        private void addToolbarIcons()
        {

            Toolbar.Instance.UpdateStatusEnabled = false;

            _upperToolbarItems = Toolbar.Instance.UpperItems;

            if (_upperToolbarItems == null)
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            // The copy is taken before any buttons are added, so removeToolbarIcons can restore
            // the toolbar as it was before this view.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);

            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();

            if (_myMC != null)
            {
                ToolbarButton button1 = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null);
                _upperToolbarItems.Add(button1);

                ToolbarButton button2 = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null);
                _upperToolbarItems.Add(button2);

                ToolbarButton button3 = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null);
                _upperToolbarItems.Add(button3);

                ToolbarButton button4 = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null);
                _upperToolbarItems.Add(button4);

                ToolbarSeparator buttonSep = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(buttonSep);

                // If the state cannot be read, the method returns after the tool buttons: no
                // enable, fault reset, upload or download buttons are added.
                EStateMachineStatusManaged state = EStateMachineStatusManaged.Unknown;
                try
                {
                    //Read current drive enable state
                    state = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return; //Cannot update state, aborting operation
                }
                try
                {
                    // The enable button starts in its enable form and is rebuilt in disable form
                    // when the drive is operation enabled. In Fault only fault reset is active,
                    // and in any other state only enable is active.
                    ToolbarButton button5;
                    ToolbarSeparator buttonSep2, buttonSep3;

                    button5 = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);
                    ToolbarButton button6 = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png", "Execute Fault Reset", FaultResetCommand);

                    //If enabled, change to disable
                    if (state == EStateMachineStatusManaged.OperationEnabled)
                    {
                        button5 = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                        button5.IsEnabled = true;
                        button6.IsEnabled = false;
                    }
                    else if (state == EStateMachineStatusManaged.Fault)
                    {
                        button5.IsEnabled = false;
                        button6.IsEnabled = true;
                    }
                    else
                    {
                        button5.IsEnabled = true;
                        button6.IsEnabled = false;
                    }

                    _upperToolbarItems.Add(button5);

                    buttonSep2 = new ToolbarSeparator("EnableSeparator");
                    _upperToolbarItems.Add(buttonSep2);

                    _upperToolbarItems.Add(button6);

                    buttonSep3 = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(buttonSep3);
                }
                catch (Exception)
                {
                }

                ToolbarButton button7 = new ToolbarButton("PositionLoopSaveButton", "Download 'Position Loop' Settings to Drive", "../Resources/download.png", "Save values to Drive", ReviewValuesCommand);
                ToolbarButton button8 = new ToolbarButton("PositionLoopLoadButton", "Upload 'Position Loop' Settings from Drive", "../Resources/upload.png", "Load values from Drive", ReadValuesCommand);

                // Upload is placed before download in the lower bar, which is then made visible.
                _lowerToolbarItems.Add(button8);
                _lowerToolbarItems.Add(button7);

                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// The shared upper list still holds this view's buttons, so it is cleared before the
        /// pre-navigation copy replaces it; the lower list is cleared and hidden.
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

        /// <summary>
        /// Dialogs are suppressed once the connection is lost, which keeps a disconnect from
        /// producing a chain of error windows; the call blocks until the user closes the dialog.
        /// </summary>
        public void ShowError(string sHeader, string sMessage)
        {
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow interactionWindow = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                interactionWindow.Owner = Application.Current.MainWindow;
                interactionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                interactionWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Same connection check and modal behaviour as ShowError, with a warning window instead.
        /// </summary>
        public void ShowWarning(string sHeader, string sMessage)
        {
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow interactionWindow = new UserInteractionWindow(UserWindowType.Warning, sHeader, sMessage);
                interactionWindow.Owner = Application.Current.MainWindow;
                interactionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                interactionWindow.ShowDialog();
            }
        }
		
		#endregion

    }
}
