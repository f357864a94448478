/*
 * Backs a WPF window that tunes the position, velocity and torque loop gains of one online motion
 * controller and runs test motions on it. The constructor picks the controller named by the
 * manager's current drive and detects whether it is a CAN node and whether it can run macros. It
 * subscribes to statusword and accumulator events, backs up the command source and operation mode,
 * creates the commands and background workers, and then loads loop, motion and homing values. Each
 * gain is kept twice, as the edited string and as a Synched copy of the last known drive value,
 * and its Color property compares the two. Setting MotionMode rebuilds visibility, status rows and
 * the trajectory chart, and setting Window calls onLoad, so the window is assigned after
 * construction.
 */
using COMMNETAPI;
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ViewModels;
using MCTools.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls.GridView;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using MCTools.Views;
using System.Xml.Serialization;
using Microsoft.Win32;


namespace MCTools.ViewModels
{
    public partial class MotionWindowViewModel : ViewModelBase
    {
        #region Constants

        private const byte bCHomeOnCurrentPosition = 35;

        /// <summary>
        /// Label texts for the profile parameters. They are plain strings, so any code that matches
        /// parameters by these texts must use exactly the same spelling.
        /// </summary>
        private const string sCProfileVelocity = "Profile Velocity";
        private const string sCProfileAcceleration = "Profile Acceleration";
        private const string sCProfileDeceleration = "Profile Deceleration";

        private const string sCTorqueSlope = "Torque Slope";

        private const string sCOscillationAmplitude = "Oscillation Amplitude";
        private const string sCOscillationFrequency = "Oscillation Frequency";

        private const string sCTargetVoltage = "Target Voltage";
        private const string sCTargetFrequency = "Target Frequency";

        /// <summary>
        /// Gain labels grouped per loop, in the same order as the position, velocity and torque
        /// field sections below.
        /// </summary>
        private const string sCPositionProportionalGain = "Position Proportional Gain";
        private const string sCPositionIntegralGain = "Position Integral Gain";
        private const string sCPositionDerivativeGain = "Position Derivative Gain";
        private const string sCPositionIntegralAWGain = "Position Integral AW Gain";
        private const string sCPositionVelocityFFGain = "Position Velocity FF Gain";
        private const string sCPositionAccelerationFFGain = "Position Acceleration FF Gain";
        private const string sCPositionIntegralLimit = "Position Integral Limit";

        private const string sCVelocityProportionalGain = "Velocity Proportional Gain";
        private const string sCVelocityIntegralGain = "Velocity Integral Gain";
        private const string sCVelocityDerivativeGain = "Velocity Derivative Gain";
        private const string sCVelocityIntegralAWGain = "Velocity Integral AW Gain";
        private const string sCVelocityAccelerationFFGain = "Velocity Acceleration FF Gain";
        private const string sCVelocityIntegralLimit = "Velocity Integral Limit";
        private const string sCVelocityCutOffFrequency = "Cut Off Frequency";
        private const string sCVelocityFilterEnabled = "Filter Enabled";

        private const string sCTorqueProportionalGain = "Torque Proportional Gain";
        private const string sCTorqueIntegralGain = "Torque Integral Gain";
        private const string sCTorqueConstantScaling = "Torque Constant Scaling";

        /// <summary>
        /// A bare file name with no folder part.
        /// </summary>
        private const string MOTION_SETTINGS_FILE_NAME = "SettingsMotion.txt";

        /// <summary>
        /// Object indexes and subindexes are kept as hex text, the same form the constructor passes
        /// to getObjectByIndex.
        /// </summary>
        private const string COMMUTATION_REGISTER_INDEX = "0x2305";
        private const string COMMUTATION_SENSOR_SUBINDEX = "0x01";
        /// <summary>
        /// Value of the commutation sensor object that the name marks as meaning no sensor is
        /// configured.
        /// </summary>
        private const byte NONE_COMMUTATION_SENSOR = 9;

        private const string MOTOR_TYPE_REGISTER_INDEX = "0x6402";
        private const string MOTOR_TYPE_SUBINDEX_VALUE = "0x00";

        /// <summary>
        /// The statusword object. The constructor subscribes StatusWordDelegate to it when the
        /// object exists on the controller.
        /// </summary>
        private const string STATUSWORD_REGISTER_INDEX = "0x6041";
        private const string STATUSWORD_REGISTER_SUBINDEX_VALUE = "0x00";

        /// <summary>
        /// Timing constants in milliseconds. The first two are named for waiting on statusword
        /// changes and for how often the CANopen statusword is requested.
        /// </summary>
        private const int ENOUGH_TIME_TO_RECEIVE_THE_NEXT_STATUSWORD_CHANGE_AFTER_INHIBIT_TIME = 150;//ms
        private const int CAN_OPEN_STATUSWORD_REQUEST_TIME = 10;//ms
        private const int OPEN_LOOP_POLLING_ms = 50;
        private const int BUS_VOLTAGE_OPEN_LOOP_POLLING_MAX_COUNTER_VALUE = 40;

        /// <summary>
        /// Statusword patterns named for the operation-enabled and fault states.
        /// </summary>
        private const ushort u16CStatusOperationEnabled = 0x27;
        private const ushort u16CStatusFault = 0x08;  

        /// <summary>
        /// Two window sizes: the full 920 by 800 layout and a smaller 600 by 400 one named for open
        /// loop. resizeWindowByMode is called on every mode change.
        /// </summary>
        private const double dCDefaultWindowWidth  = 920;
        private const double dCDefaultWindowHeight = 800;

        private const double dCOpenLoopWindowWidth  = 600;
        private const double dCOpenLoopWindowHeight = 400;

        #endregion

        #region Objects Variables

        /// <summary>
        /// Resolved once through the Common Service Locator and never replaced, hence readonly.
        /// </summary>
        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        /// <summary>
        /// The online controller this window serves. Nearly every member dereferences it without a
        /// null check, and the constructor itself uses it outside any try block, so it must be
        /// found by name.
        /// </summary>
        private MotionController _myMC;
        private DataTransformer _dt;
        private SettingsMotor _motor;
        private SettingsUnits _units;
        /// <summary>
        /// Kept in a field so that the exact delegate instance passed to addNameDelegate stays
        /// reachable after construction.
        /// </summary>
        private NameChangedDelegate _nameChangedDelegate;

        #endregion

        #region Live Variables

        private string _sWindowHeader;
        private RadWindow _window;
        private bool _bClosing;
        private bool _bModeChangedFromComand;

        /// <summary>
        /// Brushes shared by every Color property: _base when the edit equals the drive value,
        /// _modified otherwise.
        /// </summary>
        private SolidColorBrush _base;
        private SolidColorBrush _modified;

        /// <summary>
        /// _canUseMacros is the capability detected once from the drive. _isUsingMacros is the
        /// switch exposed as UseMacros, which starts equal to that capability.
        /// </summary>
        private bool _canUseMacros;
        private bool _isUsingMacros;
        private List<EDriveModesManaged> _supportedOperationModes;
        /// <summary>
        /// Raw text of the operation mode value read when the window opens.
        /// </summary>
        private string _sMotionModeBackup;
        private MotionMacroBackup _macroBackup;

        /// <summary>
        /// Command source object and the value it had on the drive when the window opened.
        /// </summary>
        private MCObject _commandSource_mcObj;
        private string _sCommandSourceBackup;
        /// <summary>
        /// Objects whose value changes are delivered through _macroEvHandler and _statusEvHandler.
        /// </summary>
        private MCObject Accum_mcObj;
        private MCObject Statusword_mcObj;
        #endregion

        #region PositionLoop
        // ****************************************************************************
        // Position Loop
        // ****************************************************************************

        private string _sPositionProportionalGain;
        private string _sPositionIntegralGain;
        private string _sPositionDerivativeGain;
        private string _sPositionIntegralAWGain;
        private string _sPositionVelocityFFGain;
        private string _sPositionAccelerationFFGain;
        private string _sPositionIntegralLimit;

        /// <summary>
        /// Values last known to be on the drive. The Color getters compare them with the edited
        /// strings by ordinal string equality, so "1" and "1.0" count as different.
        /// </summary>
        private string _sPositionProportionalGainSynched;
        private string _sPositionIntegralGainSynched;
        private string _sPositionDerivativeGainSynched;
        private string _sPositionIntegralAWGainSynched;
        private string _sPositionVelocityFFGainSynched;
        private string _sPositionAccelerationFFGainSynched;
        private string _sPositionIntegralLimitSynched;
        #endregion

        #region VelocityLoop
        // ****************************************************************************
        // Velocity Loop
        // ****************************************************************************

        private string _sVelocityProportionalGain;
        private string _sVelocityIntegralGain;
        private string _sVelocityDerivativeGain;
        private string _sVelocityIntegralAWGain;
        private string _sVelocityAccelerationFFGain;
        private string _sVelocityIntegralLimit;
        private string _sVelocityCutOffFrequency;
        /// <summary>
        /// The filter flag is a bool pair rather than strings, so its modified state is a plain
        /// true or false comparison.
        /// </summary>
        private bool _bVelocityFilterEnabled;

        private string _sVelocityProportionalGainSynched;
        private string _sVelocityIntegralGainSynched;
        private string _sVelocityDerivativeGainSynched;
        private string _sVelocityIntegralAWGainSynched;
        private string _sVelocityAccelerationFFGainSynched;
        private string _sVelocityIntegralLimitSynched;
        private string _sVelocityCutOffFrequencySynched;
        private bool _bVelocityFilterEnabledSynched;

        #endregion

        #region TorqueLoop
        // ****************************************************************************
        // Torque Loop
        // ****************************************************************************

        private string _sTorqueProportionalGain;
        /// <summary>
        /// Each torque gain has one displayed string, while the torque section further down holds
        /// two MCObjects per gain.
        /// </summary>
        private string _sTorqueIntegralGain;
        private string _sTorqueConstantScaling;

        /// <summary>
        /// Drive-side copies of the torque gains, used the same way as the position and velocity
        /// Synched fields.
        /// </summary>
        private string _sTorqueProportionalGainSynched;
        private string _sTorqueIntegralGainSynched;
        private string _sTorqueConstantScalingSynched;
        #endregion

        #region Macros
        // ***************************************************************************
        // Macros
        // ***************************************************************************

        private bool bMackupDone;
        #endregion

        #region Motion Modes Window

        #region Control Motion Modes

        /// <summary>
        /// Created once in the constructor.
        /// </summary>
        private MotionMacros _motionMacros;
        /// <summary>
        /// Backing field of MotionMode. It holds default(MotionModes) until the setter first runs.
        /// </summary>
        private MotionModes _eMotionMode;

        private ObservableCollection<MotionModes> _motionModeValues;

        /// <summary>
        /// Motion values are doubles, while their backups in the Declarations region are strings.
        /// </summary>
        private double _dProfileVelocity;
        private double _dProfileAcceleration;
        private double _dProfileDeceleration;

        private double _dTorqueSlope;

        private double _dInitialPosition;
        private double _dTargetPosition;
        private double _dTargetVelocity;
        private double _dTargetTorque;

        /// <summary>
        /// Initial-position choice. The UseMacros setter forces IsCurrentPosInitial to true every
        /// time it runs.
        /// </summary>
        private bool _bIsCurrentPosInitial;
        private bool _bIsCustomPosInitial;

        /// <summary>
        /// Flags for position mode options: relative or absolute target, back and forth motion, and
        /// cyclic repetition.
        /// </summary>
        private bool _isRelativePosition;
        private bool _isAbsolutePosition;
        private bool _isBackAndForward;
        private bool _isCyclic;
        private bool _cyclicEnabled;
        #endregion

        #region Oscillation

        private ObservableCollection<string> _oscillationModeValues;
        private string _oscillationMode;
        private double _oscillationAmplitude;
        /// <summary>
        /// A byte, so the frequency held here is limited to 0 through 255.
        /// </summary>
        private byte _oscillationFrequency;
        #endregion

        #region OpenLoop

        private bool _useOpenLoopVector;
        /// <summary>
        /// A short voltage holds -32768 through 32767 and an unsigned frequency 0 through 65535.
        /// Values outside these ranges cannot be stored here.
        /// </summary>
        private short _i16TargetVoltage;
        private ushort _u16TargetFrequency;
        #endregion
        #endregion

        #region Configurable Loops

        /// <summary>
        /// Loop configuration flags named for the motor type and the commutation sensor.
        /// </summary>
        private bool _isBrushlessMotorType;
        private bool _isCommutationSensorConfigured;
        
        #endregion

        #region Motion Modes Workers

        /// <summary>
        /// Completion options for a motion: wait for target reached, or wait a fixed time. The
        /// UseMacros setter forces WaitTargetReached to true.
        /// </summary>
        private bool _bWaitTargetReached;
        private bool _bWaitTime;
        private int _i32TargetTime;

        /// <summary>
        /// Pause values for the back and forth and cyclic options, held as ints.
        /// </summary>
        private int _sleepGoBack;
        private int _sleepCycles;
        #endregion

        #region Homing Window

        #region MotionController Limits

        /// <summary>
        /// Limit objects of the controller and the limits cached from them as doubles.
        /// </summary>
        private MCObject _MaxSpeedObject, _MaxProfVelocityObject, _MaxAccelerationObject, _MaxDecelerationObject, _MaxPositionObject, _MinPositionObject;
        private double _dMaxVelocityLimit;
        private double _dMaxAccelerationLimit;
        private double _dMaxDecelerationLimit;
        private double _dMinPositionLimit;
        private double _dMaxPositionLimit;
        #endregion

        #region Control Homing

        /// <summary>
        /// Homing settings, the image path and the visibility of method-specific fields.
        /// </summary>
        private SettingsHoming _homing;
        private string _homingImage;
        private Visibility _methodSpecificVisibility;
        private Visibility _torqueLimitVisibility;
        private Visibility _speedSwitchSearchVisibility;
        private Visibility _speedIndexSearchVisibility;

        /// <summary>
        /// Homing objects on the drive, including rated torque, kept next to the torque limit they
        /// are named with.
        /// </summary>
        private MCObject _homing_method;
        private MCObject _homing_acceleration;
        private MCObject _home_offset;
        private MCObject _homing_timeout;
        private MCObject _torque_limit;
        private MCObject _speed_switch_search;
        private MCObject _speed_index_search;
        private MCObject _motor_rated_torque;
        #endregion

        #region LiveStatus

        /// <summary>
        /// Live readings. Position is kept as a double, while velocity and torque are kept as
        /// display strings.
        /// </summary>
        private double _dActualPosition;
        private string _sActualVelocity;
        private string _sActualTorque;

        /// <summary>
        /// Status rows. createMotionStatusValues is called with the new mode on every MotionMode
        /// change.
        /// </summary>
        private ObservableCollection<MotionStatusInfo> _statusValues;
        #endregion
        #endregion

        #region MotionWindowVisibility

        /// <summary>
        /// Backing fields for section visibility bound by the view, switched by setFieldsVisibility
        /// and the MotionMode setter.
        /// </summary>
        private bool _bIsLoopsPosition;

        private Visibility _loopConfigTitleVisible;

		private Visibility _motionConfigButtonVisible;
        private Visibility _chartVisible;

        private Visibility _statusTableVisible;

        private Visibility _isPosition;
        private Visibility _isVelocity;
        private Visibility _isTorque;
        private Visibility _isHoming;
        private Visibility _isOscillation;
        private Visibility _isOpenLoop;
        private Visibility _isLoopsPosition;
        private Visibility _isLoopsVelocity;

        private Visibility _actualPositionVisibility;
        private Visibility _actualVelocityVisibility;
        private Visibility _actualTorqueVisibility;

        /// <summary>
        /// Enable states and visibility of the start, stop and go home buttons.
        /// </summary>
        private bool _startMotionEnabled;
        private bool _stopMotionEnabled;
        private bool _goHomeBtnEnabled;

        private Visibility _startButtonVisible;
        private Visibility _stopButtonVisible;
        #endregion

        #region MotionWindowChart

        /// <summary>
        /// Chart model. The axis and channels are created in the constructor before any mode is
        /// set, because the MotionMode setter reinitializes the chart.
        /// </summary>
        private TrajectoryAxis _trajectoryAxis;
        private ObservableCollection<TrajectoryChannel> _channels;
        private TrajectoryChannel _channelPosition;
        private TrajectoryChannel _channelVelocity;

        /// <summary>
        /// Set to "Time (s)" by the constructor.
        /// </summary>
        private string _sTimeLegend;
        #endregion

        #region Workers

        // ***************************************************************************
        // Workers
        // ***************************************************************************
        private BackgroundWorker _bWorkerMacros;
        /// <summary>
        /// One worker per long drive operation. Each one is wired once in the constructor with
        /// cancellation support. Because the workers are started from the WPF dispatcher thread,
        /// RunWorkerCompleted runs back on the UI thread.
        /// </summary>
        private BackgroundWorker _bWorkerRestoreBackup;
        private BackgroundWorker _bWorkerMotion;
        private BackgroundWorker _bWorkerMotionWithMacros;
        private BackgroundWorker _bWorkerTrajectoryCalc;
        private BackgroundWorker _bWorkerHoming;
        private BackgroundWorker _bWorkerGoHome;
        private BackgroundWorker _bWorkerOpenLoop;
        private BackgroundWorker _bWorkerCANopenStatuswordPolling;

        /// <summary>
        /// Stored so that the same delegate instances registered through addEventReaderDelegate
        /// stay reachable.
        /// </summary>
        private cCOMMNETAPINode.NodeEventHandlerDelegate _statusEvHandler;
        private cCOMMNETAPINode.NodeEventHandlerDelegate _macroEvHandler;

        #endregion

        #region CANopenStatusword
        /// <summary>
        /// Flags named for statusword bits. _isCANNode is decided once in the constructor from the
        /// node type.
        /// </summary>
        private bool _targetReached;
        private bool _setpointAck;
        private bool _followingError;
        private bool _speed;
        private bool _homingAttained;
        private bool _homingError;
        private bool _isCANNode;
        #endregion

        /// <summary>
        /// Window geometry. Left and top are nullable, so an unset position is distinguishable from
        /// zero.
        /// </summary>
        private double _windowWidth;
        private double _windowHeight;
        private double? _windowLeft;
        private double? _windowTop;
        private WindowState _windowState;

        /// <summary>
        /// Any init step can set bErrorFound, and the constructor throws once all init calls have
        /// run. bWindowStarted becomes true only when the constructor completes.
        /// </summary>
        private bool bErrorFound;
        private bool bWindowStarted;

        private UpdateTooltipsDelegate _updateTooltipsDelegate;
        private DisableTooltipsDelegate _disableTooltipsDelegate;

        /// <summary>
        /// bIsFault reflects the controller state read once in the constructor. It stays false if
        /// that read throws.
        /// </summary>
        private bool bMovementStarted;
        private bool bIsFault;

        #region Properties

        /// <summary>
        /// Progress view models named for the macro download and backup restore.
        /// </summary>
        private LoadingViewModel vmDownload;
        private LoadingViewModel vmRestoreBackup;

        private bool bOpenLoopStarted;

        #region PositionLoop Object

        /// Position Controller Values
        private MCObject pos_proportional_gain;
        /// <summary>
        /// Drive objects behind the position gain strings.
        /// </summary>
        private MCObject pos_integral_gain;
        private MCObject pos_derivative_gain;
        private MCObject pos_integral_aw;
        private MCObject pos_velocity_ff;
        private MCObject pos_acceleration_ff;
        private MCObject pos_integral_limit;
        #endregion

        #region VelocityLoop Objects
        /// Velocity Controller Values
        private MCObject vel_proportional_gain;
        /// <summary>
        /// Drive objects behind the velocity gain, cutoff frequency and filter values.
        /// </summary>
        private MCObject vel_integral_gain;
        private MCObject vel_derivative_gain;
        private MCObject vel_integral_aw;
        private MCObject acceleration_ff;
        private MCObject vel_integral_limit;
        private MCObject cutoff_freq;
        private MCObject enable_filter;
        #endregion

        #region TorqueLoop Objects
        /// Torque Controller Values
        private MCObject tq_proportional_loop;
        /// <summary>
        /// Torque gains map to two objects each, with the second one suffixed 2.
        /// </summary>
        private MCObject tq_proportional_loop2;
        private MCObject tq_integral_loop;
        private MCObject tq_integral_loop2;
        private MCObject constant_scaling;
        private MCObject constant_scaling2;
        #endregion

        #region MotionWindow Objects
        /// Motion Mode Values
        private MCObject mcObj_profileVelocity;
        /// <summary>
        /// Drive objects behind the profile, torque slope, oscillation and open loop values.
        /// </summary>
        private MCObject mcObj_profileAcceleration;
        private MCObject mcObj_profileDeceleration;
        private MCObject mcObj_torqueSlope;
        private MCObject mcObj_oscillationAmplitude;
        private MCObject mcObj_oscillationFrequency;
        private MCObject mcObj_targetVoltage;
        private MCObject mcObj_targetFrequency;
        #endregion

        #region LiveStatus
        // **************************************************************************
        // Live Status
        // **************************************************************************

        private MCObject actual_position;
        /// <summary>
        /// Objects read for the live velocity and torque displays.
        /// </summary>
        private MCObject actual_velocity;
        private MCObject mcObj_actualTorque;
        #endregion

        #endregion

        #region Declarations

        /// MotionWindow Properties Stuff
        private string sProfileVelocityBackup;
        /// <summary>
        /// Text backups of the motion parameters, kept as strings like the drive object values.
        /// </summary>
        private string sProfileAccelerationBackup;
        private string sProfileDecelerationBackup;
        private string sTorqueSlopeBackup;

        private string sOscillationAmplitudeBackup;
        private string sOscillationFrequencyBackup;

        private string sTargetVoltageBackup;
        private string sTargetFrequencyBackup;

        /// <summary>
        /// Flag named for cancelling a close request.
        /// </summary>
        private bool bCancelClose;

        /// <summary>
        /// Value list bound to the restore step, handled by the apply and cancel restore commands.
        /// </summary>
        private ObservableCollection<ValueInfo> _restoreValues;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for MotionWindow
        /// </summary>
        public MotionWindowViewModel()
        {
            // Create Region Manager
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // The manager singleton. Its CurrentDriveInfo names the controller this window is
            // opened for.
            _mcManager = MCManagerClass.Instance;

            // ******************************************************************
            // Create Data Transformmer
            // ******************************************************************
            _dt = new DataTransformer();

            // The window starts in the not-closing state.
            _bClosing = false;

            // Update Statusbar with changes in Drive Manager
            Statusbar.Instance.PropertyChanged -= StatusBar_PropertyChanged;
            // The preceding -= only removes this instance's own handler, so re-running this pair
            // never leaves a double subscription for the same view model.
            Statusbar.Instance.PropertyChanged += StatusBar_PropertyChanged;
            // ******************************************************************

            // *************************************************************************
            // Name Changed Delegate
            // *************************************************************************
            string sName = _mcManager.CurrentDriveInfo.Name;
            // Looked up by the current drive name. Everything that follows relies on a match being
            // found.
            _myMC = _mcManager.getOnlineMCByName(sName);

            // Called with an empty old name before the delegate is registered, so the window gets
            // the same name handling a later rename would trigger.
            onDriveNameChanged("", sName);

            // Here we check the kind of MotionController we are using
            try
            {
                // Uses the first channel of the device. Any exception, such as no channel or an
                // unknown node ID, is treated as not a CAN node.
                ENodeTypeManaged type = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).NodeTypeGet();

                if (type == ENodeTypeManaged.CAN)
                {
                    _isCANNode = true;
                }
                else
                {
                    _isCANNode = false;
                }
            }
            catch
            {
                _isCANNode = false;
            }


            // Here we check if our motion controller supports macros: whether it has non volatile memory
            try
            {
                // Macros are possible only when the drive reports non-volatile memory. Any failure
                // while asking counts as no macro support.
                _canUseMacros = _myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).cDriveCapabilities.HasNonVolatileMemory;
            }
            catch
            {
                _canUseMacros = false;
            }

            // Goes through the property, so its side effects also apply here: IsCurrentPosInitial
            // and WaitTargetReached become true.
            UseMacros = _canUseMacros;

            // Tells the controller that a motion window is open for it.
            _myMC.MotionWindowOpen = true;

            _nameChangedDelegate = new NameChangedDelegate(onDriveNameChanged);
            // Registered after the initial name call, so renames from now on reach
            // onDriveNameChanged.
            _myMC.addNameDelegate(_nameChangedDelegate);

            // The object is looked up with the commutation subindex text. When it is missing, no
            // accumulator handler is created or registered.
            Accum_mcObj = _myMC.getObjectByIndex("0x2c00", COMMUTATION_SENSOR_SUBINDEX);

            if (Accum_mcObj != null)
            {
                _macroEvHandler = new cCOMMNETAPINode.NodeEventHandlerDelegate(MacroAccumDelegate);

                _myMC.addEventReaderDelegate(Accum_mcObj, _macroEvHandler);
            }

            //*****************************************************************
            // Here we get access to the statusword register and add an event handler such that we
            // could like it.
            Statusword_mcObj = _myMC.getObjectByIndex(STATUSWORD_REGISTER_INDEX, STATUSWORD_REGISTER_SUBINDEX_VALUE);

            // Without this object no statusword events arrive, and _statusEvHandler stays null.
            if (Statusword_mcObj != null)
            {
                _statusEvHandler = new cCOMMNETAPINode.NodeEventHandlerDelegate(StatusWordDelegate);
                _myMC.addEventReaderDelegate(Statusword_mcObj, _statusEvHandler);
            }
            //*****************************************************************

            // Commands of the Trajectory Axis attached to the Drive
            CreateTrajectoryCommand = new DelegateCommand<object>(OnCreateTrajectory);

            // None of these commands has a canExecute predicate, so the view can always invoke
            // them. Enabling is left to the bound enable properties.
            UpdateLoopValuesCommand = new DelegateCommand<object>(OnUpdateLoopValues);
            RefreshLoopValuesCommand = new DelegateCommand<object>(OnRefreshLoopValues);

            UpdateMotionValuesCommand = new DelegateCommand<object>(OnUpdateMotionValues);

            ApplyRestoreValuesCommand = new DelegateCommand<object>(OnApplyRestoreValues);
            CancelRestoreValuesCommand = new DelegateCommand<object>(OnCancelRestoreValues);

            StartMotionCommand = new DelegateCommand<object>(OnStartMotion);
            StopMotionCommand = new DelegateCommand<object>(OnStopMotion);
            GoHomeCommand = new DelegateCommand<object>(OnGoHome);
            CloseCommand = new DelegateCommand<object>(OnClose);
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);

            // Gives the controller a way to close this window through the same OnClose path the
            // view uses.
            _myMC.MotionCloseCommand = CloseCommand;

            // Each worker is created and wired once, before the init calls below run.
            _bWorkerMacros = new BackgroundWorker();
            _bWorkerMacros.DoWork += new DoWorkEventHandler(MacroDownloadWorkerDoWork);
            _bWorkerMacros.WorkerSupportsCancellation = true;
            _bWorkerMacros.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MacroDownloadWorkCompleted);

            _bWorkerRestoreBackup = new BackgroundWorker();
            _bWorkerRestoreBackup.DoWork += new DoWorkEventHandler(MacroRestoreBackupWorkerDoWork);
            _bWorkerRestoreBackup.WorkerSupportsCancellation = true;
            _bWorkerRestoreBackup.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MacroRestoreBackupWorkCompleted);

            _bWorkerMotion = new BackgroundWorker();
            _bWorkerMotion.DoWork += new DoWorkEventHandler(WorkerMotionDoWork);
            _bWorkerMotion.WorkerSupportsCancellation = true;
            _bWorkerMotion.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerMotionWorkCompleted);

            _bWorkerMotionWithMacros = new BackgroundWorker();
            _bWorkerMotionWithMacros.DoWork += new DoWorkEventHandler(WorkerMotionWithMacrosDoWork);
            _bWorkerMotionWithMacros.WorkerSupportsCancellation = true;
            _bWorkerMotionWithMacros.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerMotionWithMacrosWorkCompleted);

            _bWorkerTrajectoryCalc = new BackgroundWorker();
            _bWorkerTrajectoryCalc.DoWork += new DoWorkEventHandler(WorkerTrajectoryCalcDoWork);
            _bWorkerTrajectoryCalc.WorkerSupportsCancellation = true;
            _bWorkerTrajectoryCalc.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerTrajectoryCalcWorkCompleted);

            _bWorkerHoming = new BackgroundWorker();
            _bWorkerHoming.DoWork += new DoWorkEventHandler(HomingWorkerDoWork);
            _bWorkerHoming.WorkerSupportsCancellation = true;
            _bWorkerHoming.RunWorkerCompleted += new RunWorkerCompletedEventHandler(HomingWorkerWorkCompleted);

            _bWorkerGoHome = new BackgroundWorker();
            _bWorkerGoHome.DoWork += new DoWorkEventHandler(GoHomeWorkerDoWork);
            _bWorkerGoHome.WorkerSupportsCancellation = true;
            _bWorkerGoHome.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GoHomeWorkerWorkCompleted);

            _bWorkerCANopenStatuswordPolling = new BackgroundWorker();
            _bWorkerCANopenStatuswordPolling.DoWork += new DoWorkEventHandler(WorkerCANopenStatuswordPollingDoWork);
            _bWorkerCANopenStatuswordPolling.WorkerSupportsCancellation = true;
            _bWorkerCANopenStatuswordPolling.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCANopenStatuswordPollingWorkCompleted);

            _bWorkerOpenLoop = new BackgroundWorker();
            _bWorkerOpenLoop.DoWork += new DoWorkEventHandler(WorkerOpenLoopDoWork);
            _bWorkerOpenLoop.WorkerSupportsCancellation = true;
            _bWorkerOpenLoop.RunWorkerCompleted+=new RunWorkerCompletedEventHandler(WorkerOpenLoopWorkCompleted);

            // Created before initAllValues fills the gain properties, whose setters raise the
            // Color properties that return these brushes.
            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);

            // init motion stuffs vars
            createMotionModeValueList();

            _motionMacros = new MotionMacros();

            // The chart must exist before MotionMode is first set, because that setter calls
            // InitTrajectoryChart and runs CreateTrajectoryCommand.
            _trajectoryAxis = new TrajectoryAxis();
            createTrajectoryChannels();

            TimeLegend = "Time (s)";

            // Cleared at start. Its name marks a mode change that came from a command rather than
            // from the view.
            _bModeChangedFromComand = false;

            #region CommandSource

            // *************************************************************************
            // Here we save the Original Value of Command Source in case it's necessary restore it
            // later.
            // *************************************************************************
            _commandSource_mcObj = _myMC.getObjectByIndex("0x2430", "0x00");

            // Read from the network once, so the backup holds the drive value at open time rather
            // than a cached value. If the object is missing, the backup stays null.
            if (_commandSource_mcObj != null)
            {
                _commandSource_mcObj = _myMC.readMCObjectFromNetwork(_commandSource_mcObj);
                _sCommandSourceBackup = _commandSource_mcObj.Value;
            }
            // *************************************************************************
            #endregion

            // Checking if Motion Controller is in Fault to sent the Reset Fault command.
            try
            {
                // Any exception here is swallowed, and bIsFault keeps its default of false.
                EStateMachineStatusManaged state = _myMC.getCurrentState();

                if (state == EStateMachineStatusManaged.Fault)
                {
                    bIsFault = true;
                }
                else
                {
                    bIsFault = false;
                }
            }
            catch (Exception e)
            {
            }

            if (_canUseMacros == true)
            {
                // Runs only on drives with macro support, before the values below are read.
                stopMacroExecution("0");
            }

            // Cleared before any motion runs.
            bMackupDone = false; 

            // Dereferenced with no null check, so the operation mode object must exist on the
            // controller.
            _sMotionModeBackup = _myMC.getObjectByIndex("0x6060", "0x00").Value;

            // Loads loop and motion values first, then homing values, then homing button states.
            // Any of these steps may set bErrorFound.
            initAllValues();
            initHomingValues();
            initButtonsHoming();

            // If Any error found, the DriveManager window is closed.
            if (bErrorFound)
            {
                // Construction fails, and the exception reaches the code that creates the view
                // model. The subscriptions made above are not removed here.
                throw new Exception("Error accessing Drive macros");
            }

            // Set last, so it is true only for a fully built instance.
            bWindowStarted = true;
        }
        #endregion

        #region Proeprties
        /// <summary>
        /// Every assignment calls onLoad, including reassigning the same window or assigning null.
        /// </summary>
        public RadWindow Window
        {
            get { return _window; }
            set
            {
                _window = value;

                OnPropertyChanged("Window");

                onLoad();
            }
        }

        public bool UseMacros
        {
            get
            {
                return _isUsingMacros;
            }
            set
            {
                // Also resets the initial-position choice and target wait, so switching macros on
                // or off always returns to those defaults.
                _isUsingMacros = value;
                IsCurrentPosInitial = true;
                WaitTargetReached = true;
                OnPropertyChanged("UseMacros");

                // MacroSettingVisibility is computed from UseMacros, so it must be raised whenever
                // UseMacros changes.
                OnPropertyChanged("MacroSettingVisibility");
            }
        }

        public bool IsClosing
        {
            get { return _bClosing; }
            set
            {
                _bClosing = value;

                OnPropertyChanged("IsClosing");
            }
        }

        public string WindowHeader
        {
            get { return _sWindowHeader; }
            set
            {
                _sWindowHeader = value;

                OnPropertyChanged("WindowHeader");
            }
        }

        /// <summary>
        /// Relative resource paths resolved by the view's bindings.
        /// </summary>
        public string InfoImage
        {
            get { return "../Resources/info_small.png"; }
        }

        public string WarningImage
        {
            get { return "../Resources/warning_small.png"; }
        }

        /// <summary>
        /// The setter has no equality check, so assigning the current mode again reruns the macro
        /// download and the full rebuild.
        /// </summary>
        public MotionModes MotionMode
        {
            get { return _eMotionMode; }

            set
            {
                if (_canUseMacros == true)
                {
                    // Runs before the field is assigned, so inside this call _eMotionMode still
                    // holds the previous mode.
                    OnDownloadMotionMacro(value);
                }

                _eMotionMode = value;

                // Mirrors the selection onto the controller object.
                _myMC.MotionModeSelected = _eMotionMode;

                // Size, field visibility and status rows are updated in this order for the new
                // mode, before the chart switches below.
                resizeWindowByMode(_eMotionMode);
                setFieldsVisibility(_eMotionMode);
                createMotionStatusValues(_eMotionMode);
                // Homing and any unlisted mode end up the same: no chart and no motion
                // configuration button.
                switch (value)
                {
                    case MotionModes.Position:
                    case MotionModes.Velocity:
                    case MotionModes.Torque:
                    case MotionModes.Oscillation:
                    case MotionModes.OpenLoop:
                        ChartVisible = Visibility.Visible;
                        MotionConfigButtonVisible = Visibility.Visible;
                        break;
                    case MotionModes.Homing:
                        ChartVisible = Visibility.Collapsed;
                        MotionConfigButtonVisible = Visibility.Collapsed;
                        break;
                    default:
                        ChartVisible = Visibility.Collapsed;
                        MotionConfigButtonVisible = Visibility.Collapsed;
                        break;
                }
                // The chart is reset first, and then the trajectory handler runs directly with a
                // null parameter, exactly as the view's command would.
                InitTrajectoryChart();
                CreateTrajectoryCommand.Execute(null);

                // Notifications are raised only after all dependent state has changed, so bindings
                // read consistent values.
                OnPropertyChanged("MotionMode");
                OnPropertyChanged("UseMacrosVisibility");
                OnPropertyChanged("MotionConfigurationSectionVisibility");

                OnPropertiesChangedMotionStatusInfoVisibility();
                OnPropertiesChangedMotionStatusInfoText();
                OnPropertiesChangedMotionStatusInfoBackground();
            }
        }

        public ObservableCollection<MotionModes> MotionModeValues
        {
            get { return _motionModeValues; }
            set
            {
                _motionModeValues = value;

                OnPropertyChanged("MotionModeValues");
            }
        }

        public Visibility MacroSettingVisibility
        {
            get
            {
                // Follows the UseMacros switch rather than the detected capability.
                if (UseMacros == false)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility MotionConfigurationSectionVisibility
        {
            get
            {
                // Homing takes its visibility from UseFeedbackForCommutateVisibility. Every other
                // mode, including unlisted ones, shows the section.
                switch (MotionMode)
                {
                    case MotionModes.Position:
                    case MotionModes.Velocity:
                    case MotionModes.Torque:
                    case MotionModes.Oscillation:
                    case MotionModes.OpenLoop:
                        return Visibility.Visible;
                    case MotionModes.Homing:
                        return UseFeedbackForCommutateVisibility;
                    default:
                        return Visibility.Visible;
                }
            }
        }

        #region PositionLoop
        // ************************************************************

        public string PositionProportionalGain
        {
            get { return _sPositionProportionalGain; }
            set
            {
                // The setter stores any text unchecked. Raising the Color property next lets the
                // view recolor the field immediately.
                _sPositionProportionalGain = value;

                OnPropertyChanged("PositionProportionalGain");
                OnPropertyChanged("PositionProportionalGainColor");
            }
        }

        public Brush PositionProportionalGainColor
        {
            get
            {
                // Worked example: the drive value is "10" and the user types "10.0", so the
                // modified brush is shown. Typing "10" again returns the base brush.
                if (_sPositionProportionalGain != _sPositionProportionalGainSynched)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public string PositionIntegralGain
        {
            get { return _sPositionIntegralGain; }
            set
            {
                // Same pattern as the proportional gain: the value is stored unchecked and the
                // highlight is refreshed.
                _sPositionIntegralGain = value;
                
                OnPropertyChanged("PositionIntegralGain");
                OnPropertyChanged("PositionIntegralGainColor");
            }
        }

        public Brush PositionIntegralGainColor
        {
            get
            {
                // Null on both sides also compares equal, so fields never loaded show the base
                // brush.
                if (_sPositionIntegralGain != _sPositionIntegralGainSynched)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public string PositionDerivativeGain
        {
            get { return _sPositionDerivativeGain; }
            set
            {
                // Stores the edited derivative gain and refreshes its highlight.
                _sPositionDerivativeGain = value;

                OnPropertyChanged("PositionDerivativeGain");
                OnPropertyChanged("PositionDerivativeGainColor");
            }
        }

        public Brush PositionDerivativeGainColor
        {
            get
            {
                if (_sPositionDerivativeGain != _sPositionDerivativeGainSynched)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public string PositionIntegralAWGain
        {
            get { return _sPositionIntegralAWGain; }
            set
            {
                // Stores the edited anti-windup gain and refreshes its highlight.
                _sPositionIntegralAWGain = value;

                OnPropertyChanged("PositionIntegralAWGain");
                OnPropertyChanged("PositionIntegralAWGainColor");
            }
        }

        public Brush PositionIntegralAWGainColor
        {
            get
            {
                if (_sPositionIntegralAWGain != _sPositionIntegralAWGainSynched)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public string PositionVelocityFFGain
        {
            get { return _sPositionVelocityFFGain; }
            set
            {
                // Stores the edited velocity feed-forward gain and refreshes its highlight.
                _sPositionVelocityFFGain = value;

                OnPropertyChanged("PositionVelocityFFGain");
                OnPropertyChanged("PositionVelocityFFGainColor");
            }
        }

        public Brush PositionVelocityFFGainColor
        {
            get
            {
                if (_sPositionVelocityFFGain != _sPositionVelocityFFGainSynched)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public string PositionAccelerationFFGain
        {
            get { return _sPositionAccelerationFFGain; }
            set
            {
                // Stores the edited acceleration feed-forward gain and refreshes its highlight.
                _sPositionAccelerationFFGain = value;

                OnPropertyChanged("PositionAccelerationFFGain");
                OnPropertyChanged("PositionAccelerationFFGainColor");
            }
        }

        public Brush PositionAccelerationFFGainColor
        {
            get
            {
                if (_sPositionAccelerationFFGain != _sPositionAccelerationFFGainSynched)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public string PositionIntegralLimit
        {
            get { return _sPositionIntegralLimit; }
            set
            {
                // Stores the edited integral limit text. Like the gains, it raises its Color
                // property so the modified highlight follows each edit.
                _sPositionIntegralLimit = value;

                OnPropertyChanged("PositionIntegralLimit");
                OnPropertyChanged("PositionIntegralLimitColor");
            }
        }
        #endregion

        #endregion
    }
}
