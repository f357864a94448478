/*
 * Backs the brake settings page for one online motion controller. On navigation it finds the
 * drive, registers its load and save routines with the menu, adds its toolbar buttons and loads
 * the brake parameters. Two SettingsBrake instances hold the values being edited and the values
 * last confirmed by the drive, and each color property compares them to mark pending edits. The
 * upload and download commands do confirmed network reads and writes, refreshing the confirmed
 * copy from each result. On leaving, unsent edits can be reviewed, the edited values go back into
 * the controller model, and the toolbar and menu delegates are reset.
 */
using MCManager;
using MCManager.Models;
using MCLocalization.Resources;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Input;
using System.Linq;
using MCSettings.Models;
using MCManager.Views;
using MCSettings.Views;
using Telerik.Windows.Controls;
using System.Windows;

namespace MCSettings.ViewModels
{
    /// The actual implementation as recorded in the ViewModel.
    public class BrakeSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// Attributes
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Shared manager singleton, used here to find the online controller by name and to record
        /// the current drive name.
        /// </summary>
        private MCManagerClass _mcManager;
        /// <summary>
        /// Controller this page edits. It is set in OnNavigatedTo from the "ID" navigation
        /// parameter and stays null until then.
        /// </summary>
        private MotionController _myMC;

        /// <summary>
        /// Values the user edits, exposed by the bound properties. GetParameters replaces it with
        /// the instance held by the controller's ConfigHelper, and SaveParameters hands it back
        /// there.
        /// </summary>
        private SettingsBrake _settings;
        /// <summary>
        /// Values as last confirmed by the drive, taken from each object's SyncValue. A value
        /// differs from this copy exactly when its color getter returns the modified brush and when
        /// AreNotSynchedValues counts it.
        /// </summary>
        private SettingsBrake _settingsSynch;        
        private DataTransformer _dt;
        /// <summary>
        /// Brushes returned by the color properties: _base when the edited and confirmed values
        /// match, _modified when they differ.
        /// </summary>
        private SolidColorBrush _base;
        private SolidColorBrush _modified;
        /// <summary>
        /// Visible only in the variable brake mode. SetFieldsVisibility recomputes it on every
        /// BrakeMode change.
        /// </summary>
        private Visibility _isVariableBrake;
        /// <summary>
        /// Visible when both the duty cycle and the full release time objects exist. When it is not
        /// visible, those two values are not loaded, not compared, not listed for review and not
        /// stored back.
        /// </summary>
        private Visibility _isBrakeModeFunctionalityAvailable;
        /// <summary>
        /// True when the GPO mapping object exists. It selects the sub-index layout for the two
        /// delay registers and drives the three mapping visibility properties.
        /// </summary>
        private bool _isAvailableGPIOMappingParameters;
        /// <summary>
        /// True when the brake entry found in the cached mapping objects matches the one read from
        /// the network. It is only recomputed when the mapping object exists.
        /// </summary>
        private bool _isBrakeInputSync;
        /// <summary>
        /// Sub-index, starting at 1, of the first GPO mapping entry set to the brake function, or
        /// NOT_CONFIGURED_TO_ANY_GPO when no entry is.
        /// </summary>
        private Byte _brakeOutputIndex;
        /// <summary>
        /// Sub-index 0x00 of the GPO mapping register. Its value is the number of mapping entries
        /// that GetParameters scans.
        /// </summary>
        private MCObject _gpoMappingParameter_mcObj;
        /// <summary>
        /// The toolbar's own upper collection, changed in place while this page is shown.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        /// <summary>
        /// Copy of the upper items taken before this page adds its buttons. removeToolbarIcons puts
        /// it back.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        /// <summary>
        /// Labels shown in the review dialogs. OnSaveValues also finds the entries to write by
        /// comparing ValueInfo.Name with these same constants, so each one is both a label and a
        /// lookup key.
        /// </summary>
        private const String sCDelayBefore = "Delay before release break";
        private const String sCDelayAfter = "Delay after enable break";
        private const String sCDutyCycle = "Voltage % rest of the time";
        private const String sCFullReleaseBrakeTime = "Time at full voltage";
        /// <summary>
        /// Brake mode choices. The constant mode pins the duty cycle at 100 percent and hides the
        /// variable-mode fields.
        /// </summary>
        private const String sCConstantBrake = "Constant voltage";
        private const String sCVariableBrake = "Variable voltage";

        /// Constants
        private const String REGISTER_BRAKE_OPTIONS_INDEX = "0x2A05";
        /// <summary>
        /// Sub-indices of the brake options register. The two delay values sit at 0x02/0x03 when
        /// the GPO mapping object exists and at 0x03/0x04 otherwise. Every access picks the pair
        /// through _isAvailableGPIOMappingParameters.
        /// </summary>
        private const String REGISTER_BRAKE_OPTIONS_SUBINDEX_AVAILABLE = "0x01";

        private const String REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_BEFORE_RELEASE_BRAKE_NEW = "0x02";
        private const String REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_AFTER_RELEASE_BRAKE_NEW = "0x03";

        private const String REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_BEFORE_RELEASE_BRAKE_OLD = "0x03";
        private const String REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_AFTER_RELEASE_BRAKE_OLD = "0x04";

        /// <summary>
        /// These two sub-indices are the same in both layouts.
        /// </summary>
        private const String REGISTER_BRAKE_OPTIONS_SUBINDEX_DUTY_CYCLE = "0x04";
        private const String REGISTER_BRAKE_OPTIONS_SUBINDEX_FULL_RELEASE_BRAKE_TIME = "0x05";

        private const String DEFAULT_TIME_UNITS_TEXT = "ms";
        private const String DEFAULT_PERCENTAGE_UNITS_TEXT = "%";

        /// <summary>
        /// Raw duty cycle range on the drive. 2047 is full scale and corresponds to 100 percent in
        /// the conversion helpers.
        /// </summary>
        private const UInt16 DUTY_CYCLE_MIN_VALUE = 0;
        private const UInt16 DUTY_CYCLE_MAX_VALUE = 2047;

        /// <summary>
        /// Sub-index 0x00 of this register holds the entry count. Entries from 0x01 upward each
        /// hold the function mapped to one output.
        /// </summary>
        private const String REGISTER_GPO_MAPPING_PARAMETER_INDEX = "0x2A11";
        private const String REGISTER_GPO_MAPPING_PARAMETER_SUBINDEX_VALUE = "0x00";
        /// <summary>
        /// Index value meaning that the brake function is mapped to no output.
        /// </summary>
        private const Byte NOT_CONFIGURED_TO_ANY_GPO = 0;

        /// Constructor
        public BrakeSettingsViewModel()
        {
            // The region manager comes from the Prism service locator. Both settings objects start
            // empty and are only filled by GetParameters after navigation.
            _regionManager = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();
            _settings = new SettingsBrake();
            _settingsSynch = new SettingsBrake();
            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);
            // Each command wraps one handler below. Toolbar buttons and review dialogs bind to
            // these commands.
            ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);
            SaveValuesCommand = new DelegateCommand<object>(OnSaveValues);
            ReviewValuesCommand = new DelegateCommand<object>(OnReviewValues);
            ReadValuesCommand = new DelegateCommand<object>(OnReadValues);
            IONavigationCommand = new DelegateCommand<object>(OnIONavigate);
        }

        /// <summary>Public Properties</summary>
        public string HeaderImage
        {
            get
            {
                // Resolves the header image path through the shared converter, passing the file
                // name as the converter parameter.
                return (string)ResourceNames.ImageConverter.Convert(null, null, "brake_48.png", null);
            }
        }

        public string InfoImage
        {
            get
            {
                return "../Resources/info_small.png";
            }
        }

        public string WarningImage
        {
            get
            {
                return "../Resources/warning_small.png";
            }
        }

        public String IOImage
        {
            get
            {
                return (String)ResourceNames.ImageConverter.Convert(null, null, "io_24.png", null);
            }
        }

        public string DelayBefore
        {
            set
            {
                // The setter raises the value and its color. The color depends on the edited value
                // and on the confirmed copy, so both must refresh together.
                _settings.DelayBefore = value;
                OnPropertyChanged(() => DelayBefore);
                OnPropertyChanged(() => DelayBeforeColor);
            }
            get
            {
                return _settings.DelayBefore;
            }

        }

        public System.Windows.Media.Brush DelayBeforeColor
        {
            get
            {
                // Plain string comparison, so "05" and "5" count as different.
                if (_settings.DelayBefore != _settingsSynch.DelayBefore)
                    return _modified;
                else
                    return _base;
            }
        }
        public string DelayAfter
        {
            set
            {
                _settings.DelayAfter = value;
                OnPropertyChanged(() => DelayAfter);
                OnPropertyChanged(() => DelayAfterColor);
            }
            get
            {
                return _settings.DelayAfter;
            }

        }
        public Brush DelayAfterColor
        {
            get
            {
                if (_settings.DelayAfter != _settingsSynch.DelayAfter)
                    return _modified;
                else
                    return _base;
            }
        }

        /// <summary>
        /// Held in percent (0–100), not as the raw drive value. Conversion happens only when
        /// reading from or writing to the drive.
        /// </summary>
        public double DutyCycle
        {
            set
            {
                _settings.DutyCycle = value;
                OnPropertyChanged(() => DutyCycle);
                OnPropertyChanged(() => DutyCycleColor);
            }
            get
            {
                return _settings.DutyCycle;
            }

        }
        
        public Brush DutyCycleColor
        {
            get
            {
                // Compared as doubles. Both sides come from GetDutyCyclePercentageFromValue, which
                // rounds to whole percents, so equal raw values always compare equal.
                if (_settings.DutyCycle != _settingsSynch.DutyCycle)
                    return _modified;
                else
                    return _base;
            }
        }

        public string FullReleaseBrakeTime
        {
            set
            {
                _settings.FullReleaseBrakeTime = value;
                OnPropertyChanged(() => FullReleaseBrakeTime);
                OnPropertyChanged(() => FullReleaseBrakeTimeColor);
            }
            get
            {
                return _settings.FullReleaseBrakeTime;
            }

        }

        public Brush FullReleaseBrakeTimeColor
        {
            get
            {
                if (_settings.FullReleaseBrakeTime != _settingsSynch.FullReleaseBrakeTime)
                    return _modified;
                else
                    return _base;
            }
        }

        public Visibility IsVariableBrake
        {
            get
            {
                return _isVariableBrake;
            }
            set
            {
                _isVariableBrake = value;
                OnPropertyChanged(() => IsVariableBrake);
            }
        }

        public Visibility IsBrakeModeFunctionalityAvailable 
        {
            get
            {
                return _isBrakeModeFunctionalityAvailable;
            }
            set
            {
                // Leaving the visible state forces constant mode. Through BrakeMode, this sets
                // DutyCycle to 100 percent, so a drive without the variable fields is always shown
                // at full voltage.
                _isBrakeModeFunctionalityAvailable = value;
                if (_isBrakeModeFunctionalityAvailable != Visibility.Visible)
                    BrakeMode = sCConstantBrake;
                OnPropertyChanged(() => IsBrakeModeFunctionalityAvailable);
            }
        }

        public String BrakeMode
        {
            set
            {
                // Choosing constant mode overwrites DutyCycle with
                // GetDutyCyclePercentageFromValue(2047), which is 100. If the confirmed duty cycle
                // is lower, DutyCycleColor then shows the modified brush and the change is offered
                // for download.
                _settings.BrakeMode = value;
                if (_settings.BrakeMode == sCConstantBrake)
                    DutyCycle = GetDutyCyclePercentageFromValue(DUTY_CYCLE_MAX_VALUE);

                // SetFieldsVisibility updates IsVariableBrake through its setter, which already
                // raises its own notification.
                SetFieldsVisibility(_settings.BrakeMode);
                OnPropertyChanged(() => BrakeMode);
                OnPropertyChanged(() => IsVariableBrake);
            }
            get
            {
                return _settings.BrakeMode;
            }
        }

        public ObservableCollection<String> BrakeModeValues
        {
            set
            {
                _settings.BrakeModeValues = value;
                OnPropertyChanged(() => BrakeModeValues);
            }
            get
            {
                return _settings.BrakeModeValues;
            }
        }

        public String BrakeGPO
        {
            get
            {
                // Label for the mapped output, or "None" when no entry maps the brake.
                return GetOutputByValue(_brakeOutputIndex);
            }
        }

        public Visibility IsOldGPIOConfigurationVisibility
        {
            get
            {
                // Old-style configuration text is shown only when the mapping object is missing.
                if (_isAvailableGPIOMappingParameters)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }
        public Visibility IsBrakeOutputConfiguredVisibility
        {
            get
            {
                // When mapping is available, exactly one of the configured and not-configured
                // panels is visible. When it is missing, both are collapsed.
                if (_isAvailableGPIOMappingParameters && _brakeOutputIndex != NOT_CONFIGURED_TO_ANY_GPO)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        public Visibility IsBrakeOutputNotConfiguredVisibility
        {
            get
            {
                if (_isAvailableGPIOMappingParameters && _brakeOutputIndex == NOT_CONFIGURED_TO_ANY_GPO)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Brush IsBrakeInputColor
        {
            get
            {
                // Base color when the cached and network brake mappings agree, modified color
                // otherwise.
                if (_isBrakeInputSync)
                    return _base;
                else
                    return _modified;
            }
        }

        /// <summary>
        /// Always true, so Prism reuses the existing instance for any navigation request to this
        /// view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is bound: no controller, no delegates, no toolbar
            // and no values.
            if (navigationContext.Parameters["ID"] != null)
            {
                String driveID = navigationContext.Parameters["ID"];
                // The drive is looked up among the online controllers by the name passed as ID.
                _myMC = _mcManager.getOnlineMCByName(driveID);
                _mcManager.CurrentDriveInfo.Name = driveID;

                // Link to GlobalGetParameters method to update parameter values when needed
                MCMenu.Instance.addGetParametersDelegate(GetParameters);
                // These menu delegates let global load and save actions call this page.
                // OnNavigatedFrom replaces them with null.
                MCMenu.Instance.addSaveParametersDelegate(SaveParameters);
                // The toolbar is built before loading values, because addToolbarIcons reads the
                // drive state to set up the enable and fault reset buttons.
                addToolbarIcons();

                GetParameters();
            }
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                // When the connection is lost, neither the review dialog nor SaveParameters runs.
                // The finally block still restores the toolbar and clears the delegates.
                if (!_myMC.ConnectionLost)
                {
                    if (AreNotSynchedValues()) //check if exist changed but not commited values
                    {
                        // true limits the review to values that differ from the drive.
                        // SaveValuesCommand is passed so the dialog can route a download to
                        // OnSaveValues.
                        SaveValuesReview sv = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);

                        // The review data is handed over through the MainRegion context, which is
                        // set before the window is created.
                        _regionManager.Regions["MainRegion"].Context = sv;
                        LeaveSettingWindow w = new LeaveSettingWindow();
                        w.Header = "Values Review";
                        w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        w.Owner = Application.Current.MainWindow;
                        w.ResizeMode = ResizeMode.NoResize;
                        // ShowDialog blocks, so SaveParameters below only runs after the user
                        // closes the window, whatever the user chose.
                        w.ShowDialog();
                    }
                    // Save parameter values back into Model
                    SaveParameters();
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }
            finally
            {
                // Runs even after an exception, so the shared toolbar never keeps this page's
                // buttons.
                removeToolbarIcons();
                //  Remove GlobalGetParameters(), in case it has been set
                MCMenu.Instance.addGetParametersDelegate(null);
                // Passing null replaces the delegates registered in OnNavigatedTo.
                MCMenu.Instance.addSaveParametersDelegate(null);
            }
        }

        public bool KeepAlive
        {
            // false tells Prism to remove this view from its region on navigation away.
            get { return false; }
        }

        /// <summary>Public Commands</summary>
        public ICommand ToolbarEnableCommand
        {
            get;
            private set;
        }
        public void OnToolbarEnable(object arg)
        {
            // The button's current text decides the action. With the Enable text it requests
            // OperationEnabled and switches to the Disable look. With the Disable text it requests
            // SwitchOn and switches back. If _myMC is null or the state change throws, the text
            // stays as it was.
            ToolbarButton enableMotorToolbarItem = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if (enableMotorToolbarItem != null)
            {
                try
                {
                    if (enableMotorToolbarItem.Text == ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.OperationEnabled);
                            enableMotorToolbarItem.setText(ResourceTexts.DisableMotorText);
                            enableMotorToolbarItem.setImage("../Resources/toolbar_disable.png");
                            enableMotorToolbarItem.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (enableMotorToolbarItem.Text == ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOn);
                            enableMotorToolbarItem.setText(ResourceTexts.EnableMotorText);
                            enableMotorToolbarItem.setImage("../Resources/toolbar_enable.png");
                            enableMotorToolbarItem.setToolTip(ResourceTexts.EnableMotorDescriptionText);
                        }
                    }
                }
                catch (Exception e)
                {
                    ShowError("Error found", e.Message);
                }
            }
        }
        public ICommand FaultResetCommand
        {
            get;
            private set;
        }
        public void OnFaultReset(object arg)
        {
            ToolbarButton faultResetToolbarItem = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton enableMotorToolbarItem = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            // Acts only when both toolbar buttons exist and a controller is bound.
            if (faultResetToolbarItem != null && enableMotorToolbarItem != null && _myMC != null)
            {
                try
                {
                    // Requesting SwitchOnDisabled is the reset. Afterwards fault reset is disabled
                    // and enable is re-enabled. A failure keeps the button states and shows a
                    // generic message.
                    _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOnDisabled);
                    faultResetToolbarItem.IsEnabled = false;
                    enableMotorToolbarItem.IsEnabled = true;
                }
                catch
                {
                    ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                }
            }
        }
        public ICommand ReadValuesCommand
        {
            get;
            private set;
        }
        public void OnReadValues(object arg)
        {
            // Asks for confirmation only when an upload would overwrite edits that are not yet on
            // the drive. Otherwise it reads at once.
            if (AreNotSynchedValues())
            {
                String sHeader = "Upload from drive";
                String sMessage = "Actual modified values will be lost.\n" +
                                    "Continue anyway?";
                UserInteractionWindow loadWindow = new UserInteractionWindow(UserWindowType.YesNo, sHeader, sMessage);
                loadWindow.Owner = Application.Current.MainWindow;
                loadWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The read runs from the Closed handler, so the user's choice is known by then.
                loadWindow.Closed += new EventHandler<WindowClosedEventArgs>(OnClosedRead);
                loadWindow.ShowDialog();
            }
            else
                OnClosedRead(null, null);
        }
        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // A null argument marks the direct call from OnReadValues. From the dialog, only a
            // true DialogResult proceeds; false and null both cancel.
            if (e == null || (e.DialogResult != false && e.DialogResult != null))
            {
                ObservableCollection<MCObjectIOResult> ioResults = new ObservableCollection<MCObjectIOResult>();
                try
                {
                    // The object comes from the controller's cache with the layout-dependent
                    // sub-index. The confirmed read returns a result whose Object carries both
                    // Value and SyncValue.
                    MCObject delayBeforeMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, _isAvailableGPIOMappingParameters ? REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_BEFORE_RELEASE_BRAKE_NEW : REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_BEFORE_RELEASE_BRAKE_OLD);
                    if (delayBeforeMCObj != null)
                    {
                        MCObjectIOResult ioResultDelayBefore = _myMC.readMCObjectFromNetworkConfirmed(delayBeforeMCObj);
                        UInt16 u16ResultValue = _dt.getNumericValueU16(ioResultDelayBefore.Object.Value);
                        // Setting through the property updates the edited copy and raises its
                        // color. The confirmed copy changes on the next line, so the color is
                        // raised again afterwards.
                        DelayBefore = u16ResultValue.ToString();
                        UInt16 u16SyncResultValue = _dt.getNumericValueU16(ioResultDelayBefore.Object.SyncValue);
                        _settingsSynch.DelayBefore = u16SyncResultValue.ToString();
                        OnPropertyChanged(() => DelayBeforeColor);
                        ioResults.Add(ioResultDelayBefore);
                    }

                    MCObject delayAfterMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, _isAvailableGPIOMappingParameters ? REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_AFTER_RELEASE_BRAKE_NEW : REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_AFTER_RELEASE_BRAKE_OLD);
                    if (delayAfterMCObj != null)
                    {
                        MCObjectIOResult ioResultDelayAfter = _myMC.readMCObjectFromNetworkConfirmed(delayAfterMCObj);
                        UInt16 u16ResultValue = _dt.getNumericValueU16(ioResultDelayAfter.Object.Value);
                        DelayAfter = u16ResultValue.ToString();
                        UInt16 u16SyncResultValue = _dt.getNumericValueU16(ioResultDelayAfter.Object.SyncValue);
                        _settingsSynch.DelayAfter = u16SyncResultValue.ToString();
                        OnPropertyChanged(() => DelayAfterColor);
                        ioResults.Add(ioResultDelayAfter);
                    }

                    // Here the duty cycle and full release time are read whenever the objects
                    // exist, without checking IsBrakeModeFunctionalityAvailable. The raw value is
                    // converted to percent.
                    MCObject dutyCycleMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, REGISTER_BRAKE_OPTIONS_SUBINDEX_DUTY_CYCLE);
                    if (dutyCycleMCObj != null)
                    {
                        MCObjectIOResult ioResultDutyCycle = _myMC.readMCObjectFromNetworkConfirmed(dutyCycleMCObj);
                        UInt16 u16ResultValue = _dt.getNumericValueU16(ioResultDutyCycle.Object.Value);
                        DutyCycle = GetDutyCyclePercentageFromValue(u16ResultValue);
                        UInt16 u16SyncResultValue = _dt.getNumericValueU16(ioResultDutyCycle.Object.SyncValue);
                        _settingsSynch.DutyCycle = GetDutyCyclePercentageFromValue(u16SyncResultValue);
                        OnPropertyChanged(() => DutyCycleColor);
                        ioResults.Add(ioResultDutyCycle);
                    }

                    MCObject fullReleaseTimeMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, REGISTER_BRAKE_OPTIONS_SUBINDEX_FULL_RELEASE_BRAKE_TIME);
                    if (fullReleaseTimeMCObj != null)
                    {
                        MCObjectIOResult ioResultFullReleaseTime = _myMC.readMCObjectFromNetworkConfirmed(fullReleaseTimeMCObj);
                        UInt16 u16ResultValue = _dt.getNumericValueU16(ioResultFullReleaseTime.Object.Value);
                        FullReleaseBrakeTime = u16ResultValue.ToString();
                        UInt16 u16SyncResultValue = _dt.getNumericValueU16(ioResultFullReleaseTime.Object.SyncValue);
                        _settingsSynch.FullReleaseBrakeTime = u16SyncResultValue.ToString();
                        OnPropertyChanged(() => FullReleaseBrakeTimeColor);
                        ioResults.Add(ioResultFullReleaseTime);
                    }
                }
                catch (Exception Exc)
                {
                    ShowError("Error found", Exc.Message);
                }

                // Successful objects and errors are split out of the collected results. Errors are
                // printed, and the read objects are stored as the controller's network values.
                ObservableCollection<MCObject> lowResults = _myMC.getObjectsfromIOResult(ioResults);
                ObservableCollection<MCObjectErrorInfo> lowErrors = _myMC.getErrorsfromIOResult(ioResults);
                if (lowErrors.Count > 0)
                    _myMC.printReadErrors(lowErrors);
                _myMC.setControllerNetworkValues(lowResults);
            }
        }
        private bool AreNotSynchedValues()
        {
            // Both delays always count. Duty cycle and full release time only count when brake
            // mode functionality is visible, matching what the review dialogs list.
            if (_settingsSynch.DelayBefore != _settings.DelayBefore ||
                _settingsSynch.DelayAfter != _settings.DelayAfter ||
                (_isBrakeModeFunctionalityAvailable == Visibility.Visible &&
                (_settingsSynch.DutyCycle != _settings.DutyCycle ||
                _settingsSynch.FullReleaseBrakeTime != _settings.FullReleaseBrakeTime)))
                return true;
            return false;
        }
        public ICommand ReviewValuesCommand
        {
            get;
            private set;
        }
        public void OnReviewValues(object arg)
        {
            // false lists every value together with its sync state, not only the changed ones.
            SaveValuesReview sv = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);

            _regionManager.Regions["MainRegion"].Context = sv;
            Save2DriveReviewWindow w = new Save2DriveReviewWindow();
            w.Header = "Values Review";
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.Owner = Application.Current.MainWindow;
            w.ResizeMode = ResizeMode.NoResize;
            w.ShowDialog();
        }
        public ICommand SaveValuesCommand
        {
            get;
            private set;
        }
        public void OnSaveValues(object arg)
        {
            // A null argument does nothing. Otherwise arg must be a List<Object> with the commit
            // flag at index 0 and the ValueInfo collection at index 1.
            if (arg == null)
                return;

            List<Object> args = (List<Object>)arg;
            Boolean bCommitParameters = Convert.ToBoolean(args.ElementAt(0));
            ObservableCollection<ValueInfo> values = (ObservableCollection<ValueInfo>)args.ElementAt(1);

            ObservableCollection<MCObjectIOResult> ioResults = new ObservableCollection<MCObjectIOResult>();
            try
            {
                // Finds the entry by its label constant. A missing or inactive entry is skipped,
                // so the dialog controls which values get written.
                ValueInfo infoDelayBefore = values.FirstOrDefault(value => { return value.Name == sCDelayBefore; });
                if (infoDelayBefore != null && infoDelayBefore.IsActive)
                {
                    MCObject delayBeforeMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, _isAvailableGPIOMappingParameters ? REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_BEFORE_RELEASE_BRAKE_NEW : REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_BEFORE_RELEASE_BRAKE_OLD);
                    if (delayBeforeMCObj != null)
                    {
                        // The edited text is written with a confirmed write. The confirmed copy is
                        // then refreshed from the SyncValue the write returns, which clears the
                        // modified color once the drive accepts the value.
                        delayBeforeMCObj.Value = DelayBefore;
                        MCObjectIOResult ioResult1 = _myMC.writeMCObjectToNetworkConfirmed(delayBeforeMCObj);
                        UInt16 u16ResultValue = _dt.getNumericValueU16(ioResult1.Object.SyncValue);
                        _settingsSynch.DelayBefore = u16ResultValue.ToString();
                        OnPropertyChanged(() => DelayBeforeColor);
                        ioResults.Add(ioResult1);
                    }
                }

                ValueInfo infoDelayAfter = values.FirstOrDefault(value => { return value.Name == sCDelayAfter; });
                if (infoDelayAfter != null && infoDelayAfter.IsActive)
                {
                    MCObject delayAfterMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, _isAvailableGPIOMappingParameters ? REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_AFTER_RELEASE_BRAKE_NEW : REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_AFTER_RELEASE_BRAKE_OLD);
                    if (delayAfterMCObj != null)
                    {
                        delayAfterMCObj.Value = DelayAfter;
                        MCObjectIOResult ioResult2 = _myMC.writeMCObjectToNetworkConfirmed(delayAfterMCObj);
                        UInt16 u16ResultValue = _dt.getNumericValueU16(ioResult2.Object.SyncValue);
                        _settingsSynch.DelayAfter = u16ResultValue.ToString();
                        OnPropertyChanged(() => DelayAfterColor);
                        ioResults.Add(ioResult2);
                    }
                }

                ValueInfo infoDutyCycle = values.FirstOrDefault(value => { return value.Name == sCDutyCycle; });
                if (infoDutyCycle != null && infoDutyCycle.IsActive)
                {
                    MCObject dutyCycleMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, REGISTER_BRAKE_OPTIONS_SUBINDEX_DUTY_CYCLE);
                    if (dutyCycleMCObj != null)
                    {
                        // Percent is converted to raw before writing. For example, 50 percent
                        // gives 50 × 2047 / 100 = 1023.5, and Math.Round rounds half to even,
                        // giving 1024. Reading 1024 back gives 50.02, which rounds to 50, so the
                        // value shows as in sync.
                        dutyCycleMCObj.Value = GetDutyCycleValueFromPercentage(DutyCycle).ToString();
                        MCObjectIOResult ioResult3 = _myMC.writeMCObjectToNetworkConfirmed(dutyCycleMCObj);
                        UInt16 u16ResultValue = _dt.getNumericValueU16(ioResult3.Object.SyncValue);
                        _settingsSynch.DutyCycle = GetDutyCyclePercentageFromValue(u16ResultValue);
                        OnPropertyChanged(() => DutyCycleColor);
                        ioResults.Add(ioResult3);
                    }
                }

                ValueInfo infoFullReleaseTime = values.FirstOrDefault(value => { return value.Name == sCFullReleaseBrakeTime; });
                if (infoFullReleaseTime != null && infoFullReleaseTime.IsActive)
                {
                    MCObject fullReleaseTimeMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, REGISTER_BRAKE_OPTIONS_SUBINDEX_FULL_RELEASE_BRAKE_TIME);
                    if (fullReleaseTimeMCObj != null)
                    {
                        fullReleaseTimeMCObj.Value = FullReleaseBrakeTime;
                        MCObjectIOResult ioResult4 = _myMC.writeMCObjectToNetworkConfirmed(fullReleaseTimeMCObj);
                        UInt16 u16ResultValue = _dt.getNumericValueU16(ioResult4.Object.SyncValue);
                        _settingsSynch.FullReleaseBrakeTime = u16ResultValue.ToString();
                        OnPropertyChanged(() => FullReleaseBrakeTimeColor);
                        ioResults.Add(ioResult4);
                    }
                }
            }
            catch (Exception Exc)
            {
                ShowError("Error found", Exc.Message);
            }

            ObservableCollection<MCObject> lowResults = _myMC.getObjectsfromIOResult(ioResults);
            ObservableCollection<MCObjectErrorInfo> lowErrors = _myMC.getErrorsfromIOResult(ioResults);
            if (lowErrors.Count > 0)
                _myMC.printWriteErrors(lowErrors);
            _myMC.setControllerNetworkValues(lowResults);
            // The commit runs after the writes even if some of them failed. A commit failure shows
            // its own message.
            if (bCommitParameters)
            {
                try
                {
                    _myMC.CommitParameters();
                }
                catch (Exception)
                {
                    ShowError("Save Values", "Unable to Commit Parameters to Drive");
                }
            }
        }
        public ICommand IONavigationCommand
        {
            get;
            set;
        }
        public void OnIONavigate(object arg)
        {
            // The tree node path is built from the drive name so that the navigation tree selects
            // the IO settings of the same drive.
            String driveNodePath = "Online Drives/" + _myMC.Name + "/Settings/IO";
            String target = "IOSettings";
            if (driveNodePath != "")
            {
                Tree.Instance.SelectNode(driveNodePath);
            }
            UriQuery uri = new UriQuery();
            // The IO page receives this drive's object ID and type as query parameters, the same
            // way this page received its ID.
            uri.Add("ID", _myMC.NavInfo.object_id);
            uri.Add("Type", _myMC.NavInfo.type.ToString());
            _regionManager.RequestNavigate("MainRegion", new Uri(target + uri.ToString(), UriKind.Relative));
        }

        /// <summary>Private and other Methods</summary>
        private void GetParameters()
        {
            try
            {
                // Edits from here on go to the brake settings held by the controller's
                // ConfigHelper.
                _settings = _myMC.ConfigHelper.BrakeSettings;

                _gpoMappingParameter_mcObj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, REGISTER_GPO_MAPPING_PARAMETER_SUBINDEX_VALUE);
                // A missing mapping object means the older sub-index layout for the delays and the
                // old-style GPIO text.
                _isAvailableGPIOMappingParameters = _gpoMappingParameter_mcObj == null ? false : true;

                if (_isAvailableGPIOMappingParameters)
                {
                    _brakeOutputIndex = NOT_CONFIGURED_TO_ANY_GPO;
                    // Entry 0 holds the number of mapping entries. Entries 1 through that count
                    // are scanned.
                    UInt16 u16GPOLength = _dt.getNumericValueU16(_gpoMappingParameter_mcObj.Value);
                    for (Byte u8Iterator = 1; u8Iterator <= u16GPOLength; u8Iterator++)
                    {
                        // The sub-index string is built in hexadecimal, so entry 10 becomes "0xA".
                        // This first scan uses the cached objects.
                        MCObject mcObj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + u8Iterator.ToString("X"));
                        // The first entry whose value equals the brake mapping wins, and later
                        // matches are ignored.
                        if (_dt.getNumericValueU16(mcObj.Value) == (UInt16)GPOMappingParameter.MAPPING_BRAKE)
                        {
                            _brakeOutputIndex = u8Iterator;
                            break;
                        }
                    }

                    //Check if there is any input/output conflict 
                    Byte u8InputIndex = NOT_CONFIGURED_TO_ANY_GPO;
                    // The second scan repeats the search on values read from the network, to
                    // detect a brake mapping that differs between the model and the drive.
                    for (Byte u8Iterator = 1; u8Iterator <= u16GPOLength; u8Iterator++)
                    {
                        MCObject mcObj = _myMC.readMCObjectFromNetwork(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + u8Iterator.ToString("X"));
                        if (_dt.getNumericValueU16(mcObj.Value) == (UInt16)GPOMappingParameter.MAPPING_BRAKE)
                        {
                            u8InputIndex = u8Iterator;
                            break;
                        }
                    }

                    // Also true when neither scan finds the brake, because both indices then stay
                    // at 0.
                    _isBrakeInputSync = _brakeOutputIndex == u8InputIndex;
                }
                // Notifications are raised after both indices are known, so the panels and the
                // color refresh together.
                OnPropertyChanged(() => IsOldGPIOConfigurationVisibility);
                OnPropertyChanged(() => IsBrakeOutputConfiguredVisibility);
                OnPropertyChanged(() => IsBrakeOutputNotConfiguredVisibility);
                OnPropertyChanged(() => BrakeGPO);
                OnPropertyChanged(() => IsBrakeInputColor);

                // Loading reads the cached objects only: Value fills the edited copy and SyncValue
                // fills the confirmed copy. No network access happens here apart from the mapping
                // scan above.
                MCObject delayBeforeMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, _isAvailableGPIOMappingParameters ? REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_BEFORE_RELEASE_BRAKE_NEW : REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_BEFORE_RELEASE_BRAKE_OLD);
                if (delayBeforeMCObj != null)
                {
                    UInt16 u16DelayBeforeResultValue = _dt.getNumericValueU16(delayBeforeMCObj.Value);
                    DelayBefore = u16DelayBeforeResultValue.ToString();
                    UInt16 u16DelayBeforeSynchResultValue = _dt.getNumericValueU16(delayBeforeMCObj.SyncValue);
                    _settingsSynch.DelayBefore = u16DelayBeforeSynchResultValue.ToString();
                }

                MCObject delayAfterMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, _isAvailableGPIOMappingParameters ? REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_AFTER_RELEASE_BRAKE_NEW : REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_AFTER_RELEASE_BRAKE_OLD);
                if (delayAfterMCObj != null)
                {
                    UInt16 u16DelayAfterResultValue = _dt.getNumericValueU16(delayAfterMCObj.Value);
                    DelayAfter = u16DelayAfterResultValue.ToString();
                    UInt16 u16DelayAfterSynchResultValue = _dt.getNumericValueU16(delayAfterMCObj.SyncValue);
                    _settingsSynch.DelayAfter = u16DelayAfterSynchResultValue.ToString();
                }

                // Both objects are fetched before the visibility update, because brake mode
                // availability depends on both of them existing.
                MCObject dutyCycleMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, REGISTER_BRAKE_OPTIONS_SUBINDEX_DUTY_CYCLE);
                MCObject fullReleaseBrakeTimeMCObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, REGISTER_BRAKE_OPTIONS_SUBINDEX_FULL_RELEASE_BRAKE_TIME);

                // This must run before the two blocks below, since they are guarded by its result.
                // When it collapses the mode, it also forces constant mode.
                UpdateBrakeModeVisibility(dutyCycleMCObj, fullReleaseBrakeTimeMCObj);

                //duty cycle
                if (dutyCycleMCObj != null && _isBrakeModeFunctionalityAvailable == Visibility.Visible)
                {
                    UInt16 u16DutyCycleResultValue = _dt.getNumericValueU16(dutyCycleMCObj.Value);
                    DutyCycle = GetDutyCyclePercentageFromValue(u16DutyCycleResultValue);

                    UInt16 u16DutyCycleSynchResultValue = _dt.getNumericValueU16(dutyCycleMCObj.SyncValue);
                    _settingsSynch.DutyCycle = GetDutyCyclePercentageFromValue(u16DutyCycleSynchResultValue);
                }

                //full release brake time
                if (fullReleaseBrakeTimeMCObj != null && _isBrakeModeFunctionalityAvailable == Visibility.Visible)
                {
                    UInt16 u16FullReleaseBrakeTimeResultValue = _dt.getNumericValueU16(fullReleaseBrakeTimeMCObj.Value);
                    FullReleaseBrakeTime = u16FullReleaseBrakeTimeResultValue.ToString();

                    UInt16 u16FullReleaseBrakeTimeSynchResultValue = _dt.getNumericValueU16(fullReleaseBrakeTimeMCObj.SyncValue);
                    _settingsSynch.FullReleaseBrakeTime = u16FullReleaseBrakeTimeSynchResultValue.ToString();
                }

                // The mode is derived from the loaded percentage. A raw value of 2046 gives 99.95,
                // which rounds to 100, so the mode is constant. A raw value of 2036 gives 99.46,
                // which rounds to 99, so the mode is variable.
                BrakeMode = (DutyCycle == GetDutyCyclePercentageFromValue(DUTY_CYCLE_MAX_VALUE)) ? sCConstantBrake : sCVariableBrake;

                OnPropertyChanged("BrakeSettings");
            }
            catch (Exception Exc)
            {
                ShowError("Error found", Exc.Message);
            }

            // Runs even after an exception, so the colors reflect whatever was loaded.
            UpdateParametersColor();
        }
        private void SaveParameters()
        {
            try
            {
                // The edited settings object is handed back to ConfigHelper. The model objects are
                // then updated without any network access, using the same layout choice as when
                // loading.
                _myMC.ConfigHelper.BrakeSettings = _settings;

                _myMC.setObjectValue(REGISTER_BRAKE_OPTIONS_INDEX, _isAvailableGPIOMappingParameters ? REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_BEFORE_RELEASE_BRAKE_NEW : REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_BEFORE_RELEASE_BRAKE_OLD, DelayBefore);
                _myMC.setObjectValue(REGISTER_BRAKE_OPTIONS_INDEX, _isAvailableGPIOMappingParameters ? REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_AFTER_RELEASE_BRAKE_NEW : REGISTER_BRAKE_OPTIONS_SUBINDEX_DELAY_AFTER_RELEASE_BRAKE_OLD, DelayAfter);
                // Duty cycle and full release time are stored only when the drive has them. The
                // duty cycle is converted back to its raw value.
                if (_isBrakeModeFunctionalityAvailable == Visibility.Visible)
                {
                    _myMC.setObjectValue(REGISTER_BRAKE_OPTIONS_INDEX, REGISTER_BRAKE_OPTIONS_SUBINDEX_DUTY_CYCLE, GetDutyCycleValueFromPercentage(DutyCycle).ToString());
                    _myMC.setObjectValue(REGISTER_BRAKE_OPTIONS_INDEX, REGISTER_BRAKE_OPTIONS_SUBINDEX_FULL_RELEASE_BRAKE_TIME, FullReleaseBrakeTime);
                }
            }
            catch (Exception Exc)
            {
                ShowError("Error found", Exc.Message);
            }
        }
        private void UpdateParametersColor()
        {
            // Raises all four colors at once, after both settings copies have been replaced.
            OnPropertyChanged(() => DelayBeforeColor);
            OnPropertyChanged(() => DelayAfterColor);
            OnPropertyChanged(() => DutyCycleColor);
            OnPropertyChanged(() => FullReleaseBrakeTimeColor);
        }

        private ObservableCollection<ValueInfo> CreateSavingValues(Boolean bOnlyChanged)
        {
            ObservableCollection<ValueInfo> values = new ObservableCollection<ValueInfo>();

            // Each entry holds the label, the confirmed value, the edited value, the units and
            // whether the two values match.
            values.Add(new ValueInfo(sCDelayBefore,
                _settingsSynch.DelayBefore, _settings.DelayBefore, DEFAULT_TIME_UNITS_TEXT, _settingsSynch.DelayBefore == _settings.DelayBefore));
            values.Add(new ValueInfo(sCDelayAfter,
                _settingsSynch.DelayAfter, _settings.DelayAfter, DEFAULT_TIME_UNITS_TEXT, _settingsSynch.DelayAfter == _settings.DelayAfter));
            if (IsBrakeModeFunctionalityAvailable == Visibility.Visible)
            {
                // Listed only when brake mode functionality is visible, with the full release time
                // before the duty cycle.
                values.Add(new ValueInfo(sCFullReleaseBrakeTime,
                _settingsSynch.FullReleaseBrakeTime, _settings.FullReleaseBrakeTime, DEFAULT_TIME_UNITS_TEXT, _settingsSynch.FullReleaseBrakeTime == _settings.FullReleaseBrakeTime));
                values.Add(new ValueInfo(sCDutyCycle,
                _settingsSynch.DutyCycle.ToString(), _settings.DutyCycle.ToString(), DEFAULT_PERCENTAGE_UNITS_TEXT, _settingsSynch.DutyCycle == _settings.DutyCycle));
            }
            // When only changed values are wanted, in-sync entries are dropped. The result can
            // then be empty.
            if (bOnlyChanged)
            {
                ObservableCollection<ValueInfo> valuesDifference = new ObservableCollection<ValueInfo>();
                foreach (ValueInfo info in values)
                {
                    if (!info.IsSync)
                        valuesDifference.Add(info);
                }
                values = valuesDifference;
            }

            return values;
        }

        private String GetOutputByValue(Byte u8Value)
        {
            String outputDescription = "";
            // Only the eight listed output values produce a label; any other index, such as one
            // larger than the listed outputs, gives "None".
            switch (u8Value)
            {
                case (Byte)EGPIOMappingValue.EGPIOM_GPO1:
                case (Byte)EGPIOMappingValue.EGPIOM_GPO2:
                case (Byte)EGPIOMappingValue.EGPIOM_GPO3:
                case (Byte)EGPIOMappingValue.EGPIOM_GPO4:
                case (Byte)EGPIOMappingValue.EGPIOM_GPO5:
                case (Byte)EGPIOMappingValue.EGPIOM_GPO6:
                case (Byte)EGPIOMappingValue.EGPIOM_GPO7:
                case (Byte)EGPIOMappingValue.EGPIOM_GPO8:
                    // The label uses the numeric index itself, so index 3 gives "GPO3".
                    outputDescription = "GPO" + u8Value.ToString();
                    break;
                default:
                    outputDescription = "None";
                    break;
            }
            return outputDescription;
        }

        private double GetDutyCyclePercentageFromValue(UInt16 dutyCycleValue)
        {
            try
            {
                UInt16 maxValue = DUTY_CYCLE_MAX_VALUE;
                // The input is clamped to 2047 before scaling, so out-of-range raw values show as
                // 100 percent.
                UInt16 normalizedDutyCycleValue = Math.Min(_dt.getNumericValueU16(dutyCycleValue.ToString()), maxValue);
                double dutyCyclePercentage = normalizedDutyCycleValue * 100.0 / maxValue;
                // Rounds to whole percent, so 1024 gives 50.024…, shown as 50. Any exception gives
                // 0.
                return Math.Round(dutyCyclePercentage, 0);
            }
            catch (Exception) { return 0.0; }
        }

        private UInt16 GetDutyCycleValueFromPercentage(double dutyCyclePercentage)
        {
            try
            {
                UInt16 maxValue = DUTY_CYCLE_MAX_VALUE;
                // The percentage is clamped to 100 before scaling, so the written value never
                // exceeds 2047. Any exception gives 0.
                UInt16 normalizedDutyCyclePercentageValue = Math.Min(_dt.getNumericValueU16(dutyCyclePercentage.ToString()), (UInt16)100);
                double dutyCycleValue = normalizedDutyCyclePercentageValue * (double)maxValue / 100.0;
                return (UInt16)Math.Round(dutyCycleValue, 0);
            }
            catch (Exception) { return 0; }
        }

        private void addToolbarIcons()
        {
            // Toolbar status updates stay off while the collections change. Every exit path turns
            // them back on.
            Toolbar.Instance.UpdateStatusEnabled = false;
            //save upper toolbar status because we change it but we will restore it later
            _upperToolbarItems = Toolbar.Instance.UpperItems;
            // The toolbar's upper collection is used by reference, so the buttons added below
            // appear in it directly.
            if (_upperToolbarItems == null)
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            // The backup is a separate collection holding only the items present before this
            // page's buttons, so clearing the live collection later does not empty it.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);
            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();
            // Without a bound controller, only the status flag is toggled and no buttons are
            // added.
            if (_myMC != null)
            {
                ToolbarButton motionTBButton = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null);
                _upperToolbarItems.Add(motionTBButton);
                ToolbarButton scopeTBButton = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null);
                _upperToolbarItems.Add(scopeTBButton);
                ToolbarButton composerTBButton = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null);
                _upperToolbarItems.Add(composerTBButton);
                ToolbarButton convsTBButton = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null);
                _upperToolbarItems.Add(convsTBButton);
                ToolbarSeparator toolsTBSep = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(toolsTBSep);
                COMMNETAPI.EStateMachineStatusManaged iCurrentState = COMMNETAPI.EStateMachineStatusManaged.Unknown;
                try
                {
                    // If the drive state can't be read, the method returns with only the tool
                    // buttons added. The enable, fault reset and lower upload/download buttons are
                    // then missing.
                    iCurrentState = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                {
                    try
                    {
                        ToolbarButton enableTBButton = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png",
                            ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);
                        ToolbarButton resetFaultTBButton = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png",
                            "Execute Fault Reset", FaultResetCommand);
                        // OperationEnabled shows the Disable look with reset off. Fault shows
                        // enable off and reset on. Every other state shows enable on and reset
                        // off.
                        if (iCurrentState == COMMNETAPI.EStateMachineStatusManaged.OperationEnabled)
                        {
                            enableTBButton = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png",
                                ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                            enableTBButton.IsEnabled = true;
                            resetFaultTBButton.IsEnabled = false;
                        }
                        else if (iCurrentState == COMMNETAPI.EStateMachineStatusManaged.Fault)
                        {
                            enableTBButton.IsEnabled = false;
                            resetFaultTBButton.IsEnabled = true;
                        }
                        else
                        {
                            enableTBButton.IsEnabled = true;
                            resetFaultTBButton.IsEnabled = false;
                        }
                        _upperToolbarItems.Add(enableTBButton);
                        ToolbarSeparator enableTBSep = new ToolbarSeparator("EnableSeparator");
                        _upperToolbarItems.Add(enableTBSep);
                        _upperToolbarItems.Add(resetFaultTBButton);
                        ToolbarSeparator resetFaultTBSep = new ToolbarSeparator("FaultResetSeparator");
                        _upperToolbarItems.Add(resetFaultTBSep);
                    }
                    catch (Exception)
                    { }
                }

                // Download opens the review dialog; upload goes through OnReadValues. Upload is
                // added first, so it appears first.
                ToolbarButton apiSaveTBButton = new ToolbarButton("BrakeSaveButton", "Download 'Brake' Settings to Drive", "../Resources/download.png",
                    "Save values to Drive", ReviewValuesCommand);
                ToolbarButton apiLoadTBButton = new ToolbarButton("BrakeLoadButton", "Upload 'Brake' Settings from Drive", "../Resources/upload.png",
                    "Load values from Drive", ReadValuesCommand);

                _lowerToolbarItems.Add(apiLoadTBButton);
                _lowerToolbarItems.Add(apiSaveTBButton);

                // The lower collection is assigned back and shown only when the buttons were
                // added.
                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }
            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;
            // Clears the live collection this page added to, then swaps in the copy taken in
            // addToolbarIcons.
            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;
            // The lower items are emptied and hidden, so the next page starts with no lower
            // buttons.
            if (Toolbar.Instance.LowerItems != null)
                Toolbar.Instance.LowerItems.Clear();
            Toolbar.Instance.IsLowerVisible = false;
            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        // Shows a modal error dialog unless the connection to the drive is lost
        public void ShowError(String sHeader, String sMessage)
        {
            // Skipped when the connection is lost, which keeps a disconnect from producing one
            // dialog per failed call.
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow userWindow = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                userWindow.Owner = Application.Current.MainWindow;
                userWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userWindow.ShowDialog();
            }
        }

        private void SetFieldsVisibility(String brakeMode)
        {
            // Only the exact variable-mode text shows the variable fields. Any other mode,
            // including an unset one, hides them.
            IsVariableBrake = brakeMode == sCVariableBrake ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateBrakeModeVisibility(MCObject dutyCycleMCObject, MCObject fullReleaseBrakeTimeMCObject)
        {
            // Both objects must exist for the variable brake controls to be available. Collapsing
            // goes through the property setter, which also forces constant mode.
            IsBrakeModeFunctionalityAvailable = dutyCycleMCObject != null && fullReleaseBrakeTimeMCObject != null ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
