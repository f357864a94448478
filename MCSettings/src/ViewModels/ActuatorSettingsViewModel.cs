/*
 * Edits an actuator's motor type and brake-available setting for one online drive and keeps two
 * copies of each value: the working one the user edits and a "synch" baseline holding the drive's
 * last confirmed value. When the two differ, the field is drawn in the modified colour. Navigation
 * picks the drive by its "ID" parameter, loads both values from the drive's cached objects,
 * registers get and save callbacks with the menu and adds toolbar buttons. Uploading reads the
 * objects back over the network, and downloading writes the chosen values and can then commit
 * them. Leaving the page offers a review of unsent changes, saves the edits back to the drive's
 * ConfigHelper and restores the toolbar.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using COMMNETAPI;
using MCLocalization.Resources;
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.ViewModels.ViewHelpers;
using MCManager.Views;
using MCSettings.Models;
using MCSettings.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Telerik.Windows.Controls;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Not kept alive, so each visit builds a new instance, and the state that survives between
    /// visits sits in the drive's ConfigHelper and objects.
    /// </summary>
    public class ActuatorSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Used both as the row name in the review list and as the key OnSaveValues searches for,
        /// so the two uses must stay identical.
        /// </summary>
        private const string sCMotorType = "Motor Type";
        private const string sCBrakeAvailable = "Brake available";

        private MCManagerClass _mcManager;
        private MotionController _myMC;
        /// <summary>
        /// Working value the user edits; the synch twin below holds the value last confirmed by the
        /// drive and is the baseline for the colour and unsynched checks.
        /// </summary>
        private SettingsMotor _motor;
        private SettingsMotor _motorSynch;
        private SettingsBrake _brake;
        private SettingsBrake _brakeSynch;
        private DataTransformer _dt;

        private readonly IRegionManager _regionManager;
        private SolidColorBrush _base;
        private SolidColorBrush _modified;
        private SettingEnabledChangedDelegate _actuatorEnabledDelegate;

        /// <summary>
        /// Starts true and is only narrowed in GetParameters; it controls brake-row visibility and
        /// whether the brake row appears in the review.
        /// </summary>
        private bool _isBrakeModuleActive;

        /// <summary>
        /// Both objects stay null until GetParameters looks them up; while null, every read, write
        /// and save step for that value is skipped.
        /// </summary>
        private MCObject motorType_mcObj = null;
        private MCObject brakeAvailable_mcObj = null;

        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        /// <summary>
        /// Copy of the toolbar's upper items taken on arrival, so removeToolbarIcons can put the
        /// bar back as it was.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        public ActuatorSettingsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();
            // _myMC is still null at this point, and GetParameters later replaces this instance
            // with the drive's ConfigHelper.MotorSettings.
            _motor = new SettingsMotor(_myMC);
            // Forwards property changes raised by the motor model as changes of this view model,
            // so bindings with matching names refresh.
            _motor.PropertyChanged += _settings_PropertyChanged;
            _motorSynch = new SettingsMotor(_myMC);
            _brake = new SettingsBrake();
            _brakeSynch = new SettingsBrake();
            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);

            //Toolbar definition
            ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);
            SaveValuesCommand = new DelegateCommand<object>(OnSaveValues);
            ReviewValuesCommand = new DelegateCommand<object>(OnReviewValues);
            ReadValuesCommand = new DelegateCommand<object>(OnReadValues);

            _isBrakeModuleActive = true;

            // Kept in a field so the same delegate instance is handed to the controller in
            // OnNavigatedTo.
            _actuatorEnabledDelegate = onSettingEnabledChanged;
        }

        #region View properties

        public string HeaderImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "actuator_48.png", null);
            }
        }

        public string InfoImage
        {
            get { return "../Resources/info_small.png"; }
        }

        /// <summary>
        /// GetParameters and OnClosedRead also assign through this setter, so loading a value from
        /// the drive runs the same save and refresh steps as a user edit.
        /// </summary>
        public MotorTypes MotorType
        {
            get { return _motor.MotorType; }
            set
            {
                _motor.MotorType = value;
                OnPropertyChanged("MotorType");
                // The colour depends on both this value and the synch value, so it must be
                // re-raised whenever either one changes.
                OnPropertyChanged("MotorTypeColor");
                // Pushes the new value into ConfigHelper and the drive object at once, before unit
                // conversions and tree visibility are recomputed.
                SaveParameters();
                _myMC.UnitsConverter.updateParameterValues();
                if (_myMC != null)
                {
                    _myMC.setTreeNodesVisibility();
                }
            }
        }

        public ObservableCollection<MotorTypes> MotorTypes
        {
            get { return _motor.MotorTypes; }
            set
            {
                _motor.MotorTypes = value;
                OnPropertyChanged("MotorTypes");
            }
        }

        public Brush MotorTypeColor
        {
            get
            {
                // Example: if the drive confirmed one motor type and the user picks another, the
                // fields differ and the modified brush is returned, and a successful write or read
                // makes them equal again.
                return (_motorSynch.MotorType != _motor.MotorType) ? _modified : _base;
            }
        }

        /// <summary>
        /// Held as a display string; brake values are converted to and from the drive's object
        /// value only through SettingsBrake's getAvailableBrakeFromValue and
        /// getValueFromAvailableBrake.
        /// </summary>
        public string IsBrakeAvailable
        {
            get { return _brake.IsAvailable; }
            set
            {
                _brake.IsAvailable = value;
                OnPropertyChanged("IsBrakeAvailable");
                OnPropertyChanged("IsBrakeAvailableColor");
                if (_myMC != null)
                {
                    // Brake availability affects warnings and which tree nodes show, so both are
                    // recomputed after every change.
                    _myMC.UpdateBrakeSettingsWarnings();
                    _myMC.setTreeNodesVisibility();
                }
            }
        }

        public ObservableCollection<string> IsBrakeAvailableAvailableValues
        {
            get { return _brake.AvailableValues; }
        }

        public Brush IsBrakeAvailableColor
        {
            get
            {
                // Compares the display strings, so the two copies count as equal only when both
                // map to the same text.
                return (_brakeSynch.IsAvailable != _brake.IsAvailable) ? _modified : _base;
            }
        }

        public Visibility IsBrakeAvailableVisibility
        {
            get
            {
                return (_isBrakeModuleActive) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Iterator method: yields nothing when the list is null, and because it runs lazily it
        /// shows the list as it stands when enumerated, not when called.
        /// </summary>
        public IEnumerable<MotorTypes> SupportedMotorTypesGet()
        {
            if (_motor.MotorTypes == null)
                yield break;
            foreach (var motorType in _motor.MotorTypes)
                yield return motorType;
        }

        public bool IsControlEnabled
        {
            get { return _motor.IsEnabled; }
        }

        public Visibility AlertMessageVisibility
        {
            get
            {
                // The inverse of IsControlEnabled; both are re-raised together from
                // onSettingEnabledChanged.
                return (IsControlEnabled) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string AlertMessage
        {
            get { return "Actuator settings cannot be changed while motion window is open"; }
        }

        #endregion

        #region Navigation

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an "ID" parameter nothing is set up, so the page stays on its placeholder
            // settings and adds no toolbar items.
            if (navigationContext.Parameters["ID"] != null)
            {
                string sID = navigationContext.Parameters["ID"];
                _myMC = _mcManager.getOnlineMCByName(sID);

                _mcManager.CurrentDriveInfo.Name = sID;
                // Lets the menu load and save this page's values through the same methods the page
                // uses, and OnNavigatedFrom removes them by passing null.
                MCMenu.Instance.addGetParametersDelegate(new GetParametersDelegate(GetParameters));
                MCMenu.Instance.addSaveParametersDelegate(new SaveParametersDelegate(SaveParameters));
                // Toolbar buttons are built before the values load, and the enabled-change
                // callback is registered last, after the settings are in place.
                addToolbarIcons();
                GetParameters();
                _myMC.setSettingsEnabledDelegate(_actuatorEnabledDelegate);
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                // With the connection lost, no review is shown and nothing is saved; only the
                // toolbar and menu cleanup runs.
                if (!_myMC.ConnectionLost)
                {
                    if (AreNotSynchedValues())
                    {
                        // Passing true lists only the rows that differ from the drive, and the
                        // save command passed in lets the dialog write them.
                        SaveValuesReview reviewVM = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);

                        _regionManager.Regions["MainRegion"].Context = reviewVM;

                        LeaveSettingWindow window = new LeaveSettingWindow();
                        window.Header = "Values Review";
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        window.Owner = Application.Current.MainWindow;
                        window.ResizeMode = ResizeMode.NoResize;
                        window.ShowDialog();
                    }
                    // Runs whether or not the user saved in the dialog, so unsent edits stay in
                    // ConfigHelper for the next visit.
                    SaveParameters();
                }
            }
            catch (Exception e) { ShowError("Error found", e.Message); }
            finally
            {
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
        public void OnToolbarEnable(object arg)
        {
            ToolbarButton enableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if (enableButton != null)
            {
                try
                {
                    // The button's own text records the current motor state; each branch swaps
                    // text, image and tooltip so the next click takes the other branch.
                    if (enableButton.Text == ResourceTexts.EnableMotorText)        // Start button
                    {
                        if (_myMC != null)
                        {
                            // The state change is requested before the button is relabelled, so if
                            // it throws the button keeps its old label and the error is shown.
                            _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                            enableButton.setText(ResourceTexts.DisableMotorText);
                            enableButton.setImage("../Resources/toolbar_disable.png");
                            enableButton.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (enableButton.Text == ResourceTexts.DisableMotorText)   // Stop button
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
        public void OnFaultReset(object arg)
        {
            ToolbarButton faultResetButton = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton enableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if (faultResetButton != null && enableButton != null && _myMC != null)
            {
                try
                {
                    // A successful request disables Fault Reset and re-enables the Enable button,
                    // matching the button states addToolbarIcons sets outside a fault.
                    _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                    faultResetButton.IsEnabled = false;
                    enableButton.IsEnabled = true;
                }
                catch { ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause."); }
            }
        }

        public ICommand ReadValuesCommand { get; private set; }
        public void OnReadValues(object arg)
        {
            // IsEnabled is false while the motion window is open, and then no read is allowed.
            if (_motor.IsEnabled)
            {
                // Asks for confirmation only when local edits would be overwritten; otherwise
                // OnClosedRead is called directly with null arguments.
                if (AreNotSynchedValues())
                {
                    string Header = "Upload from drive";
                    string Message = "Actual modified values will be lost.\nContinue anyway?";
                    UserInteractionWindow interaction = new UserInteractionWindow(UserWindowType.YesNo, Header, Message);
                    interaction.Owner = Application.Current.MainWindow;
                    interaction.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    interaction.Closed += OnClosedRead;
                    interaction.ShowDialog();
                }
                else
                    OnClosedRead(null, null);
            }
            else
                ShowError("Error found", "Cannot upload Settings with screen disabled.");
        }

        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // A null event stands for the no-prompt path and is treated like a Yes; any other
            // dialog result stops the read.
            if (e == null || e.DialogResult == true)
            {
                ObservableCollection<MCObjectIOResult> ioresult = new ObservableCollection<MCObjectIOResult>();
                try
                {
                    if (motorType_mcObj != null)
                    {
                        // The value read becomes the working value through the property setter,
                        // which also saves it, and the synch value becomes the new baseline, so
                        // the colour normally returns to the base brush.
                        MCObjectIOResult motorType_ioResult = _myMC.readMCObjectFromNetworkConfirmed(motorType_mcObj);
                        MotorType = (MotorTypes)_dt.getNumericValueU16(motorType_ioResult.Object.Value);
                        _motorSynch.MotorType = (MotorTypes)_dt.getNumericValueU16(motorType_ioResult.Object.SyncValue);
                        OnPropertyChanged("MotorTypeColor");
                        ioresult.Add(motorType_ioResult);
                    }

                    if (brakeAvailable_mcObj != null)
                    {
                        MCObjectIOResult brakeAvailable_ioResult = _myMC.readMCObjectFromNetworkConfirmed(brakeAvailable_mcObj);
                        IsBrakeAvailable = _brake.getAvailableBrakeFromValue(brakeAvailable_ioResult.Object.Value);
                        _brakeSynch.IsAvailable = _brake.getAvailableBrakeFromValue(brakeAvailable_ioResult.Object.SyncValue);
                        OnPropertyChanged("IsBrakeAvailableColor");
                        ioresult.Add(brakeAvailable_ioResult);
                    }
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }

                // Runs even after an exception above, so any results gathered before the failure
                // are still reported and stored on the controller.
                ObservableCollection<MCObject> mcObjs = _myMC.getObjectsfromIOResult(ioresult);
                ObservableCollection<MCObjectErrorInfo> errors = _myMC.getErrorsfromIOResult(ioresult);
                if (errors.Count > 0)
                    _myMC.printReadErrors(errors);
                _myMC.setControllerNetworkValues(mcObjs);
            }
        }

        private bool AreNotSynchedValues()
        {
            // True as soon as either value differs from its drive baseline; this decides whether
            // the read prompt and the leave review appear.
            if (_motorSynch.MotorType != _motor.MotorType
                || _brakeSynch.IsAvailable != _brake.IsAvailable)
            {
                return true;
            }
            return false;
        }

        public ICommand ReviewValuesCommand { get; private set; }
        public void OnReviewValues(object arg)
        {
            if (_motor.IsEnabled)
            {
                // Passing false lists every row, synced or not, and each row's IsActive flag later
                // decides what is written.
                SaveValuesReview reviewVM = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);

                _regionManager.Regions["MainRegion"].Context = reviewVM;

                Save2DriveReviewWindow window = new Save2DriveReviewWindow();
                window.Header = "Values Review";
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.Owner = Application.Current.MainWindow;
                window.ResizeMode = ResizeMode.NoResize;
                window.ShowDialog();
            }
            else
                ShowError("Error found", "Cannot download Settings with screen disabled.");
        }

        public ICommand SaveValuesCommand { get; private set; }
        public void OnSaveValues(object arg)
        {
            // The argument is a list whose first item is the commit flag and whose second is the
            // ValueInfo rows from the review.
            if (arg == null)
                return;

            List<object> savingParameters = (List<object>)arg;

            Boolean doCommit = Convert.ToBoolean(savingParameters.ElementAt(0));
            ObservableCollection<ValueInfo> values = (ObservableCollection<ValueInfo>)savingParameters.ElementAt(1);
            ObservableCollection<MCObjectIOResult> ioresult = new ObservableCollection<MCObjectIOResult>();

            try
            {
                // Rows are matched by their name constants, and a row that is missing or inactive
                // is left unwritten.
                ValueInfo motorType_savingValue = values.FirstOrDefault(value => value.Name == sCMotorType);
                if (motorType_savingValue != null && motorType_savingValue.IsActive)
                {
                    if (motorType_mcObj != null)
                    {
                        // Written as unpadded hexadecimal with a prefix: a value of 26 becomes
                        // "0x1A" and 3 becomes "0x3".
                        motorType_mcObj.Value = "0x" + ((UInt16)MotorType).ToString("X");
                        MCObjectIOResult motorType_ioResult = _myMC.writeMCObjectToNetworkConfirmed(motorType_mcObj);
                        // The baseline comes from the SyncValue the write returns, so the field
                        // reverts to the base colour only when the drive reports the new value.
                        _motorSynch.MotorType = (MotorTypes)_dt.getNumericValueU16(motorType_ioResult.Object.SyncValue);
                        OnPropertyChanged("MotorTypeColor");
                        ioresult.Add(motorType_ioResult);
                    }
                }

                ValueInfo brakeAvailable_savingValue = values.FirstOrDefault(value => value.Name == sCBrakeAvailable);
                if (brakeAvailable_savingValue != null && brakeAvailable_savingValue.IsActive)
                {
                    if (brakeAvailable_mcObj != null)
                    {
                        brakeAvailable_mcObj.Value = _brake.getValueFromAvailableBrake(IsBrakeAvailable);
                        MCObjectIOResult brakeAvailable_ioResult = _myMC.writeMCObjectToNetworkConfirmed(brakeAvailable_mcObj);
                        _brakeSynch.IsAvailable = _brake.getAvailableBrakeFromValue(brakeAvailable_ioResult.Object.SyncValue);
                        OnPropertyChanged("IsBrakeAvailableColor");
                        ioresult.Add(brakeAvailable_ioResult);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // Results from all completed writes are reported and stored even when a later write
            // threw.
            ObservableCollection<MCObject> mcObjs = _myMC.getObjectsfromIOResult(ioresult);
            ObservableCollection<MCObjectErrorInfo> errors = _myMC.getErrorsfromIOResult(ioresult);
            if (errors.Count > 0)
                _myMC.printWriteErrors(errors);
            _myMC.setControllerNetworkValues(mcObjs);

            // Commit has its own try block, so it is attempted even after a write error and
            // reports its own failure message.
            if (doCommit)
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

        #endregion

        /// <summary>
        /// Called by the controller when the settings screen is enabled or disabled, which changes
        /// _motor.IsEnabled.
        /// </summary>
        private void onSettingEnabledChanged()
        {
            OnPropertyChanged("IsControlEnabled");
            OnPropertyChanged("AlertMessageVisibility");
        }

        private void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        private void GetParameters()
        {
            try
            {
                // Unhooks the old instance before swapping it, so a replaced model no longer
                // forwards changes to this page; _brake is swapped without any subscription.
                _motor.PropertyChanged -= _settings_PropertyChanged;
                _motor = _myMC.ConfigHelper.MotorSettings;
                _motor.PropertyChanged += _settings_PropertyChanged;
                _brake = _myMC.ConfigHelper.BrakeSettings;
                // Rebuilds the motor-type choices from the drive before the value is assigned
                // below.
                _motor.createAvailableValues(_myMC);
                OnPropertyChanged("SupportedMotorTypes");

                try
                {
                    // Reads HasBrake for this node from the device's first channel; any failure
                    // along that chain falls back to treating the brake as present.
                    _isBrakeModuleActive = (_myMC.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(_myMC.OnlineInfo.NodeID).cDriveCapabilities.HasBrake);
                }
                catch
                { _isBrakeModuleActive = true; }
                OnPropertyChanged("IsBrakeAvailableVisibility");

                // Looks up the cached objects by index and subindex strings; a null result leaves
                // that value untouched below and excluded from reads, writes and saves.
                motorType_mcObj = _myMC.getObjectByIndex("0x6402", "0x00");
                brakeAvailable_mcObj = _myMC.getObjectByIndex("0x2a05", "0x01");

                if (motorType_mcObj != null)
                {
                    // The working values go through the setters, which save and refresh, while the
                    // synch values are set directly without notifications; UpdateParametersColor
                    // at the end refreshes both colours.
                    MotorType = (MotorTypes)_dt.getNumericValueU16(motorType_mcObj.Value);
                    _motorSynch.MotorType = (MotorTypes)_dt.getNumericValueU16(motorType_mcObj.SyncValue);
                }

                if (brakeAvailable_mcObj != null)
                {
                    IsBrakeAvailable = _brake.getAvailableBrakeFromValue(brakeAvailable_mcObj.Value);
                    _brakeSynch.IsAvailable = _brake.getAvailableBrakeFromValue(brakeAvailable_mcObj.SyncValue);
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }
            UpdateParametersColor();
        }

        private void SaveParameters()
        {
            try
            {
                // Hands the current models to ConfigHelper so GetParameters on a later visit
                // starts from them.
                _myMC.ConfigHelper.MotorSettings = _motor;
                _myMC.ConfigHelper.BrakeSettings = _brake;

                // Stored as a decimal string, unlike the hexadecimal form used for network writes:
                // a value of 26 is stored as "26".
                if (motorType_mcObj != null)
                    _myMC.setObjectValue(motorType_mcObj, ((UInt16)MotorType).ToString());

                if (brakeAvailable_mcObj != null)
                    _myMC.setObjectValue(brakeAvailable_mcObj, _brake.getValueFromAvailableBrake(IsBrakeAvailable));
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }
        }

        private void UpdateParametersColor()
        {
            OnPropertyChanged("MotorTypeColor");
            OnPropertyChanged("IsBrakeAvailableColor");
        }

        private ObservableCollection<ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            ObservableCollection<ValueInfo> values = new ObservableCollection<ValueInfo>();

            // The motor row is always added, even when its object is missing, and counts as synced
            // when both values give the same localized description.
            values.Add(new ValueInfo(sCMotorType, _motorSynch.MotorType.GetLocalizedDescription(), _motor.MotorType.GetLocalizedDescription(), "-", _motorSynch.MotorType.GetLocalizedDescription() == _motor.MotorType.GetLocalizedDescription()));
            // The brake row appears only when its object exists and the drive has a brake module,
            // matching the row's visibility on screen.
            if (brakeAvailable_mcObj != null && _isBrakeModuleActive)
            {
                values.Add(new ValueInfo(sCBrakeAvailable, _brakeSynch.IsAvailable, _brake.IsAvailable, "-", (_brakeSynch.IsAvailable == _brake.IsAvailable)));
            }

            // With filtering on, only rows whose IsSync is false remain; with nothing changed, the
            // list comes back empty.
            if (bOnlyChanged)
            {
                ObservableCollection<ValueInfo> updateValues = new ObservableCollection<ValueInfo>();
                foreach (ValueInfo value in values)
                {
                    if (!value.IsSync)
                        updateValues.Add(value);
                }
                values = updateValues;
            }

            return values;
        }

        private void addToolbarIcons()
        {
            // Status updates stay off while the item collections are changed and are switched back
            // on at every exit, including the early return.
            Toolbar.Instance.UpdateStatusEnabled = false;

            _upperToolbarItems = Toolbar.Instance.UpperItems;
            if (_upperToolbarItems == null)
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            // The snapshot is a separate collection, so the buttons added below to the live
            // collection do not appear in it.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);

            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();

            if (_myMC != null)
            {
                // These buttons are created with a null command here.
                ToolbarButton motionButton = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null);
                _upperToolbarItems.Add(motionButton);
                ToolbarButton scopeButton = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null);
                _upperToolbarItems.Add(scopeButton);
                ToolbarButton composerButton = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null);
                _upperToolbarItems.Add(composerButton);

                ToolbarButton unitsConverter = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null);
                _upperToolbarItems.Add(unitsConverter);

                ToolbarSeparator toolsSeparator = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(toolsSeparator);

                EStateMachineStatusManaged curState = EStateMachineStatusManaged.Unknown;
                try
                {
                    // If the drive state cannot be read, the method returns early, skipping the
                    // Enable, Fault Reset, upload and download buttons.
                    curState = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                try
                {
                    ToolbarButton enableButton = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);
                    ToolbarButton faultResetButton = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png", "Execute Fault Reset", FaultResetCommand);

                    // Operation enabled shows the Disable label; a fault allows only Fault Reset;
                    // any other state allows only Enable.
                    if (curState == EStateMachineStatusManaged.OperationEnabled)
                    {
                        enableButton = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                        enableButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }
                    else if (curState == EStateMachineStatusManaged.Fault)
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
                    ToolbarSeparator faultResetSeparator = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(faultResetSeparator);
                }
                catch (Exception) { }

                ToolbarButton saveButton = new ToolbarButton("BrakeSaveButton", "Download 'Actuator' Settings to Drive", "../Resources/download.png", "Save values to Drive", ReviewValuesCommand);
                ToolbarButton loadButton = new ToolbarButton("BrakeLoadButton", "Upload 'Actuator' Settings from Drive", "../Resources/upload.png", "Load values from Drive", ReadValuesCommand);

                // Upload is added before download, so it appears first in the lower bar.
                _lowerToolbarItems.Add(loadButton);
                _lowerToolbarItems.Add(saveButton);

                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;

            }
            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            // Clears the live collection, which is the same one the buttons were added to, then
            // puts the arrival snapshot back.
            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;
            if (Toolbar.Instance.LowerItems != null)
                Toolbar.Instance.LowerItems.Clear();

            Toolbar.Instance.IsLowerVisible = false;

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        public void ShowError(string sHeader, string sMessage)
        {
            // Errors are not shown while the connection is lost; otherwise a modal info window
            // opens over the main window.
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow interactionWindow = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                interactionWindow.Owner = Application.Current.MainWindow;
                interactionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                interactionWindow.ShowDialog();
            }
        }
    }
}
