/*
 * Backs the motion settings page by keeping two SettingsMotion copies. _settings holds the values
 * being edited, _settingsSynch holds the values last reported by the drive, and every ...Color
 * property returns the modified brush when the two differ. On navigation, GetParameters finds the
 * drive objects by index and subindex and fills both copies from each object's cached Value and
 * SyncValue; the toolbar gains enable, fault-reset, upload and download buttons. Upload rereads
 * the objects over the network, and download goes through a review window that calls OnSaveValues
 * with the chosen rows. Leaving the page offers a review of changed values, then SaveParameters
 * stores the edits in the shared configuration and restores the toolbar.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using MCManager.Models;
using MCManager.ViewModels.ViewHelpers;
using System.Globalization;
using MCManager;
using MCManager.ViewModels;
using MCLocalization.Resources;
using MCSettings.Models;
using MCSettings.Views;
using MCManager.Views;
using COMMNETAPI;
using MCManager.Models.Enums;

using System.ComponentModel;


#endregion

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Prism navigation target with KeepAlive false, so the region drops this instance when the
    /// user navigates away. OnNavigatedTo must run before most members are used, because it is the
    /// only place that sets _myMC.
    /// </summary>
    public class MotionSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Private Constants

        // Interpolation Mode registries check
        private const string REGISTER_INTERPOLATION_TIME_PERIOD_INDEX = "0x60C2";
        /// <summary>
        /// Subindex of the interpolation time period object that is read into and written from
        /// InterpolationPeriod.
        /// </summary>
        private const string REGISTER_INTERPOLATION_TIME_PERIOD_SUBINDEX_VALUE = "0x1";
        /// <summary>
        /// Subindex of the same object that holds the period index, mapped to
        /// InterpolationPeriodIndex through the settings' conversion methods.
        /// </summary>
        private const string REGISTER_INTERPOLATION_TIME_PERIOD_SUBINDEX_INDEX = "0x2";

        // Interpolated position mode register check
        private const string REGISTER_MODES_OF_OPERATION_INDEX = "0x6060";        
        /// <summary>
        /// Used as the subindex not only for the mode of operation but also for the polarity and
        /// torque offset objects in GetParameters.
        /// </summary>
        private const string REGISTER_MODES_OF_OPERATION_INDEX_VALUE = "0x00";

        // Interpolation data configuration register check
        private const string REGISTER_INTERPOLATION_DATA_CONFIGURATION_INDEX = "0x60C4";
        /// <summary>
        /// Subindex whose byte is cast directly to the BufferOrganization enum on read and back to
        /// a byte on write.
        /// </summary>
        private const string REGISTER_INTERPOLATION_DATA_CONFIGURATION_SUBINDEX_BUFFER_ORGANIZATION = "0x3";
        #endregion                        

        #region Private Fields

        /// <summary>
        /// Resolved once from the service locator; used only to pass the review data through the
        /// MainRegion context.
        /// </summary>
        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        /// <summary>
        /// Controller chosen by name in OnNavigatedTo; almost every other member reads it, so it
        /// must be set before they run.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Edited values that the page binds to; GetParameters replaces the constructor's instance
        /// with the controller's shared MotionSettings object.
        /// </summary>
        private SettingsMotion _settings;
        /// <summary>
        /// Values as last reported by the drive; they are never shown as editable values, only
        /// compared with _settings by the color properties, AreNotSynchedValues and
        /// CreateSavingValues.
        /// </summary>
        private SettingsMotion _settingsSynch;
        /// <summary>
        /// Both stay null until GetParameters runs; TorqueUnits and the torque conversions check
        /// _units before using either.
        /// </summary>
        private SettingsMotor _motor;
        private SettingsUnits _units;
        /// <summary>
        /// Turns the objects' string values into typed numbers (signed or unsigned 8-bit, signed
        /// 16-bit) and clamps numbers to a data type before writing.
        /// </summary>
        private DataTransformer _dt;
        private SolidColorBrush _base;
        private SolidColorBrush _modified;
        /// <summary>
        /// Held in a field so the same delegate instance is handed to the controller in
        /// OnNavigatedTo.
        /// </summary>
        private SettingEnabledChangedDelegate _settingEnabledDelegate;

        /// <summary>
        /// Drive objects looked up in GetParameters; any of them can be null when the controller
        /// has no object at that index, and the read and download paths skip a null object.
        /// </summary>
        private MCObject _operationMode_mcObj;
        private MCObject _systemPolarity_mcObj;
        private MCObject _torqueOffset_mcObj;
        private MCObject _interpolationTimePeriodValue_mcObj;
        private MCObject _interpolationTimePeriodIndex_mcObj;
        private MCObject _bufferOrganization_mcObj;

        /// <summary>
        /// The upper item list is shared with the Toolbar singleton, so the Adds in addToolbarIcons
        /// change what the toolbar shows.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        /// <summary>
        /// Separate copy of the upper items taken before this page adds its buttons;
        /// removeToolbarIcons puts it back.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        /// <summary>
        /// Lower item list that receives the upload and download buttons and is assigned back to
        /// the toolbar.
        /// </summary>
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        #endregion

        #region Constructor

        /// <summary>
        /// _myMC is still null here, so both SettingsMotion instances are built without a
        /// controller and hold only defaults until GetParameters loads the real values.
        /// </summary>
        public MotionSettingsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();
            // set default values before reading from controller
            _settings = new SettingsMotion(_myMC);
            // Re-raises every change of the settings object under the same property name, so
            // bindings such as OperationMode refresh when the model changes itself.
            _settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_settings_PropertyChanged);
            // sync values
            _settingsSynch = new SettingsMotion(_myMC);
            
            // initialize color         
            _base = new SolidColorBrush(LayoutValues.BaseColor);      
            // The two brushes are shared by all six color properties: _base means the value
            // matches the drive and _modified means it differs.
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);
            // Wrapped here so the controller can call back when the settings' enabled state
            // changes.
            _settingEnabledDelegate = new SettingEnabledChangedDelegate(onSettingEnabledChanged);

            // The enable and fault-reset commands are attached to the toolbar buttons, download
            // opens the review, the review's save runs SaveValuesCommand, and upload rereads the
            // drive.
            ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);
            SaveValuesCommand = new DelegateCommand<object>(OnSaveValues);
            ReviewValuesCommand = new DelegateCommand<object>(OnReviewValues);
            ReadValuesCommand = new DelegateCommand<object>(OnReadValues);

        }

        #endregion

        #region Public Properties

        #region GUI bindings

        public string HeaderImage
        {
            // Resolves the image name through the shared converter rather than a fixed relative
            // path.
            get { return ResourceNames.ImageConverter.Convert(null, null, "motion_setting_48.png", null) as string; }
        }

        public string InfoImage
        {
            get { return "../Resources/info_small.png"; }
        }
        
        /// <summary>
        /// The setter also raises both visibility properties because they are derived from the
        /// mode; for example, switching to InterpolatedPosition shows the cyclic block and the
        /// buffer organization row together.
        /// </summary>
        public OperationMode OperationMode
        {
            get
            {
                return _settings.OperationMode;
            }
            set
            {
                
                _settings.OperationMode = value;
                
                OnPropertyChanged("OperationMode");
                OnPropertyChanged("OperationModeColor");        
                OnPropertyChanged("AdditionalCyclicSettingsVisibility");
                OnPropertyChanged("AdditionalInterpolatedPositionSettingsVisibility");

            }
        }

        /// <summary>
        /// Same pattern as every ...Color property: the edited value is compared with the synced
        /// copy, so a value turns back to the base color once the drive reports the same value.
        /// </summary>
        public Brush OperationModeColor
        {
            get
            {
                if (_settings.OperationMode != _settingsSynch.OperationMode)
                    return _modified;
                else
                    return _base;

            }

        }

        /// <summary>
        /// Polarity is held as display text; the settings map it to and from the drive's unsigned
        /// byte with getPolarityFromValue and getValueFromPolarity.
        /// </summary>
        public String SystemPolarity
        {
            get
            {                
                return _settings.SystemPolarity;                
            }
            set
            {
                _settings.SystemPolarity = value;                
                OnPropertyChanged("SystemPolarity");
                OnPropertyChanged("SystemPolarityColor");                
            }
        }

        /// <summary>
        /// Choices for the polarity picker, taken from whichever settings instance is current.
        /// </summary>
        public ObservableCollection<string> SystemPolarityValues
        {
            get
            {
                return _settings.SystemPolarityValues;
            }
        }

        public Brush SystemPolarityColor
        {
            get
            {
                if (_settings.SystemPolarity != _settingsSynch.SystemPolarity)
                    return _modified;
                else
                    return _base;

            }

        }

        /// <summary>
        /// Reads the motor type from _myMC's configuration, so it needs OnNavigatedTo to have run
        /// first. The linear motor types get "Force offset"; every
        /// other type falls through to "Torque offset". The same text names the review row, so
        /// OnSaveValues must look the row up by this property rather than by a fixed resource.
        /// </summary>
        public string TorqueOffsetText
        {
            get
            {
                MotorTypes motorType = _myMC.ConfigHelper.MotorSettings.MotorType;

                switch (motorType)
                {
                    case MotorTypes.LinearDCBrushed:
                    case MotorTypes.LinearBrushlessAC:
                    case MotorTypes.LinearBrushlessDC:
                    case MotorTypes.LinearVoiceCoil:
                        return "Force offset";
                    default:
                        return "Torque offset";
                }
            }
        }

        /// <summary>
        /// Held in user units; reads convert native drive values into them and writes convert back
        /// before clamping.
        /// </summary>
        public double TorqueOffset
        {
            get
            {
                return _settings.TorqueOffset;                
            }
            set
            {
                _settings.TorqueOffset = value;                
                OnPropertyChanged("TorqueOffset");
                OnPropertyChanged("TorqueOffsetColor");
            }
        }

        public Brush TorqueOffsetColor
        {
            get
            {
                if (_settings.TorqueOffset != _settingsSynch.TorqueOffset)
                    return _modified;
                else
                    return _base;

            }

        }

        /// <summary>
        /// Empty until the units settings are loaded; after that, isLinear on the motor type
        /// chooses the linear force unit or the rotary torque unit. The result is also passed to
        /// the units converter as the unit for every torque conversion.
        /// </summary>
        public string TorqueUnits
        {
            get
            {
                if (_units != null)
                {
                    if (_motor.isLinear(_motor.MotorType))
                        return _units.LinearForceUnit;
                    else
                        return _units.RotaryTorqueUnit;
                }
                else
                    return "";

            }
        }

        /// <summary>
        /// A byte, so values range from 0 to 255; it is written as the decimal text of that byte.
        /// </summary>
        public byte InterpolationPeriod
        {
            get
            {
                return _settings.InterpolationPeriod;
            }
            set
            {
                _settings.InterpolationPeriod = value;                
                OnPropertyChanged("InterpolationPeriod");
                OnPropertyChanged("InterpolationPeriodColor");
            }
        }

        public Brush InterpolationPeriodColor
        {
            get
            {
                if (_settings.InterpolationPeriod != _settingsSynch.InterpolationPeriod)
                    return _modified;
                else
                    return _base;

            }

        }

        
        
        /// <summary>
        /// Fixed at 255, the largest value that InterpolationPeriod's byte type can hold.
        /// </summary>
        public uint MaximumInterpolationTimePeriodValue
        {
            get
            {
                return 255u;
            }
        }

        /// <summary>
        /// The lower bound is left to the settings object.
        /// </summary>
        public uint MinimumInterpolationTimePeriodValue
        {
            get
            {

                return _settings.MinimumInterpolationTimePeriodValue;           
            
            }
        }

        /// <summary>
        /// Choices offered for the period index, created by the settings for the current
        /// controller.
        /// </summary>
        public ObservableCollection<decimal> InterpolationPeriodIndexes
        {
            get
            {
                return _settings.InterpolationPeriodIndexes;
            }

        }

        /// <summary>
        /// Kept as a decimal; the drive stores a signed byte, converted each way by the settings'
        /// GetInterpolationTimeIndexFromValue and GetValueFromInterpolationTimeIndex.
        /// </summary>
        public decimal InterpolationPeriodIndex
        {
            get
            {
                return _settings.InterpolationPeriodIndex;
            }
            set
            {
                _settings.InterpolationPeriodIndex = value;
                OnPropertyChanged("InterpolationPeriodIndex");
                OnPropertyChanged("InterpolationPeriodIndexColor");
            }
        }

        public Brush InterpolationPeriodIndexColor
        {
            get
            {

                if (_settings.InterpolationPeriodIndex != _settingsSynch.InterpolationPeriodIndex)
                    return _modified;
                else
                    return _base;

            }

        }

        /// <summary>
        /// Visible for the three cyclic synchronous modes and for InterpolatedPosition. The same
        /// test decides whether CreateSavingValues adds the interpolation time row.
        /// </summary>
        public Visibility AdditionalCyclicSettingsVisibility
        {
            get
            {
                if (OperationMode == OperationMode.CyclicalSynchronousTorque
                    || OperationMode == OperationMode.CyclicalSynchronousVelocity
                    || OperationMode == OperationMode.CyclicalSynchronousPosition
                    || OperationMode == OperationMode.InterpolatedPosition
                    )
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;

            }
        }

        /// <summary>
        /// Stored on the drive as a plain byte that is cast directly to and from this enum.
        /// </summary>
        public BufferOrganization BufferOrganization
        {
            get
            {
                return _settings.BufferOrganization;
            }
            set
            {
                _settings.BufferOrganization = value;
                OnPropertyChanged("BufferOrganization");
                OnPropertyChanged("BufferOrganizationColor");
            }
        }

        public Brush BufferOrganizationColor
        {
            get
            {                

                if (_settings.BufferOrganization != _settingsSynch.BufferOrganization)
                    return _modified;
                else
                    return _base;

            }

        }

        /// <summary>
        /// Visible only for InterpolatedPosition; it also controls whether the buffer organization
        /// row appears in the review.
        /// </summary>
        public Visibility AdditionalInterpolatedPositionSettingsVisibility
        {
            get
            {
                if (OperationMode == OperationMode.InterpolatedPosition)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;

            }
        }

        /// <summary>
        /// False while the controller reports its motion window as open, which GetParameters turns
        /// into _settings.IsEnabled.
        /// </summary>
        public bool IsControlEnabled
        {
            get
            {                
                return _settings.IsEnabled;
            }
            
        }

        /// <summary>
        /// The alert is shown exactly when editing is locked, so it always mirrors
        /// IsControlEnabled.
        /// </summary>
        public Visibility AlertMessageVisibility
        {
            get
            {
                if (IsControlEnabled)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }


        public string AlertMessage
        {
            get
            {
                return "Motion settings cannot be changed while motion window is open";
            }
        }

        #endregion

        /// <summary>
        /// Deferred iterator over the settings' supported modes; it yields nothing when the list is
        /// null. Because it reads _settings only when enumerated, enumerating after GetParameters
        /// returns the controller's modes rather than the constructor defaults.
        /// </summary>
        public IEnumerable<OperationMode> SupportedDriveModesGet()
        {
            if (_settings.OperationModeValues != null)
            {
                foreach (OperationMode modes in _settings.OperationModeValues)
                {
                    yield return modes;
                }
            }
        }

        #endregion

        #region INavigationAware

        /// <summary>
        /// Always accepts the request, so Prism reuses this instance for navigation to the view
        /// while it exists.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Without an "ID" parameter nothing is set up and _myMC stays null. Otherwise the
        /// controller is resolved first because every later step uses it. The menu delegates let
        /// the global get and save menu actions reach this page, and the toolbar is built before
        /// the values are loaded.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string controllerName = navigationContext.Parameters["ID"];

                _myMC = _mcManager.getOnlineMCByName(controllerName);

                _mcManager.CurrentDriveInfo.Name =  controllerName;
                MCMenu.Instance.addGetParametersDelegate(this.GetParameters);
                MCMenu.Instance.addSaveParametersDelegate(SaveParameters);
                
                addToolbarIcons();                    
                GetParameters();
                _myMC.setSettingsEnabledDelegate(_settingEnabledDelegate);
            }
            
        }

        /// <summary>
        /// Runs only the connected path when the link is up. If any edited value differs from the
        /// drive, a modal review lists just the changed rows, and its save goes through
        /// SaveValuesCommand. SaveParameters then runs whatever the user chose, so edits that were
        /// not downloaded still stay in the shared configuration. Every exception is swallowed so
        /// that navigation always completes.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                if (!_myMC.ConnectionLost)
                {
                    if (AreNotSynchedValues())
                    {
                        // CreateSavingValues(true) keeps only the rows whose drive value and
                        // edited value differ.
                        SaveValuesReview sValueReview = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);
                        // The review data is passed through the MainRegion context rather than the
                        // window itself, so it is set before the window is created and shown.
                        this._regionManager.Regions["MainRegion"].Context = sValueReview;
                        
                        LeaveSettingWindow saveReviewWindow = new LeaveSettingWindow();
                        saveReviewWindow.Header = "Values Review";
                        saveReviewWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        saveReviewWindow.Owner = Application.Current.MainWindow;
                        saveReviewWindow.ResizeMode = ResizeMode.NoResize;
                        // ShowDialog blocks until the review closes, so any save it triggers
                        // finishes before SaveParameters below runs.
                        saveReviewWindow.ShowDialog();
                    }

                    SaveParameters();                     
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }
            finally
            {
                // Puts back the toolbar that existed before this page, then unhooks the menu
                // delegates by passing null so menu actions no longer call into a page that has
                // been left.
                removeToolbarIcons();
                MCMenu.Instance.addGetParametersDelegate(null);
                MCMenu.Instance.addSaveParametersDelegate(null);
            }
            
        }

        public bool KeepAlive
        {
            get
            {
                return false;
            }
        }

        #endregion


        #region Commands

        public ICommand ToolbarEnableCommand { get; private set; }
        /// <summary>
        /// Uses the button's current text as its only state: the enable text requests SwitchOn and
        /// switches the button to its disable look, and the disable text requests Ready and
        /// switches it back. setStateMachine runs before the setters, so if the state change
        /// throws, the button keeps its old text, image and tooltip and an error is shown.
        /// </summary>
        public void OnToolbarEnable(object arg)
        {
            
            ToolbarButton toolbarEnableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            
            if (toolbarEnableButton != null)
            {
                try
                {
                    if (toolbarEnableButton.Text == ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                            toolbarEnableButton.setText(ResourceTexts.DisableMotorText);
                            toolbarEnableButton.setImage("../Resources/toolbar_disable.png");
                            toolbarEnableButton.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }

                    }
                    else if (toolbarEnableButton.Text == ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                            toolbarEnableButton.setText(ResourceTexts.EnableMotorText);
                            toolbarEnableButton.setImage("../Resources/toolbar_enable.png");
                            toolbarEnableButton.setToolTip(ResourceTexts.EnableMotorDescriptionText);


                        }

                    }

                }
                catch (Exception e)
                {

                    this.ShowError("Error found", e.Message);
                }
            }

        }

        public ICommand FaultResetCommand { get; private set; }
        /// <summary>
        /// Needs both buttons on the toolbar and a controller, otherwise it does nothing. After
        /// requesting SwitchOnDisabled it disables reset and enables Enable, which is the reverse
        /// of the FaultReact layout set up in addToolbarIcons.
        /// </summary>
        public void OnFaultReset(object arg)
        {

            ToolbarButton toolbarResetButton = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton toolbarEnableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if (toolbarResetButton != null && toolbarEnableButton != null)
            {
                if (_myMC != null)
                {
                    try
                    {
                        _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                        toolbarResetButton.IsEnabled = false;
                        toolbarEnableButton.IsEnabled = true;
                    }
                    catch
                    {
                        this.ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause." );

                    }

                }
            }
        }


        public ICommand ReadValuesCommand { get; private set; }
        /// <summary>
        /// Upload is refused while the page is locked. If there are unsynced edits, a warning
        /// dialog asks first and its Closed handler performs the read. With no edits, OnClosedRead
        /// is called with null arguments, which it treats as a confirmation.
        /// </summary>
        public void OnReadValues(object arg)
        {

                if (_settings.IsEnabled)
                {
                    if (AreNotSynchedValues())
                    {
                        string sHeader = "Upload from drive";
                        string sMessage = "Actual modified values will be lost.\nContinue anyway?";

                        UserInteractionWindow window = new UserInteractionWindow(UserWindowType.YesNo, sHeader, sMessage);

                        window.Owner = Application.Current.MainWindow;
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        window.Closed += new EventHandler<WindowClosedEventArgs>(OnClosedRead);
                        window.ShowDialog();
                    }
                    else
                    {
                        OnClosedRead(null, null);
                    }
                }
                else
                {
                    this.ShowError("Error found", "Cannot upload Settings with screen disabled.");
                }
        }

        /// <summary>
        /// Runs when called with null arguments or when the dialog returned true. Each present
        /// object is read over the network with a confirmed read. The edited value comes from the
        /// reply's Value and the synced copy from its SyncValue, so after a clean upload both match
        /// and the colors go back to base. An exception stops the remaining reads, but the results
        /// already collected are still passed on below.
        /// </summary>
        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            if (e == null || e.DialogResult == true)
            {
                ObservableCollection<MCObjectIOResult> ioResults = new ObservableCollection<MCObjectIOResult>();
                try
                {
                    if (_operationMode_mcObj != null)
                    {
                        MCObjectIOResult ioResult = _myMC.readMCObjectFromNetworkConfirmed(this._operationMode_mcObj);
                        // The mode is a signed byte on the drive, converted to the enum by the
                        // settings' lookup; assigning through the property also refreshes the
                        // visibility of the mode-dependent sections.
                        SByte value8 = _dt.getNumericValue8(ioResult.Object.Value);
                        OperationMode = _settings.getOpModeFromValue(value8);

                        SByte sync8 = _dt.getNumericValue8(ioResult.Object.SyncValue);
                        _settingsSynch.OperationMode = _settings.getOpModeFromValue(sync8);
                        OnPropertyChanged("OperationModeColor");
                        ioResults.Add(ioResult);
                    }

                    if (_systemPolarity_mcObj != null)
                    {
                        MCObjectIOResult ioResult = _myMC.readMCObjectFromNetworkConfirmed(this._systemPolarity_mcObj);
                        // Polarity is read as an unsigned byte and turned into its display text
                        // before it is assigned.
                        uint value8 = _dt.getNumericValueU8(ioResult.Object.Value);
                        SystemPolarity = _settings.getPolarityFromValue(value8);

                        uint sync8 = _dt.getNumericValueU8(ioResult.Object.SyncValue);
                        _settingsSynch.SystemPolarity = _settings.getPolarityFromValue(sync8);

                        OnPropertyChanged("SystemPolarityColor");
                        ioResults.Add(ioResult);
                    }

                    if (_torqueOffset_mcObj != null)
                    {
                        MCObjectIOResult ioResult = _myMC.readMCObjectFromNetworkConfirmed(this._torqueOffset_mcObj);
                        // The raw value is a signed 16-bit native number, converted to the user
                        // unit only when the units settings exist.
                        short value16 = _dt.getNumericValue16(ioResult.Object.Value);
                        double dValue16 = value16;
                        
                        if (_units != null)
                            dValue16 = _myMC.UnitsConverter.torqueNativeToUser(dValue16, TorqueUnits);

                        // Math.Round rounds halves to even by default, so 12.5 becomes 12 and 13.5
                        // becomes 14; the offset is therefore always shown in whole user units.
                        TorqueOffset = Math.Round(dValue16);

                        short sync16 = _dt.getNumericValue16(ioResult.Object.SyncValue);
                        double dsync16 = sync16;

                        if (_units != null)
                            dsync16 = _myMC.UnitsConverter.torqueNativeToUser(dsync16, TorqueUnits);

                        _settingsSynch.TorqueOffset = Math.Round(dsync16);

                        OnPropertyChanged("TorqueOffsetColor");
                        ioResults.Add(ioResult);
                    }

                    if (_interpolationTimePeriodValue_mcObj != null)
                    {
                        MCObjectIOResult ioResult = _myMC.readMCObjectFromNetworkConfirmed(this._interpolationTimePeriodValue_mcObj);
                        byte value8 = _dt.getNumericValueU8(ioResult.Object.Value);
                        InterpolationPeriod = value8;

                        byte sync8 = _dt.getNumericValueU8(ioResult.Object.SyncValue);
                        _settingsSynch.InterpolationPeriod = sync8;

                        OnPropertyChanged("InterpolationPeriodColor");
                        ioResults.Add(ioResult);
                    }

                    if (_interpolationTimePeriodIndex_mcObj != null)
                    {
                        
                        MCObjectIOResult ioResult = _myMC.readMCObjectFromNetworkConfirmed(this._interpolationTimePeriodIndex_mcObj);
                        SByte value8 = _dt.getNumericValue8(ioResult.Object.Value);                        
                        // The signed byte from the drive is mapped to an entry of the decimal
                        // index list by the settings.
                        InterpolationPeriodIndex =  _settings.GetInterpolationTimeIndexFromValue(value8);

                        SByte sync8 = _dt.getNumericValue8(ioResult.Object.SyncValue);                        
                        _settingsSynch.InterpolationPeriodIndex = _settings.GetInterpolationTimeIndexFromValue(sync8);

                        OnPropertyChanged("InterpolationPeriodIndexColor");
                        ioResults.Add(ioResult);
                    }

                    if (_bufferOrganization_mcObj != null)
                    {                     
                        MCObjectIOResult ioResult = _myMC.readMCObjectFromNetworkConfirmed(this._bufferOrganization_mcObj);
                        byte value8 = _dt.getNumericValueU8(ioResult.Object.Value);

                        // A direct cast, so a drive byte outside the enum's defined members is
                        // kept as an undefined enum value instead of failing.
                        BufferOrganization = (BufferOrganization)value8;


                        byte sync8 = _dt.getNumericValueU8(ioResult.Object.SyncValue);
                        _settingsSynch.BufferOrganization = (BufferOrganization)sync8;

                        OnPropertyChanged("BufferOrganizationColor");
                        ioResults.Add(ioResult);
                    }           
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }

                // Runs even after an exception, using whatever results were gathered. The
                // controller prints any read errors and stores the objects that were read as its
                // network values.
                ObservableCollection<MCObject> objectsSet = _myMC.getObjectsfromIOResult(ioResults);
                ObservableCollection<MCObjectErrorInfo> errorsSet = _myMC.getErrorsfromIOResult(ioResults);
                if (errorsSet.Count > 0)
                    _myMC.printReadErrors(errorsSet);
                _myMC.setControllerNetworkValues(objectsSet);


            }
            
        }

        /// <summary>
        /// True as soon as any of the six fields differs from the synced copy. The torque offset is
        /// compared as an exact double, so the same rounding on both sides is what lets it count as
        /// synced.
        /// </summary>
        private bool AreNotSynchedValues()
        {

            if (_settingsSynch.OperationMode != this._settings.OperationMode
                || _settingsSynch.SystemPolarity != this._settings.SystemPolarity
                || _settingsSynch.TorqueOffset != this._settings.TorqueOffset
                || _settingsSynch.InterpolationPeriod != this._settings.InterpolationPeriod
                || _settingsSynch.InterpolationPeriodIndex != this._settings.InterpolationPeriodIndex
                || _settingsSynch.BufferOrganization != this._settings.BufferOrganization
                )
                return true;
            else
                return false;
        }


        public ICommand ReviewValuesCommand { get; private set; }
        /// <summary>
        /// Download review showing every row, changed or not, so the user chooses what to write;
        /// the window's save returns through SaveValuesCommand. It is refused while the page is
        /// locked.
        /// </summary>
        public void OnReviewValues(object arg)
        {
            if (_settings.IsEnabled)
            {
                SaveValuesReview sValueReview = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);
                this._regionManager.Regions["MainRegion"].Context = sValueReview;

                Save2DriveReviewWindow saveReviewWindow = new Save2DriveReviewWindow();
                saveReviewWindow.Header = "Values Review";
                saveReviewWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                saveReviewWindow.Owner = Application.Current.MainWindow;
                saveReviewWindow.ResizeMode = ResizeMode.NoResize;
                saveReviewWindow.ShowDialog();
            }
            else
            {
                this.ShowError("Error found", "Cannot download Settings with screen disabled.");
            }
           }


        public ICommand SaveValuesCommand { get; private set; }
        /// <summary>
        /// A null arg returns without doing anything. Otherwise arg must be a List&lt;object&gt;
        /// whose first item converts to the commit flag and whose second item is the reviewed
        /// ValueInfo rows. A row is written only when it is present, active and its object exists.
        /// Each write sends the edited value and then refreshes the synced copy from the reply's
        /// SyncValue, so the color returns to base when the drive took the value.
        /// </summary>
        public void OnSaveValues(object arg)
        {
            if (arg == null)
                return;

            List<object> values = (List<object>)arg;
            bool checkEnabled = Convert.ToBoolean(values.ElementAt(0));
            ObservableCollection<ValueInfo> sValues = (ObservableCollection<ValueInfo>)values.ElementAt(1);

            ObservableCollection<MCObjectIOResult> ioResults = new ObservableCollection<MCObjectIOResult>();
            try
            {                
                // Rows are matched by their display name, which must equal the text that
                // CreateSavingValues used for the same field.
                ValueInfo vi_opMode = sValues.FirstOrDefault(value => value.Name == ResourceTexts.MotionSettingsReviewOperationModeText);
                if (vi_opMode != null)
                {
                    if (vi_opMode.IsActive)
                    {
                        if (_operationMode_mcObj != null)
                        {
                            // The enum is converted to the drive's number and stored as text in
                            // the object before the confirmed write.
                            _operationMode_mcObj.Value = _settings.getValueFromOpMode(_settings.OperationMode).ToString();
                            MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(this._operationMode_mcObj);

                            SByte sync8 = _dt.getNumericValue8(ioResult.Object.SyncValue);
                            _settingsSynch.OperationMode = _settings.getOpModeFromValue(sync8);                            
                            OnPropertyChanged("OperationModeColor");
                            ioResults.Add(ioResult);                            
                        }
                    }
                }
                ValueInfo vi_sysPolarity = sValues.FirstOrDefault(value => value.Name == ResourceTexts.MotionSettingsReviewSystemPolarityText);
                if (vi_sysPolarity != null)
                {
                    if (vi_sysPolarity.IsActive)
                    {
                        if (_systemPolarity_mcObj != null)
                        {
                            _systemPolarity_mcObj.Value = _settings.getValueFromPolarity(_settings.SystemPolarity);
                            MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(this._systemPolarity_mcObj);

                            uint sync8 = _dt.getNumericValueU8(ioResult.Object.SyncValue);
                            _settingsSynch.SystemPolarity = _settings.getPolarityFromValue(sync8);                            
                            OnPropertyChanged("SystemPolarityColor");
                            ioResults.Add(ioResult);
                        }
                    }
                }
                // Matched by TorqueOffsetText because that is the name CreateSavingValues gave the
                // row, so on linear motors the lookup finds "Force offset".
                ValueInfo vi_torqOffset = sValues.FirstOrDefault(value => value.Name == TorqueOffsetText);
                if (vi_torqOffset != null)
                {
                    if (vi_torqOffset.IsActive)
                    {
                        if (_torqueOffset_mcObj != null)
                        {
                            double dToroque = TorqueOffset;
                            if (_units != null)
                            {
                                // With units, the user value is converted to native units, rounded
                                // and clamped by checkBoundaries to the object's data type before
                                // it becomes text. For example, a native result beyond the 16-bit
                                // range is limited by that type. Without units, the rounded user
                                // value is written as it is.
                                dToroque = _myMC.UnitsConverter.torqueUserToNative(dToroque, TorqueUnits);
                                _torqueOffset_mcObj.Value = _dt.checkBoundaries(Math.Round(dToroque), _torqueOffset_mcObj.DataType).ToString();
                            }
                            else
                            {
                                _torqueOffset_mcObj.Value = Math.Round(dToroque).ToString();
                            }


                            MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(this._torqueOffset_mcObj);

                            short sync16 = _dt.getNumericValue16(ioResult.Object.SyncValue);
                            double dsync16 = sync16;

                            if (_units != null)
                                dsync16 = _myMC.UnitsConverter.torqueNativeToUser(dsync16, TorqueUnits);

                            _settingsSynch.TorqueOffset = Math.Round(dsync16);
                            OnPropertyChanged("TorqueOffsetColor");
                            ioResults.Add(ioResult);
                        }
                    }
                }
                // One review row stands for both the period value and its index, so both objects
                // are written when the row is active.
                ValueInfo vi_intTimePeriod = sValues.FirstOrDefault(value => value.Name == ResourceTexts.MotionSettingsInterpolationTimePeriodText);
                if (vi_intTimePeriod != null)
                {
                    if (vi_intTimePeriod.IsActive)
                    {
                        if (_interpolationTimePeriodValue_mcObj != null)
                        {

                            _interpolationTimePeriodValue_mcObj.Value = _settings.InterpolationPeriod.ToString();
                            MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(this._interpolationTimePeriodValue_mcObj);

                            byte sync8 = _dt.getNumericValueU8(ioResult.Object.SyncValue);
                            _settingsSynch.InterpolationPeriod = sync8;

                            OnPropertyChanged("InterpolationPeriodColor");
                            ioResults.Add(ioResult);

                        }

                        if (_interpolationTimePeriodIndex_mcObj != null)
                        {

                            _interpolationTimePeriodIndex_mcObj.Value = _settings.GetValueFromInterpolationTimeIndex(_settings.InterpolationPeriodIndex).ToString();
                            MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(this._interpolationTimePeriodIndex_mcObj);

                            SByte sync8 = _dt.getNumericValue8(ioResult.Object.SyncValue);
                            _settingsSynch.InterpolationPeriodIndex = _settings.GetInterpolationTimeIndexFromValue(sync8);
                            OnPropertyChanged("InterpolationPeriodIndexColor");
                            ioResults.Add(ioResult);
                        }

                    }
                }
                ValueInfo vi_bufferOrganization = sValues.FirstOrDefault(value => value.Name == ResourceTexts.MotionSettingsReviewBufferOrganizationText);
                if (vi_bufferOrganization != null)
                {
                    if (vi_bufferOrganization.IsActive)
                    {
                        if (_bufferOrganization_mcObj != null)
                        {
                            _bufferOrganization_mcObj.Value = ((byte)_settings.BufferOrganization).ToString();
                            MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(this._bufferOrganization_mcObj);

                            byte sync8 = _dt.getNumericValueU8(ioResult.Object.SyncValue);
                            _settingsSynch.BufferOrganization = (BufferOrganization)sync8;

                            OnPropertyChanged("BufferOrganizationColor");
                            ioResults.Add(ioResult);
                        }
                    }
                }
                    
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // As with uploads, this runs after a partial failure too, so the writes that succeeded
            // are still recorded and the failed ones are printed.
            ObservableCollection<MCObject> objectsSet = _myMC.getObjectsfromIOResult(ioResults);
            ObservableCollection<MCObjectErrorInfo> errorsSet = _myMC.getErrorsfromIOResult(ioResults);
            if (errorsSet.Count > 0)
                _myMC.printWriteErrors(errorsSet);
            _myMC.setControllerNetworkValues(objectsSet);

            // The commit only happens when the review requested it, after all writes; a commit
            // failure gets its own message and does not undo the writes.
            if (checkEnabled)
            {
                try
                {
                    _myMC.CommitParameters();
                }
                catch
                {
                    ShowError("Save Values", "Unable to Commit Parameters to Drive");
                }
            }

        }
        #endregion


        #region Private Methods


        /// <summary>
        /// Called by the controller through the delegate registered in OnNavigatedTo; it refreshes
        /// the lock state and the alert.
        /// </summary>
        private void onSettingEnabledChanged()
        {
            OnPropertyChanged("IsControlEnabled");
            OnPropertyChanged("AlertMessageVisibility");
        }                      

        /// <summary>
        /// Forwards the model's change notifications under the same names so bindings on this view
        /// model update.
        /// </summary>
        private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);        
        }

        /// <summary>
        /// Swaps in the controller's shared MotionSettings and moves the PropertyChanged
        /// subscription from the old instance to the new one, so each change is forwarded once. It
        /// then looks up the six objects and fills the edited and synced copies from each object's
        /// cached Value and SyncValue without any network access. Initialized is set only when
        /// every step succeeded; the colors are refreshed either way.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                _settings.PropertyChanged -= _settings_PropertyChanged;
                _settings = _myMC.ConfigHelper.MotionSettings;
                _settings.PropertyChanged += _settings_PropertyChanged;

                _motor = _myMC.ConfigHelper.MotorSettings;
                _units = _myMC.ConfigHelper.UnitsSettings;

                _settings.MotionController = _myMC;
                
                _settings.createAvailableValues(_myMC);
                OnPropertyChanged("SupportedDriveModes");

                // The units converter resolution is recalculated before the torque conversions
                // further down use it.
                _myMC.UnitsConverter.calculateResolution();

                this._operationMode_mcObj = this._myMC.getObjectByIndex(REGISTER_MODES_OF_OPERATION_INDEX, REGISTER_MODES_OF_OPERATION_INDEX_VALUE);
                // Polarity and torque offset use literal indexes together with the
                // mode-of-operation subindex constant.
                this._systemPolarity_mcObj = this._myMC.getObjectByIndex("0x2400", REGISTER_MODES_OF_OPERATION_INDEX_VALUE);
                this._torqueOffset_mcObj = this._myMC.getObjectByIndex("0x60b2", REGISTER_MODES_OF_OPERATION_INDEX_VALUE);
                this._interpolationTimePeriodValue_mcObj = this._myMC.getObjectByIndex(REGISTER_INTERPOLATION_TIME_PERIOD_INDEX, REGISTER_INTERPOLATION_TIME_PERIOD_SUBINDEX_VALUE);
                this._interpolationTimePeriodIndex_mcObj = this._myMC.getObjectByIndex(REGISTER_INTERPOLATION_TIME_PERIOD_INDEX, REGISTER_INTERPOLATION_TIME_PERIOD_SUBINDEX_INDEX);
                this._bufferOrganization_mcObj = this._myMC.getObjectByIndex(REGISTER_INTERPOLATION_DATA_CONFIGURATION_INDEX, REGISTER_INTERPOLATION_DATA_CONFIGURATION_SUBINDEX_BUFFER_ORGANIZATION);

                // Locks the page while the controller's motion window is open; IsEnabled is what
                // the upload and download guards and IsControlEnabled read.
                if (_myMC.MotionWindowOpen )
                    _settings.IsEnabled = false;
                else
                    _settings.IsEnabled = true;

                if (_operationMode_mcObj != null)
                {
                    SByte value8 = _dt.getNumericValue8(_operationMode_mcObj.Value);
                    // The edited copy is set through the view model properties so the bindings
                    // update, while the synced copy is set directly on _settingsSynch.
                    OperationMode = _settings.getOpModeFromValue(value8);

                    SByte sync8 = _dt.getNumericValue8(_operationMode_mcObj.SyncValue);
                    _settingsSynch.OperationMode = _settings.getOpModeFromValue(sync8);      
                }

                if (_systemPolarity_mcObj != null)
                {                    

                    uint value8 = _dt.getNumericValueU8(_systemPolarity_mcObj.Value);
                    SystemPolarity = _settings.getPolarityFromValue(value8);

                    uint sync8 = _dt.getNumericValueU8(_systemPolarity_mcObj.SyncValue);
                    _settingsSynch.SystemPolarity = _settings.getPolarityFromValue(sync8);
                }

                if (_torqueOffset_mcObj != null)
                {

                    short value16 = _dt.getNumericValue16(_torqueOffset_mcObj.Value);
                    double dValue16 = value16;

                    if (_units != null)
                        dValue16 = _myMC.UnitsConverter.torqueNativeToUser(dValue16, TorqueUnits);


                    // Rounded the same way as on upload, so equal native values give equal doubles
                    // on both sides of the color comparison.
                    TorqueOffset = Math.Round(dValue16); 

                    short sync16 = _dt.getNumericValue16(_torqueOffset_mcObj.SyncValue);
                    double dsync16 = sync16;

                    if (_units != null)
                        dsync16 = _myMC.UnitsConverter.torqueNativeToUser(dsync16, TorqueUnits);

                    _settingsSynch.TorqueOffset = Math.Round(dsync16);

                }

                if (_interpolationTimePeriodValue_mcObj != null)
                {

                    byte value8 = _dt.getNumericValueU8(_interpolationTimePeriodValue_mcObj.Value);
                    InterpolationPeriod = value8;

                    byte sync8 = _dt.getNumericValueU8(_interpolationTimePeriodValue_mcObj.SyncValue);
                    _settingsSynch.InterpolationPeriod = sync8;
                    
                }

                if (_interpolationTimePeriodIndex_mcObj != null)
                {

                    SByte value8 = _dt.getNumericValue8(_interpolationTimePeriodIndex_mcObj.Value);                    
                    InterpolationPeriodIndex = _settings.GetInterpolationTimeIndexFromValue(value8);

                    SByte sync8 = _dt.getNumericValue8(_interpolationTimePeriodIndex_mcObj.SyncValue);                    
                    _settingsSynch.InterpolationPeriodIndex = _settings.GetInterpolationTimeIndexFromValue(sync8);

                }

                if (_bufferOrganization_mcObj != null)
                {

                    byte value8 = _dt.getNumericValueU8(_bufferOrganization_mcObj.Value);

                    BufferOrganization = (BufferOrganization)value8;

                    byte sync8 = _dt.getNumericValueU8(_bufferOrganization_mcObj.SyncValue);
                    _settingsSynch.BufferOrganization = (BufferOrganization)sync8;
                }                

                // Reached only when no step above threw.
                _settings.Initialized = true;
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // Runs even when loading failed, so the colors match whatever values were set before
            // the failure.
            UpdateParametersColor();
        }

        /// <summary>
        /// Stores the edits in the shared configuration and in each object's Value string,
        /// converting each field the way OnSaveValues does, but without any network call. Each
        /// object is assumed to exist: a missing one throws, which shows an error and leaves the
        /// fields after it unchanged.
        /// </summary>
        private void SaveParameters()
        {
            try
            {
                // Hands the edited instance back to the controller configuration so the next
                // GetParameters starts from these values.
                _myMC.ConfigHelper.MotionSettings = _settings;

                _operationMode_mcObj.Value = _settings.getValueFromOpMode(OperationMode).ToString();
                _systemPolarity_mcObj.Value = _settings.getValueFromPolarity(_settings.SystemPolarity);

                double dToroque = TorqueOffset;

                if (_units != null)
                {
                    dToroque = _myMC.UnitsConverter.torqueUserToNative(dToroque, TorqueUnits);
                    _torqueOffset_mcObj.Value = _dt.checkBoundaries(Math.Round(dToroque), _torqueOffset_mcObj.DataType).ToString();
                }
                else
                {
                    _torqueOffset_mcObj.Value = Math.Round(dToroque).ToString();
                }
                

                _interpolationTimePeriodValue_mcObj.Value = InterpolationPeriod.ToString();
                _interpolationTimePeriodIndex_mcObj.Value = _settings.GetValueFromInterpolationTimeIndex(_settings.InterpolationPeriodIndex).ToString();

                _bufferOrganization_mcObj.Value = ((byte)BufferOrganization).ToString();


            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

        }

        /// <summary>
        /// Raises all six color properties at once, for use after a bulk load.
        /// </summary>
        private void UpdateParametersColor()
        {

            OnPropertyChanged("OperationModeColor");
            OnPropertyChanged("SystemPolarityColor");
            OnPropertyChanged("TorqueOffsetColor");
            OnPropertyChanged("InterpolationPeriodIndexColor");
            OnPropertyChanged("InterpolationPeriodColor");
            OnPropertyChanged("BufferOrganizationColor");            
        }

        /// <summary>
        /// Builds review rows of name, drive value, edited value, unit and an in-sync flag. The
        /// mode, polarity and torque offset rows are always added; the interpolation time row is
        /// added only when the cyclic settings are visible, and the buffer organization row only
        /// for InterpolatedPosition. With bOnlyChanged, the rows flagged as in sync are dropped.
        /// </summary>
        private ObservableCollection<ValueInfo> CreateSavingValues(Boolean bOnlyChanged)
        {

            ObservableCollection<ValueInfo> valuesNew = new ObservableCollection<ValueInfo>();
            // Enums are shown by their friendly names in the current culture rather than by raw
            // enum names.
            EnumToFriendlyNameConverter converter = new EnumToFriendlyNameConverter();

            valuesNew.Add(new ValueInfo(ResourceTexts.MotionSettingsReviewOperationModeText,
                                           (string)converter.Convert(_settingsSynch.OperationMode, typeof(string), null, CultureInfo.CurrentCulture),
                                           (string)converter.Convert(_settings.OperationMode, typeof(string), null, CultureInfo.CurrentCulture),
                                           "-",
                                           _settingsSynch.OperationMode == _settings.OperationMode));
            valuesNew.Add(new ValueInfo(ResourceTexts.MotionSettingsReviewSystemPolarityText,
                                           _settingsSynch.SystemPolarity,
                                           _settings.SystemPolarity,
                                           "-",
                                           _settingsSynch.SystemPolarity == _settings.SystemPolarity));

            valuesNew.Add(new ValueInfo(TorqueOffsetText,
                                           _settingsSynch.TorqueOffset.ToString(),
                                           _settings.TorqueOffset.ToString(),
                                           TorqueUnits,
                                           _settingsSynch.TorqueOffset == _settings.TorqueOffset));

            if (AdditionalCyclicSettingsVisibility == Visibility.Visible)
            {

                // The shown time is the period multiplied by the index; for example, period 4 with
                // index 0.5 gives 2.0 with unit "s". The row counts as in sync only when both
                // parts match, so 4 × 0.5 against 2 × 1.0 is listed as changed even though the
                // products are equal.
                decimal sync = _settingsSynch.InterpolationPeriod * _settingsSynch.InterpolationPeriodIndex;
                decimal actual = _settings.InterpolationPeriod * _settings.InterpolationPeriodIndex;
                valuesNew.Add(new ValueInfo(ResourceTexts.MotionSettingsInterpolationTimePeriodText,
                                               sync.ToString(),
                                               actual.ToString(),
                                               "s",
                                               _settingsSynch.InterpolationPeriodIndex == _settings.InterpolationPeriodIndex
                                               && _settingsSynch.InterpolationPeriod == _settings.InterpolationPeriod));
                
            }
            if (AdditionalInterpolatedPositionSettingsVisibility == Visibility.Visible)
            {
                valuesNew.Add(new ValueInfo(ResourceTexts.MotionSettingsReviewBufferOrganizationText,
                                               (string)converter.Convert(_settingsSynch.BufferOrganization, typeof(string), null, CultureInfo.CurrentCulture),
                                               (string)converter.Convert(_settings.BufferOrganization, typeof(string), null, CultureInfo.CurrentCulture),
                                               "-",
                                                _settingsSynch.BufferOrganization == _settings.BufferOrganization));

            }

            if (bOnlyChanged)
            {
                ObservableCollection<ValueInfo> valuesChanged = new ObservableCollection<ValueInfo>();
                foreach (ValueInfo value in valuesNew)
                {
                    if (!value.IsSync)
                        valuesChanged.Add(value);
                }
                valuesNew = valuesChanged;
            }
            return valuesNew;
        }
        #region Support methods

        /// <summary>
        /// Toolbar status updates are switched off while the shared item lists are edited and
        /// switched back on at the end. The page's buttons are appended to the same upper
        /// collection the toolbar holds, after a backup has been taken. If the controller's state
        /// cannot be read, only the tool buttons are added and the method returns early, without
        /// the enable, reset, upload and download buttons.
        /// </summary>
        private void addToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            this._upperToolbarItems = Toolbar.Instance.UpperItems;


            if (this._upperToolbarItems == null)
                this._upperToolbarItems = new ObservableCollection<IToolbarElement>();
            // A new collection built from the items, so the Adds below do not reach this backup.
            this._upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(this._upperToolbarItems);

            this._lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (this._lowerToolbarItems == null)
                this._lowerToolbarItems = new ObservableCollection<IToolbarElement>();


            // With no controller, no buttons are added and only the status flag is restored.
            if (this._myMC != null)
            {

                // add toolbar icon set for motion
                ToolbarButton toolbarMotionButton = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null);
                this._upperToolbarItems.Add(toolbarMotionButton);

                ToolbarButton toolbarScopeButton = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null);
                this._upperToolbarItems.Add(toolbarScopeButton);

                ToolbarButton toolbarComposerButton = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null);
                this._upperToolbarItems.Add(toolbarComposerButton);

                ToolbarButton toolbarUnitsConverterButton = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null);
                this._upperToolbarItems.Add(toolbarUnitsConverterButton);

                ToolbarSeparator toolbarTools = new ToolbarSeparator("ToolsSeparator");
                this._upperToolbarItems.Add(toolbarTools);

                // get current state to know actual state of control (not in Toolbar)
                EStateMachineStatusManaged stateCurrent = EStateMachineStatusManaged.Unknown;
                try
                {
                    stateCurrent = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                try
                {
                    ToolbarButton toolbarEnableButton = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);
                    ToolbarButton toolbarResetButton = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png", "Execute Fault Reset", FaultResetCommand);

                    // Initial layout follows the drive state: SwitchOn swaps in a button showing
                    // the disable text, FaultReact enables only reset, and any other state enables
                    // only Enable.
                    if (stateCurrent == EStateMachineStatusManaged.OperationEnabled)
                    {
                        toolbarEnableButton = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                        toolbarEnableButton.IsEnabled = true;
                        toolbarResetButton.IsEnabled = false;
                    }
                    else if (stateCurrent == EStateMachineStatusManaged.Fault)
                    {
                        toolbarEnableButton.IsEnabled = false;
                        toolbarResetButton.IsEnabled = true;
                    }
                    else
                    {
                        toolbarEnableButton.IsEnabled = true;
                        toolbarResetButton.IsEnabled = false;
                    }
                    this._upperToolbarItems.Add(toolbarEnableButton);

                    ToolbarSeparator toolbarEnableSeparator = new ToolbarSeparator("EnableSeparator");
                    this._upperToolbarItems.Add(toolbarEnableSeparator);

                    this._upperToolbarItems.Add(toolbarResetButton);

                    ToolbarSeparator toolbarResetSeparator = new ToolbarSeparator("FaultResetSeparator");
                    this._upperToolbarItems.Add(toolbarResetSeparator);
                }
                catch (Exception)
                {
                }



                // The download button opens the review first; the actual write only happens from
                // the review's save.
                ToolbarButton toolbarSave = new ToolbarButton("MotionSaveButton", "Download 'Motion' Settings to Drive", "../Resources/download.png", "Save values to Drive", ReviewValuesCommand);                
                ToolbarButton toolbarUpload = new ToolbarButton("MotionLoadButton", "Upload 'Motion' Settings from Drive", "../Resources/upload.png", "Load values from Drive", ReadValuesCommand);

                // Upload is added before download, so it appears first in the lower bar.
                this._lowerToolbarItems.Add(toolbarUpload);
                this._lowerToolbarItems.Add(toolbarSave);

                // Assigned back so that a list created here because the toolbar had none also
                // reaches the toolbar.
                Toolbar.Instance.LowerItems = this._lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Clears the live upper list, which still holds this page's buttons, then installs the
        /// backup from addToolbarIcons; clearing first does not affect the backup because it is a
        /// separate collection. The lower list is emptied and hidden rather than restored.
        /// </summary>
        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = this._upperToolbarItemsBak;

            if (Toolbar.Instance.LowerItems != null)
            {
                Toolbar.Instance.LowerItems.Clear();
            }

            Toolbar.Instance.IsLowerVisible = false;

            Toolbar.Instance.UpdateStatusEnabled = true;

        }

        /// <summary>
        /// Shows no dialog while the connection is lost, so failures caused by a dropped link stay
        /// silent. It reads _myMC, so it depends on OnNavigatedTo having set the controller.
        /// </summary>
        public void ShowError(String sHeader, String sMessage)
        {
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow errorWindow = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);

                errorWindow.Owner = Application.Current.MainWindow;
                errorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                errorWindow.ShowDialog();
            }

        }

        #endregion

        #endregion
    }
}
