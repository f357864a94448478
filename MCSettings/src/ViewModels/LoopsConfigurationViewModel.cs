/*
 * Presents two drive options as a Prism region view model: torque control, and position control
 * for velocity modes. It keeps two SettingsLoopsConfig copies: _settings holds the values being
 * edited and _settingsSynch holds the values the drive last confirmed. OnNavigatedTo binds to the
 * named online controller, installs toolbar buttons and loads values through GetParameters.
 * OnNavigatedFrom offers a review of unsynchronized values, stores local edits back with
 * SaveParameters and restores the toolbar. The upload button runs OnReadValues and then
 * OnClosedRead to reread both objects from the network; the download button runs OnReviewValues,
 * whose review window calls OnSaveValues with the chosen rows and a persistence flag.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using MCLocalization.Resources;
using MCManager;
using MCManager.Models;
using MCManager.Views;
using MCSettings.Models;
using MCSettings.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace MCSettings.ViewModels
{
    public class LoopsConfigurationViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region PROPERTIES

        /// <summary>
        /// These labels are both the row names shown in the review windows and the keys
        /// OnSaveValues uses to find the selected rows, so CreateSavingValues and OnSaveValues must
        /// keep using the same constants.
        /// </summary>
        private const string sCEnableTorqueValue   = "Enable torque control";
        private const string sCEnableVelocityValue = "Use position control for velocity modes";

        private readonly IRegionManager _regionManager;

        private MCManagerClass               _mcManager;
        private MotionController             _myMC;
        /// <summary>
        /// Values as edited on screen; GetParameters replaces this instance with the controller's
        /// ConfigHelper.LoopsConfigSettings and SaveParameters assigns it back.
        /// </summary>
        private SettingsLoopsConfig          _settings;
        /// <summary>
        /// Values as last confirmed by the drive, taken from each object's SyncValue; only its two
        /// value properties are used, as the reference for the brushes, the review rows and
        /// AreNotSynchedValues.
        /// </summary>
        private SettingsLoopsConfig          _settingsSynch;
        /// <summary>
        /// Visible only when the controller has object 0x2507/0x05; while collapsed, the velocity
        /// value is left out of the unsynchronized check and the review list.
        /// </summary>
        private Visibility                   _enableVelocityVisibility;
        private DataTransformer              _dt;
        /// <summary>
        /// Brushes returned by the color properties: _base when the edited value equals the
        /// drive-confirmed one, _modified otherwise.
        /// </summary>
        private SolidColorBrush              _base, _modified;
        private SettingEnabledChangedDelegate _settingEnabledDelegate;
        
        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        /// <summary>
        /// Copy of the toolbar's upper items taken before this view adds its buttons, put back by
        /// removeToolbarIcons.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        public LoopsConfigurationViewModel()
        {
            _regionManager     = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager         = MCManagerClass.Instance;
            _dt                = new DataTransformer();
            _settings          = new SettingsLoopsConfig();
            _settingsSynch     = new SettingsLoopsConfig();
            _base              = new SolidColorBrush(LayoutValues.BaseColor);
            _modified          = new SolidColorBrush(LayoutValues.ModifiedColor);
            _settingEnabledDelegate = new SettingEnabledChangedDelegate(onSettingEnabledChanged);

            ToolbarEnableCommand  = new DelegateCommand<object>(OnToolbarEnable);
            FaultResetCommand     = new DelegateCommand<object>(OnFaultReset);
            ReviewValuesCommand   = new DelegateCommand<object>(OnReviewValues);
            ReadValuesCommand     = new DelegateCommand<object>(OnReadValues);
            SaveValuesCommand     = new DelegateCommand<object>(OnSaveValues);
        }

        public String HeaderImage
        {
            // Asks the shared image converter for the header icon's resource path, passing the
            // file name as the converter parameter; the value and target type are passed as null.
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "loops_48.png", null); }
        }

        public String InfoImage
        {
            get { return "../Resources/info_small.png"; }
        }

        public String EnableTorqueValue
        {
            get { return _settings.EnableTorqueValue; }
            // Setting the value also re-raises the color property, because the brush compares this
            // value with the synchronized copy, and asks the controller to refresh its tree node
            // visibility.
            set
            {
                _settings.EnableTorqueValue = value;
                OnPropertyChanged("EnableTorqueValue");
                OnPropertyChanged("EnableTorqueValueColor");
                if (_myMC != null)
                {
                    _myMC.setTreeNodesVisibility();
                }
            }
        }

        public Brush EnableTorqueValueColor
        {
            get
            {
                // Plain string comparison: any difference from the drive-confirmed value,
                // including null against a non-null value, shows the modified brush.
                if (_settings.EnableTorqueValue != _settingsSynch.EnableTorqueValue)
                {
                    return _modified;
                }

                return _base; 
            }
        }

        public ObservableCollection<String> EnableTorqueValues
        {
            get { return _settings.EnableTorqueValues; }
        }

        public String EnableVelocityValue
        {
            get { return _settings.EnableVelocityValue; }
            // Same pattern as EnableTorqueValue: notifies the value and its brush, then refreshes
            // the controller's tree nodes when a controller is bound.
            set
            {
                _settings.EnableVelocityValue = value;
                OnPropertyChanged("EnableVelocityValue");
                OnPropertyChanged("EnableVelocityValueColor");
                if (_myMC != null)
                {
                    _myMC.setTreeNodesVisibility();
                }
            }
        }
        
        public Brush EnableVelocityValueColor
        {
            get
            {
                if (_settings.EnableVelocityValue != _settingsSynch.EnableVelocityValue)
                {
                    return _modified;
                }
                
                return _base;
            }
        }

        public ObservableCollection<String> EnableVelocityValues
        {
            get { return _settings.EnableVelocityValues; }
        }

        public Visibility EnableVelocityVisibility
        {
            get { return _enableVelocityVisibility; }
            set 
            {
                _enableVelocityVisibility = value;
                OnPropertyChanged("EnableVelocityVisibility");
            }
        }

        /// <summary>
        /// Read from _settings on every get; the controller signals changes through
        /// onSettingEnabledChanged, which raises this property and AlertMessageVisibility.
        /// </summary>
        public bool IsControlEnabled
        {
            get { return _settings.IsEnabled; }
        }

        public Visibility AlertMessageVisibility
        {
            // The inverse of IsControlEnabled: the alert shows exactly when the settings are
            // disabled.
            get { return IsControlEnabled ? Visibility.Collapsed : Visibility.Visible; }
        }

        public string AlertMessage
        {
            get { return "Loops configuration settings cannot be changed while motion window is open"; }
        }
        
        #endregion // PROPERTIES


        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses an existing instance of this view for any navigation
            // request to it.
            return true;
        }

        /// <summary>
        /// Does nothing without an ID parameter. The controller must be resolved before
        /// addToolbarIcons reads its state and before GetParameters reads its objects; the
        /// enabled-changed handler is attached last.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                String sDriveName = navigationContext.Parameters["ID"];
                _myMC             = _mcManager.getOnlineMCByName(sDriveName);
                _mcManager.CurrentDriveInfo.Name = sDriveName;
                
                // Registers with the shared menu so it can call back into this view to load or
                // store parameters; OnNavigatedFrom clears both registrations by passing null.
                MCMenu.Instance.addGetParametersDelegate(GetParameters);
                MCMenu.Instance.addSaveParametersDelegate(SaveParameters);

                addToolbarIcons();
                GetParameters();
            
                _myMC.setSettingsEnabledDelegate(_settingEnabledDelegate);
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Any exception raised while leaving is caught and shown, so leaving the view does
            // not fail on it.
            try
            {
                // With the connection lost, no review is shown and local values are not stored
                // back, but the toolbar is still restored.
                if (!_myMC.ConnectionLost)
                {
                    // Only the changed rows are offered (CreateSavingValues(true)); the review
                    // reaches the window through the region context, and its save action runs
                    // SaveValuesCommand, that is OnSaveValues.
                    if (AreNotSynchedValues())
                    {
                        SaveValuesReview saveValuesReview = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);
                        _regionManager.Regions["MainRegion"].Context = saveValuesReview;

                        // Show Prompt window
                        LeaveSettingWindow prompt = new LeaveSettingWindow();
                        prompt.Header              = "Values Review";
                        prompt.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        prompt.Owner               = Application.Current.MainWindow;
                        prompt.ResizeMode          = ResizeMode.NoResize;
                        prompt.ShowDialog();
                    }
                    // Runs whether or not a review was shown or saved, so edits stay in the
                    // controller's configuration helper and object values even when they were not
                    // written to the drive.
                    SaveParameters();
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }
            finally
            {
                //remove toolbar buttons
                removeToolbarIcons();

                MCMenu.Instance.addGetParametersDelegate(null);
                MCMenu.Instance.addSaveParametersDelegate(null);
            }
        }

        /// <summary>
        /// False, so Prism removes this view from its region when it is navigated away from.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }

        public ICommand ToolbarEnableCommand { get; private set; }
        /// <summary>
        /// The button's current text is the only state used. The Enable motor text requests
        /// OperationEnabled and switches the button to its disable look, and the Disable motor text
        /// requests SwitchedOn and switches it back; any other text does nothing. The button
        /// changes only after setStateMachine returns, so a failing request leaves it unchanged and
        /// shows the error instead.
        /// </summary>
        public void OnToolbarEnable(Object arg)
        {
            ToolbarButton enableToolbar = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if (enableToolbar != null)
            {
                try
                {
                    if (enableToolbar.Text == ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.OperationEnabled);

                            enableToolbar.setText(ResourceTexts.DisableMotorText);
                            enableToolbar.setImage("../Resources/toolbar_disable.png");
                            enableToolbar.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (enableToolbar.Text == ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOn);

                            enableToolbar.setText(ResourceTexts.EnableMotorText);
                            enableToolbar.setImage("../Resources/toolbar_enable.png");
                            enableToolbar.setToolTip(ResourceTexts.EnableMotorDescriptionText);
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
        /// Both buttons must exist in the toolbar and a controller must be bound, otherwise nothing
        /// happens. After the fault reset (SwitchOnDisabled) is requested, fault reset is greyed out
        /// and enable is allowed again, matching what addToolbarIcons sets for a non-fault state.
        /// </summary>
        public void OnFaultReset(Object arg)
        {
            ToolbarButton frstoolbarButton = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton enableToolbarButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if (frstoolbarButton != null && enableToolbarButton != null && _myMC != null)
            {
                try
                {
                    _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOnDisabled);
                
                    frstoolbarButton.IsEnabled = false;
                    enableToolbarButton.IsEnabled = true;
                }
                catch
                {
                    ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                }
            }
        }
        
        public ICommand ReadValuesCommand { get; private set; }
        /// <summary>
        /// Uploading is refused while the settings are disabled. If any shown value differs from
        /// the drive copy, the user must confirm discarding it, and OnClosedRead runs from the
        /// dialog's Closed event; without edits it is called directly with null arguments.
        /// </summary>
        public void OnReadValues(Object arg)
        {
            if (_settings.IsEnabled)
            {
                if (AreNotSynchedValues())
                {
                    String sHeader = "Upload from drive";
                    String sMessage = "Actual modified values will be lost.\nContinue anyway?";

                    //Show user interation window (Yes/No)
                    UserInteractionWindow prompt = new UserInteractionWindow(UserWindowType.YesNo, sHeader, sMessage);
                    prompt.Owner = Application.Current.MainWindow;
                    prompt.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    prompt.Closed += OnClosedRead;
                    prompt.ShowDialog();

                    // Returning here keeps the direct call below from also running; the read then
                    // happens only from the Closed handler.
                    return;
                }

                OnClosedRead(null, null);
                return;
            }

            ShowError("Error found", "Cannot upload Settings with screen disabled.");
        }


        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // A null event means no dialog was shown; otherwise only a Yes answer (DialogResult
            // true) proceeds.
            if (e == null || e.DialogResult == true)
            {
                // Collects the confirmed read results of both objects so their values and errors
                // are passed to the controller together after the reads.
                ObservableCollection<MCObjectIOResult> newResultsList = new ObservableCollection<MCObjectIOResult>();

                try
                {
                    MCObject obj = _myMC.getObjectByIndex("0x2507", "0x01");
                    if (obj != null)
                    {
                        // Reads over the network and waits for confirmation. The result's Value
                        // becomes the edited copy through the property setter, and its SyncValue
                        // becomes the drive copy.
                        MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(obj);
                    
                        byte nValue = _dt.getNumericValueU8(result.Object.Value);
                        EnableTorqueValue = _settings.getValueFromNativeTorque(nValue);
                    
                        byte nValueSynch = _dt.getNumericValueU8(result.Object.SyncValue);
                        _settingsSynch.EnableTorqueValue = _settings.getValueFromNativeTorque(nValueSynch);
                        // Needed because the setter above raised the color before _settingsSynch
                        // changed, and _settingsSynch is set directly without notification.
                        OnPropertyChanged("EnableTorqueValueColor");

                        newResultsList.Add(result);
                    }
                        
                    // The velocity object is optional: when it is absent, the row is collapsed and
                    // excluded from later comparisons and review lists.
                    obj = _myMC.getObjectByIndex("0x2507", "0x05");
                    if (obj != null)
                    {
                        MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(obj);
                    
                        byte nValue2 = _dt.getNumericValueU8(result.Object.Value);
                        EnableVelocityValue = _settings.getValueFromNativeVelocity(nValue2);
                        EnableVelocityVisibility = Visibility.Visible;

                        byte nValueSynch = _dt.getNumericValueU8(result.Object.SyncValue);
                        _settingsSynch.EnableVelocityValue = _settings.getValueFromNativeVelocity(nValueSynch);
                        OnPropertyChanged("EnableVelocityValueColor");

                        newResultsList.Add(result);
                    }
                    else
                    {
                        EnableVelocityVisibility = Visibility.Collapsed;
                    }
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }
            
                // Runs even after an exception, with whatever results were gathered before it, so
                // a successful torque read is still applied when the velocity read fails.
                ObservableCollection<MCObject> objList = _myMC.getObjectsfromIOResult(newResultsList);
                ObservableCollection<MCObjectErrorInfo> errList = _myMC.getErrorsfromIOResult(newResultsList);
        
                if (errList.Count > 0)
                {
                    _myMC.printReadErrors(errList);
                }
			
                // Passes the read objects back to the controller so its network values reflect
                // this upload.
                _myMC.setControllerNetworkValues(objList);
            }
        }

        /// <summary>
        /// True when torque differs between the two copies, or when velocity is visible and
        /// differs; a collapsed velocity row is never counted.
        /// </summary>
        private bool AreNotSynchedValues()
        {
            if (_settingsSynch.EnableTorqueValue != _settings.EnableTorqueValue)
            {
                return true;
            }
            if ((EnableVelocityVisibility == Visibility.Visible) && _settingsSynch.EnableVelocityValue != _settings.EnableVelocityValue)
            {
                return true;
            }

            return false;
        }

        public ICommand ReviewValuesCommand { get; private set; }
        /// <summary>
        /// Opens the review with all rows (CreateSavingValues(false)), each flagged with whether it
        /// is already in sync; the window's save action runs SaveValuesCommand with the user's
        /// selection. Refused while the settings are disabled.
        /// </summary>
        public void OnReviewValues(Object arg)
        {
            if (_settings.IsEnabled)
            {
                SaveValuesReview saveValuesReview = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);
                _regionManager.Regions["MainRegion"].Context = saveValuesReview;

                // Show Prompt window
                Save2DriveReviewWindow prompt = new Save2DriveReviewWindow();
                prompt.Header = "Values Review";
                prompt.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                prompt.Owner = Application.Current.MainWindow;
                prompt.ResizeMode = ResizeMode.NoResize;
                prompt.ShowDialog();
                return;
            }

            ShowError("Error found", "Cannot download Settings with screen disabled.");
        }

        public ICommand SaveValuesCommand { get; private set; }
        public void OnSaveValues(Object arg)
        {
            // Expects a List<object> whose first element converts to the persistence flag and
            // whose second is the ValueInfo collection from the review; a null argument does
            // nothing.
            if (arg == null)
            {
                return;
            }

            List<Object> argList = (List<Object>)arg;
            bool bPersistent = Convert.ToBoolean(argList.ElementAt(0));
            ObservableCollection<ValueInfo> selectedValues = (ObservableCollection<ValueInfo>)argList.ElementAt(1);

            ObservableCollection<MCObjectIOResult> newResultsList = new ObservableCollection<MCObjectIOResult>();

            try
            {
                // Rows are found by the name constants. A value is written only when its row is
                // present and marked active, so unticked rows, and a velocity row missing from the
                // list, are skipped.
                ValueInfo valueInfo = selectedValues.FirstOrDefault(value => value.Name == sCEnableTorqueValue);
                if (valueInfo != null && valueInfo.IsActive)
                {
                    MCObject curObj = _myMC.getObjectByIndex("0x2507", "0x01");
                    if (curObj != null)
                    {
                        // Converts the displayed text back to the drive's native value and writes
                        // it with confirmation. The returned SyncValue becomes the new drive copy,
                        // which turns the brush back to base once the written value matches.
                        curObj.Value = _settings.getNativeFromValueTorque(EnableTorqueValue);
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(curObj);
					
                        byte nValue = _dt.getNumericValueU8(result.Object.SyncValue);
                        _settingsSynch.EnableTorqueValue = _settings.getValueFromNativeTorque(nValue);
                        OnPropertyChanged("EnableTorqueValueColor");

                        newResultsList.Add(result);
                    }
                }

                valueInfo = selectedValues.FirstOrDefault(value => value.Name == sCEnableVelocityValue);
                if (valueInfo != null && valueInfo.IsActive)
                {
                    MCObject curObj = _myMC.getObjectByIndex("0x2507", "0x05");
                    if (curObj != null)
                    {
                        // Same write-and-resynchronize sequence as for torque, applied to object
                        // 0x2507/0x05 when the controller has it.
                        curObj.Value = _settings.getNativeFromValueVelocity(EnableVelocityValue);
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(curObj);

                        byte nValue2 = _dt.getNumericValueU8(result.Object.SyncValue);
                        _settingsSynch.EnableVelocityValue = _settings.getValueFromNativeVelocity(nValue2);
                        OnPropertyChanged("EnableVelocityValueColor");

                        newResultsList.Add(result);
                    }
                }
                
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // As in OnClosedRead, results gathered before any exception are still reported and
            // applied; errors here go through printWriteErrors.
            ObservableCollection<MCObject> objList = _myMC.getObjectsfromIOResult(newResultsList);
            ObservableCollection<MCObjectErrorInfo> errList = _myMC.getErrorsfromIOResult(newResultsList);

            if (errList.Count > 0)
            {
                _myMC.printWriteErrors(errList);
            }
			
            _myMC.setControllerNetworkValues(objList);

            // CommitParameters runs whenever the flag is set, even if some write above failed; its
            // own failure only shows an error.
            if (bPersistent == true)
            {
                try
                {
                    _myMC.CommitParameters();
                }
                catch(Exception)
                {
                    ShowError("Save Values", "Unable to Commit Parameters to Drive");
                }
            }            
        }

        /// <summary>
        /// Handler given to the controller in OnNavigatedTo; it only re-raises the two properties
        /// that depend on _settings.IsEnabled.
        /// </summary>
        private void onSettingEnabledChanged()
        {
            OnPropertyChanged("IsControlEnabled");
            OnPropertyChanged("AlertMessageVisibility");
        }
           
        /// <summary>
        /// Loads from the Value and SyncValue of the objects returned by getObjectByIndex, with no
        /// readMCObjectFromNetworkConfirmed call, unlike OnClosedRead. MCMenu also calls it through
        /// the delegate registered in OnNavigatedTo.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                // Replaces the edited copy with the controller's stored loops settings, so the
                // option lists and IsEnabled come from there; _settingsSynch keeps its own
                // instance.
                _settings = _myMC.ConfigHelper.LoopsConfigSettings;
                onSettingEnabledChanged();

                MCObject torque = _myMC.getObjectByIndex("0x2507", "0x01");
                if (torque != null)
                {
                    byte nValue = _dt.getNumericValueU8(torque.Value);
                    EnableTorqueValue = _settings.getValueFromNativeTorque(nValue);

                    byte nValueSynch = _dt.getNumericValueU8(torque.SyncValue);
                    _settingsSynch.EnableTorqueValue = _settings.getValueFromNativeTorque(nValueSynch);
                }
                
                MCObject velocity = _myMC.getObjectByIndex("0x2507", "0x05");
                if (velocity != null)
                {
                    byte nValue = _dt.getNumericValueU8(velocity.Value);
                    EnableVelocityValue = _settings.getValueFromNativeVelocity(nValue);
                    EnableVelocityVisibility = Visibility.Visible;

                    byte nValueSynch = _dt.getNumericValueU8(velocity.SyncValue);
                    _settingsSynch.EnableVelocityValue = _settings.getValueFromNativeVelocity(nValueSynch);
                }
                else
                {
                    EnableVelocityVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // Raised here because _settingsSynch changed without notifications; it runs even when
            // loading stopped partway on an exception.
            UpdateParametersColor();
        }
        
        private void SaveParameters()
        {
            // Hands the edited copy back to the configuration helper, then stores the native forms
            // in the controller's objects. Velocity is set only when its object exists, while
            // torque is set unconditionally.
            _myMC.ConfigHelper.LoopsConfigSettings = _settings;

            try
            {
                _myMC.setObjectValue("0x2507", "0x01", _settings.getNativeFromValueTorque(EnableTorqueValue));
                if (_myMC.getObjectByIndex("0x2507", "0x05") != null)
                {
                    _myMC.setObjectValue("0x2507", "0x05", _settings.getNativeFromValueVelocity(EnableVelocityValue));
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }
        }

        private void UpdateParametersColor()
        {
            OnPropertyChanged("EnableTorqueValueColor");
            OnPropertyChanged("EnableVelocityValueColor");
        }

        /// <summary>
        /// Builds the review rows as name, drive value, edited value, unit placeholder and in-sync
        /// flag. Example: with torque edited and velocity unchanged and visible, false yields two
        /// rows with only torque flagged out of sync, and true yields just the torque row.
        /// </summary>
        private ObservableCollection<ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            ObservableCollection<ValueInfo> values = new ObservableCollection<ValueInfo>();
            values.Add(new ValueInfo(sCEnableTorqueValue, _settingsSynch.EnableTorqueValue,  _settings.EnableTorqueValue, "-", (_settingsSynch.EnableTorqueValue == _settings.EnableTorqueValue)));
            if (EnableVelocityVisibility == Visibility.Visible)
            {
                values.Add(new ValueInfo(sCEnableVelocityValue, _settingsSynch.EnableVelocityValue, _settings.EnableVelocityValue, "-", (_settingsSynch.EnableVelocityValue == _settings.EnableVelocityValue)));
            }

            if (bOnlyChanged)
            {
                ObservableCollection<ValueInfo> temp = new ObservableCollection<ValueInfo>();
                foreach (ValueInfo vi in values)
                {
                    if (vi.IsSync == false) { temp.Add(vi); }
                }
                values = temp;
            }

            return values;
        }
        
		private void addToolbarIcons()
        {
            // Status updates are paused while items are rebuilt and turned back on at the end,
            // including on the early return below.
            Toolbar.Instance.UpdateStatusEnabled = false;

            _upperToolbarItems = Toolbar.Instance.UpperItems;
            if (_upperToolbarItems == null)
            {
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            }
            // Copy of the existing upper items, used by removeToolbarIcons to restore the toolbar.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);
            
            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
            {
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();
            }

            if (_myMC != null)
            {
                // These four navigation buttons are created with no command.
                ToolbarButton toolbarMotion     = new ToolbarButton("MotionButton",     "Motion",         "../Resources/motion.png",     "Open Motion for Current Drive",    null);
                ToolbarButton toolbarScope      = new ToolbarButton("ScopeButton",      "Scope",          "../Resources/scope.png",      "Open Scope for Current Drive",     null);
                ToolbarButton toolbarComposer   = new ToolbarButton("ComposerButton",   "Composer",       "../Resources/composer.png",   "Open Composer for Current Drive",  null);
                ToolbarButton toolbarConverter  = new ToolbarButton("UnitsButton",      "Units converter", "../Resources/converter.png", "Convert values between different units", null);

                _upperToolbarItems.Add(toolbarMotion);
                _upperToolbarItems.Add(toolbarScope);
                _upperToolbarItems.Add(toolbarComposer);
                _upperToolbarItems.Add(toolbarConverter);

                ToolbarSeparator toolbarToolsSeparator = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(toolbarToolsSeparator);


                // Default kept only until getCurrentState answers.
                COMMNETAPI.EStateMachineStatusManaged enStatus = COMMNETAPI.EStateMachineStatusManaged.NotReadyToSwitchOn;

                try
                {
                    // If the state cannot be read, the method stops here: the navigation buttons
                    // stay, but the enable, fault reset, upload and download buttons are not
                    // added.
                    enStatus = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    //error mostly during silent reading: disable state machine toolbar update and return to reduce detrimental effect on the rest of showing
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                try
                {
                    ToolbarButton toolbarEnable = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);
                    ToolbarButton toolbarFaultReset = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png", "Execute Fault Reset", FaultResetCommand);

                    // Initial button states follow the drive state. OperationEnabled shows the
                    // disable variant with fault reset greyed, Fault greys enable and allows fault
                    // reset, and any other state allows enable only. OnToolbarEnable relies on the
                    // text chosen here.
                    if (enStatus == COMMNETAPI.EStateMachineStatusManaged.OperationEnabled)
                    {
                        toolbarEnable = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                        toolbarEnable.IsEnabled = true;
                        toolbarFaultReset.IsEnabled = false;
                    }
                    else if (enStatus == COMMNETAPI.EStateMachineStatusManaged.Fault)
                    {
                        toolbarEnable.IsEnabled = false;
                        toolbarFaultReset.IsEnabled = true;
                    }
                    else
                    {
                        toolbarEnable.IsEnabled = true;
                        toolbarFaultReset.IsEnabled = false;
                    }

                    _upperToolbarItems.Add(toolbarEnable);

                    ToolbarSeparator toolbarEnableSeparator = new ToolbarSeparator("EnableSeparator");
                    _upperToolbarItems.Add(toolbarEnableSeparator);
                        
                    _upperToolbarItems.Add(toolbarFaultReset);

                    ToolbarSeparator toolbarFaultResetSeparator = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(toolbarFaultResetSeparator);
                }
                catch (Exception)
                { }

                // Upload runs ReadValuesCommand; download runs ReviewValuesCommand, which reaches
                // SaveValuesCommand only through the review window.
                ToolbarButton toolbarLoad = new ToolbarButton("LoopsConfigLoadButton", "Upload 'Loops Configuration' Settings from Drive", "../Resources/upload.png", "Load values from Drive", ReadValuesCommand);
                _lowerToolbarItems.Add(toolbarLoad);

                ToolbarButton toolbarDownload = new ToolbarButton("LoopsConfigSaveButton", "Download 'Loops Configuration' Settings to Drive", "../Resources/download.png", "Save values to Drive", ReviewValuesCommand);
                _lowerToolbarItems.Add(toolbarDownload);

                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Undoes addToolbarIcons: it clears the current upper items and puts back the saved copy,
        /// empties the lower items and hides the lower bar, with status updates paused meanwhile.
        /// </summary>
        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;

            if (Toolbar.Instance.LowerItems != null)
            {
                Toolbar.Instance.LowerItems.Clear();
            }

            Toolbar.Instance.IsLowerVisible = false;
            Toolbar.Instance.UpdateStatusEnabled = true;
        }
        
        /// <summary>
        /// No dialog appears while the controller reports a lost connection; otherwise the modal
        /// error window blocks until it is closed.
        /// </summary>
        public void ShowError(string sHeader, string sMessage)
        {
            if (!(_myMC.ConnectionLost))
            {
                UserInteractionWindow prompt = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                prompt.Owner                 = Application.Current.MainWindow;
                prompt.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                prompt.ShowDialog();
            }
        }
    }
}
