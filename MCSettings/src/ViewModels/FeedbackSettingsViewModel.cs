/*
 * Backs the feedback settings page for one online motion controller: the user picks a position and
 * a velocity feedback sensor, each choice is compared with the value last synchronized with the
 * drive, and both values can be read from or written to the drive over the network. Navigation
 * drives the lifecycle. OnNavigatedTo binds the controller named by the ID parameter, registers
 * load and save delegates with the menu, builds the toolbar and loads the values. OnNavigatedFrom
 * offers a review of unsaved changes, stores the edits, restores the toolbar and unregisters the
 * delegates. Two SettingsFeedbacks objects are shared by all methods: _settings holds the edited
 * selection and _settingsSynch holds the drive-synchronized one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.Views;
using MCManager.ViewModels.ViewHelpers;

using MCLocalization.Resources;

using MCSettings.Models;
using MCSettings.Views;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;

using Telerik.Windows.Controls;


namespace MCSettings.ViewModels
{
    /// <summary>
    /// View model for the feedback page; KeepAlive is false, so Prism drops the view from its
    /// region on deactivation and a later navigation builds a fresh instance.
    /// </summary>
    public class FeedbackSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Row names used by CreateSavingValues and matched again by OnSaveValues to find the
        /// review entries, so the two lookups must keep the same text.
        /// </summary>
        private const string sCPositionSensor = "Position sensor";
        private const string sCVelocitySensor = "Velocity sensor";

        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        /// <summary>
        /// Controller bound in OnNavigatedTo from the ID parameter; it stays null until then, and
        /// most methods dereference it.
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Selection as currently edited in the UI; GetParameters replaces it with the controller
        /// configuration's feedback settings.
        /// </summary>
        private SettingsFeedbacks _settings;
        /// <summary>
        /// Values last confirmed by the drive; only its two sensor fields are read or written, and
        /// comparing them against _settings gives the colour brushes and the unsaved-changes check.
        /// </summary>
        private SettingsFeedbacks _settingsSynch;
        private DataTransformer _dt;

        /// <summary>
        /// Brushes returned by the colour properties: _base when a value matches the synchronized
        /// one, _modified when it differs.
        /// </summary>
        private SolidColorBrush _base;
        private SolidColorBrush _modified;

        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        /// <summary>
        /// Snapshot of the upper toolbar items taken before this page adds its buttons, so
        /// removeToolbarIcons can put the toolbar back as it was.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        public FeedbackSettingsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();

            // _myMC has not been assigned yet at this point, so both objects are built from a null
            // controller; GetParameters later swaps _settings for the configured one.
            _settings = new SettingsFeedbacks(_myMC);
            _settingsSynch = new SettingsFeedbacks(_myMC);

            _base = new SolidColorBrush(MCManager.LayoutValues.BaseColor);
            _modified = new SolidColorBrush(MCManager.LayoutValues.ModifiedColor);

            // Every command takes an object argument; only OnSaveValues reads it, the other
            // handlers ignore it.
            ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);
            SaveValuesCommand = new DelegateCommand<object>(OnSaveValues);
            ReviewValuesCommand = new DelegateCommand<object>(OnReviewValues);
            ReadValuesCommand = new DelegateCommand<object>(OnReadValues);
        }

        #region Public properties

        /// <summary>
        /// Header image
        /// </summary>
        public string HeaderImage => (string)ResourceNames.ImageConverter.Convert(null, null, "feedback_48.png", null);

        /// <summary>
        /// Info image
        /// </summary>
        public string InfoImage => "../Resources/info_small.png";

        /// <summary>
        /// Selected position sensor, the value that gets written to drive object 0x2310/0x03.
        /// </summary>
        public PositionFeedbacks PositionSensor
        {
            get => _settings.PositionSensor;
            set
            {
                // The value is stored and the colour is re-raised before anything else, so the
                // binding updates even if the later calls fail.
                _settings.PositionSensor = value;
                OnPropertyChanged("PositionSensor");
                OnPropertyChanged("PositionSensorColor");
                // Pushes the new selection into the controller configuration and its unit
                // converter at once, so units depend on the edited value rather than on the drive
                // value.
                updateConversionParameters();

                if (_myMC != null)
                {
                    _myMC.setTreeNodesVisibility();
                    // The velocity warnings are refreshed here as well, because a derivative
                    // velocity feedback can only give units when a position feedback exists.
                    UpdatePositionUnitsWarnings(value);
                    UpdateVelocityUnitsWarnings(_settings.VelocitySensor, value);
                }
            }
        }
        /// <summary>
        /// Lazily yields the position sensor options filled in by createAvailableValues; it yields
        /// nothing while that list is null.
        /// </summary>
        public IEnumerable<PositionFeedbacks> SupportedPositionFeedbacksGet()
        {
            if (_settings.PositionSensorValues != null)
            {
                foreach (PositionFeedbacks positionFeedback in _settings.PositionSensorValues)
                    yield return positionFeedback;
            }
        }
        /// <summary>
        /// Recomputed on every read; callers must raise PositionSensorColor after changing either
        /// _settings or _settingsSynch.
        /// </summary>
        public Brush PositionSensorColor => _settings.PositionSensor == _settingsSynch.PositionSensor ? _base : _modified;

        /// <summary>
        /// Selected velocity sensor, the value that gets written to drive object 0x2310/0x02.
        /// </summary>
        public VelocityFeedbacks VelocitySensor
        {
            get => _settings.VelocitySensor;
            set
            {
                _settings.VelocitySensor = value;
                OnPropertyChanged("VelocitySensor");
                OnPropertyChanged("VelocitySensorColor");
                updateConversionParameters();

                if (_myMC != null)
                {
                    _myMC.setTreeNodesVisibility();
                    // Only velocity warnings are refreshed here; position units do not depend on
                    // the velocity sensor.
                    UpdateVelocityUnitsWarnings(value, _settings.PositionSensor);
                }
            }
        }
        /// <summary>
        /// Same lazy enumeration as the position list, over the velocity options.
        /// </summary>
        public IEnumerable<VelocityFeedbacks> SupportedVelocityFeedbacksGet()
        {
            if (_settings.VelocitySensorValues != null)
            {
                foreach (VelocityFeedbacks velocityFeedback in _settings.VelocitySensorValues)
                    yield return velocityFeedback;
            }
        }
        public Brush VelocitySensorColor => _settings.VelocitySensor == _settingsSynch.VelocitySensor ? _base : _modified;
        #endregion

        #region INavigationAware implementation

        /// <summary>
        /// Determines if this instance can handle the navigation request
        /// </summary>
        /// <param name="navigationContext">The navigation context</param>
        /// <returns>True if this instance can handle the navigation request.</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Any navigation request reuses this instance while it is alive, whatever its
            // parameters.
            return true;
        }

        /// <summary>
        /// Called when this instance is navigated to.
        /// </summary>
        /// <param name="navigationContext">The navigation context</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Without an ID nothing is bound or loaded, so _myMC stays null and the page shows
            // defaults.
            if (navigationContext.Parameters["ID"] != null)
            {
                string id = (string)navigationContext.Parameters["ID"];

                // _myMC must be set before the toolbar and GetParameters run, since both read the
                // controller state.
                _myMC = _mcManager.getOnlineMCByName(id);
                _mcManager.CurrentDriveInfo.Name = id;

                // The menu calls these delegates to reload or store this page's values;
                // OnNavigatedFrom replaces them with null.
                MCMenu.Instance.addGetParametersDelegate(GetParameters);
                MCMenu.Instance.addSaveParametersDelegate(SaveParameters);

                // toolbar
                addToolbarIcons();

                // Load settings parameters
                GetParameters();
            }
        }

        /// <summary>
        /// Called when this instance is navigated from.
        /// </summary>
        /// <param name="navigationContext">The navigation context</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                // With a lost connection the review and the store step are both skipped, and the
                // method goes straight to restoring the toolbar.
                if (_myMC != null && !_myMC.ConnectionLost)
                {
                    // check if there are unsaved changes
                    if (AreNotSynchedValues())
                    {
                        // Passing true lists only changed values; the review's save action is
                        // bound to SaveValuesCommand, so confirming it ends up in OnSaveValues.
                        SaveValuesReview saveValuesReview = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);
                        // The review object is placed in the MainRegion context before the modal
                        // window opens.
                        _regionManager.Regions["MainRegion"].Context = saveValuesReview;

                        var wdSaveChanges = new LeaveSettingWindow { Header = "Values Review",
                                                                     WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                                                     Owner = Application.Current.MainWindow,
                                                                     ResizeMode = ResizeMode.NoResize
                                                                   };
                        wdSaveChanges.ShowDialog();
                    }

                    // Runs whether or not the user saved in the dialog, so the edited selection
                    // always reaches the controller configuration, even if it never reaches the
                    // drive.
                    SaveParameters();
                }

                // remove toolbar
                removeToolbarIcons();
            }
            catch(Exception e)
            {
                // ShowError dereferences _myMC, hence the null check before calling it.
                if (_myMC != null)
                    ShowError("Error found", e.Message);
            }
            finally
            {
                // Unregisters in finally so the menu never keeps delegates that point at this
                // discarded instance, even after an error.
                MCMenu.Instance.addGetParametersDelegate(null);
                MCMenu.Instance.addSaveParametersDelegate(null);
            }
        }

        /// <summary>
        /// The view is removed from its region when navigated away from, which is why every visit
        /// rebuilds the toolbar and reloads the values.
        /// </summary>
        public bool KeepAlive => false;

        #endregion

        #region Commands

        /// <summary>
        /// Enable Disable command
        /// </summary>
        public ICommand ToolbarEnableCommand { get; private set; }

        /// <summary>
        /// ToolbarEnableCommand handling
        /// </summary>
        public void OnToolbarEnable(object arg)
        {
            // The button is found by name; the text it shows is the only record of whether the
            // next press enables or disables the motor.
            ToolbarButton button = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if(button != null)
            {
                try
                {
                    // Enable text means the motor is off: the drive is asked for OperationEnabled
                    // and the button then flips to its Disable form.
                    if (button.Text == ResourceTexts.EnableMotorText)
                    {
                        if(_myMC != null)
                        {
                            // If this call throws, the lines below are skipped, so the button
                            // keeps its old text and matches the drive again.
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.OperationEnabled);

                            button.setText(ResourceTexts.DisableMotorText);
                            button.setImage("../Resources/toolbar_disable.png");
                            button.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (button.Text == ResourceTexts.DisableMotorText)
                    {
                        if(_myMC != null)
                        {
                            // Disabling goes back to SwitchOn rather than to a state further down.
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOn);

                            button.setText(ResourceTexts.EnableMotorText);
                            button.setImage("../Resources/toolbar_enable.png");
                            button.setToolTip(ResourceTexts.EnableMotorDescriptionText);
                        }
                    }
                }
                catch(Exception e)
                {
                    ShowError("Error found", e.Message);
                }
            }
        }

        /// <summary>
        /// Fault Reset command
        /// </summary>
        public ICommand FaultResetCommand { get; private set; }

        /// <summary>
        /// FaultResetCommand handling
        /// </summary>
        public void OnFaultReset(object arg)
        {
            // Both buttons must exist, because after a reset the Enable button has to be turned
            // back on.
            ToolbarButton button = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton buttonEnable = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if (button != null && buttonEnable != null && _myMC != null)
            {
                try
                {
                    // SwitchOnDisabled is requested as the reset; if it succeeds, Fault Reset is
                    // greyed out and Enable becomes usable, the reverse of the Fault layout set in
                    // addToolbarIcons.
                    _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOnDisabled);
                    button.IsEnabled = false;
                    buttonEnable.IsEnabled = true;       
                }
                catch
                {
                    // Any failure gives this fixed text; the exception message is not shown.
                    ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                }
            }
        }

        /// <summary>
        /// Read from drive command
        /// </summary>
        public ICommand ReadValuesCommand { get; private set; }

        /// <summary>
        /// ReadValuesCommand handling
        /// </summary>
        public void OnReadValues(object arg)
        {
            // Reading overwrites the edited values, so confirmation is asked only when there is
            // something to lose; otherwise the read runs at once with null arguments.
            if(AreNotSynchedValues())
            {
                string headerMessage = "Upload from drive";
                string message = "Actual modified values will be lost.\nContinue anyway?";
                var wdYesNo = new UserInteractionWindow(UserWindowType.YesNo, headerMessage, message)
                { 
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // The read happens in the Closed handler, which sees the user's answer through the
                // event arguments.
                wdYesNo.Closed += OnClosedRead;
                wdYesNo.ShowDialog();
            }
            else OnClosedRead(null,null);
        }

        /// <summary>
        /// Reads both sensors from the drive and makes the drive values both the edited and the
        /// synchronized state.
        /// </summary>
        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {   
            // A null e means the read was started without the dialog; otherwise only an explicit
            // Yes (DialogResult true) continues, and No or closing the window leaves everything as
            // it was.
            if (e == null || (e.DialogResult.GetValueOrDefault() && e.DialogResult.HasValue))
            {
                var readValues = new ObservableCollection<MCObjectIOResult>();

                try
                {
                    // Position sensor
                    MCObject tmpObject1 = _myMC.getObjectByIndex("0x2310", "0x03");
                    // A sensor whose object the controller does not have is skipped and adds
                    // nothing to readValues.
                    if (tmpObject1 != null)
                    {
                        // A confirmed read; the result carries both the read value and the
                        // SyncValue used for the synchronized copy.
                        MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(tmpObject1);

                        // Set through the property so the conversion update and unit warnings run
                        // as they do for a user edit.
                        PositionSensor = _settings.getPositionSensorFromValue(result.Object.Value);
                        _settingsSynch.PositionSensor = _settings.getPositionSensorFromValue(result.Object.SyncValue);
                        // The setter raised the colour before _settingsSynch changed, so it is
                        // raised again to show the now-matching state.
                        OnPropertyChanged("PositionSensorColor");

                        readValues.Add(result);
                    }

                    // Velocity sensor
                    MCObject tmpObject2 = _myMC.getObjectByIndex("0x2310", "0x02");
                    if (tmpObject2 != null)
                    {
                        MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(tmpObject2);

                        VelocitySensor = _settings.getVelocitySensorFromValue(result.Object.Value);
                        _settingsSynch.VelocitySensor = _settings.getVelocitySensorFromValue(result.Object.SyncValue);
                        OnPropertyChanged("VelocitySensorColor");

                        readValues.Add(result);
                    }
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }

                // Runs even after an exception, using whichever results were collected before the
                // failure; for example, if the velocity read throws, only the position result is
                // applied.
                var readObjects = _myMC.getObjectsfromIOResult(readValues);
                var errorsObjects = _myMC.getErrorsfromIOResult(readValues);

                if (errorsObjects.Count > 0)
                {
                    _myMC.printReadErrors(errorsObjects);
                }

                // Hands the successfully read objects back to the controller as its network
                // values.
                _myMC.setControllerNetworkValues(readObjects);
            }
        }

        /// <summary>
        /// True when either sensor differs from its synchronized value; drives the leave-page
        /// review and the read confirmation.
        /// </summary>
        private bool AreNotSynchedValues()
        {
            if (_settingsSynch.PositionSensor != _settings.PositionSensor ||
                _settingsSynch.VelocitySensor != _settings.VelocitySensor)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Review Values command
        /// </summary>
        public ICommand ReviewValuesCommand { get; private set; }

        /// <summary>
        /// ReviewValuesCommand handling
        /// </summary>
        public void OnReviewValues(object arg)
        {
            // Passing false lists both sensors, changed or not, for the user to review before a
            // download.
            SaveValuesReview saveValuesReview = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);
            _regionManager.Regions["MainRegion"].Context = saveValuesReview;

            var saveReview2D = new Save2DriveReviewWindow { Header = "Values Review",
                                                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                                            Owner = Application.Current.MainWindow,
                                                            ResizeMode = ResizeMode.NoResize
                                                          };
            saveReview2D.ShowDialog();
        }

        /// <summary>
        /// Save Values command
        /// </summary>
        public ICommand SaveValuesCommand { get; private set; }

        /// <summary>
        /// SaveValuesCommand handling
        /// </summary>
        public void OnSaveValues(object arg)
        {
            // A null argument does nothing. Otherwise the review window must pass a list with the
            // restart flag at index 0 and the ValueInfo collection at index 1, or the casts throw.
            if (arg == null)
                return;

            var argsList = (List<object>)arg;
            bool bRestartDrive = Convert.ToBoolean(argsList.ElementAt(0));
            var valuesArray = ((ObservableCollection<ValueInfo>)argsList.ElementAt(1));
            var readValues = new ObservableCollection<MCObjectIOResult>();

            try
            {
                // Position sensor
                ValueInfo valuePosition = valuesArray.FirstOrDefault(value => value.Name == sCPositionSensor);
                // Only rows the user left active in the review are written; a missing row counts
                // as inactive.
                if (valuePosition != null && valuePosition.IsActive)
                {
                    MCObject tmpObject = _myMC.getObjectByIndex("0x2310", "0x03");
                    if (tmpObject != null)
                    {
                        // The edited enum is turned back into the drive's raw value before the
                        // confirmed write.
                        tmpObject.Value = _settings.getValueFromPositionSensor(PositionSensor);
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(tmpObject);

                        // Only the synchronized copy is updated from the write result; the edited
                        // value stays as it is, so a drive that reports a different value shows up
                        // as modified.
                        _settingsSynch.PositionSensor = _settings.getPositionSensorFromValue(result.Object.SyncValue);
                        OnPropertyChanged("PositionSensorColor");

                        readValues.Add(result);
                    }
                }

                // Velocity sensor
                ValueInfo valueVelocity = valuesArray.FirstOrDefault(value => value.Name == sCVelocitySensor);
                if (valueVelocity != null && valueVelocity.IsActive)
                {
                    MCObject tmpObject = _myMC.getObjectByIndex("0x2310", "0x02");
                    if (tmpObject != null)
                    {
                        tmpObject.Value = _settings.getValueFromVelocitySensor(VelocitySensor);
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(tmpObject);

                        _settingsSynch.VelocitySensor = _settings.getVelocitySensorFromValue(result.Object.SyncValue);
                        OnPropertyChanged("VelocitySensorColor");

                        readValues.Add(result);
                    }
                }
            }
            catch (Exception exc)
            {
                ShowError("Error found", exc.Message);
            }

            // As in the read path, whatever results were collected are applied and their errors
            // reported even when a later write threw.
            var writeObjects = _myMC.getObjectsfromIOResult(readValues);
            var errorsObjects = _myMC.getErrorsfromIOResult(readValues);

            if (errorsObjects.Count > 0)
            {
                _myMC.printWriteErrors(errorsObjects);
            }

            // Successful writes become the controller's network values before any commit.
            _myMC.setControllerNetworkValues(writeObjects);

            // need to restart the drive?
            if (bRestartDrive)
            {
                try
                {
                    // Runs only when the review asked for a restart; a failure is reported, and
                    // the values already written stay in place.
                    _myMC.CommitParameters();
                }
                catch (Exception)
                {
                    ShowError("Save Values", "Unable to Commit Parameters to Drive");
                    // Close subwindow and continue
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Load settings from file/structures into UI
        /// </summary>
        private void GetParameters()
        {
            // Load order matters: _settings is swapped first, its option lists are built, then the
            // sensors are set through the setters, which also store back to the configuration and
            // refresh warnings.
            try
            {
                // From here on, edits go into the object the controller's ConfigHelper supplies,
                // not into the one made in the constructor.
                _settings = _myMC.ConfigHelper.FeedbacksSettings;
                _settings.createAvailableValues(_myMC);
                OnPropertyChanged("SupportedPositionFeedbacks");
                OnPropertyChanged("SupportedVelocityFeedbacks");

                // Position sensor
                MCObject tmpObject1 = _myMC.getObjectByIndex("0x2310", "0x03");
                if (tmpObject1 != null)
                {
                    // Value is the controller's current value and SyncValue is the one last agreed
                    // with the drive; they can differ if an earlier visit left unsaved edits.
                    PositionSensor = _settings.getPositionSensorFromValue(tmpObject1.Value);
                    _settingsSynch.PositionSensor = _settings.getPositionSensorFromValue(tmpObject1.SyncValue);
                }

                // Velocity sensor
                MCObject tmpObject2 = _myMC.getObjectByIndex("0x2310", "0x02");
                if (tmpObject2 != null)
                {
                    VelocitySensor = _settings.getVelocitySensorFromValue(tmpObject2.Value);
                    _settingsSynch.VelocitySensor = _settings.getVelocitySensorFromValue(tmpObject2.SyncValue);
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }

            // Raised once at the end because the synchronized values were set after the setters
            // had already raised their colours.
            UpdateParametersColors();
        }

        /// <summary>
        /// Save settings from UI into file/structures
        /// </summary>
        private void SaveParameters()
        {
            try
            {
                _myMC.ConfigHelper.FeedbacksSettings = _settings;

                // Position sensor
                MCObject tempObject1 = _myMC.getObjectByIndex("0x2310", "0x03");
                if (tempObject1 != null)
                {
                    // The enum is converted to the raw value the object stores, the reverse of
                    // getPositionSensorFromValue.
                    _myMC.setObjectValue(tempObject1, _settings.getValueFromPositionSensor(PositionSensor));
                }

                // Velocity sensor
                MCObject tempObject2 = _myMC.getObjectByIndex("0x2310", "0x02");
                if (tempObject2 != null)
                {
                    _myMC.setObjectValue(tempObject2, _settings.getValueFromVelocitySensor(VelocitySensor));
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }
        }

        /// <summary>
        /// Update settings values colors
        /// </summary>
        private void UpdateParametersColors()
        {
            OnPropertyChanged("PositionSensorColor");
            OnPropertyChanged("VelocitySensorColor");
        }

        /// <summary>
        /// Add warnings if units can't be estimated from Position feedback
        /// </summary>
        private void UpdatePositionUnitsWarnings(PositionFeedbacks positionFeedback)
        {
            // Position unit
            if (positionFeedback == PositionFeedbacks.TYPE_FEEDBACK_NONE)
            {
                // With no position feedback, both position and acceleration units lose their
                // source, so both get a warning under the Feedbacks category.
                if (_myMC != null)
                {
                    _myMC.ConfigHelper.AddWarning("Position units",
                                                  "Position units cannot be estimated from Feedback",
                                                  "Feedbacks");

                    // also add warning for Acceleration units                                                  
                    _myMC.ConfigHelper.AddWarning("Acceleration units",
                                                  "Acceleration units cannot be estimated from Feedback",
                                                  "Feedbacks");
                }
            }
            else
            {
                if (_myMC != null)
                {
                    // clear position unit
                    _myMC.ConfigHelper.RemoveWarning("Position units",
                                                     "Position units cannot be estimated from Feedback");

                    // also clear Acceleration units                                                  
                    _myMC.ConfigHelper.RemoveWarning("Acceleration units",
                                                     "Acceleration units cannot be estimated from Feedback");
                }
            }
        }

        /// <summary>
        /// Add warnings if units can't be estimated from Velocity feedback
        /// </summary>
        private void UpdateVelocityUnitsWarnings(VelocityFeedbacks velocityFeedback, PositionFeedbacks positionFeedback)
        {
            // Velocity unit
            if (velocityFeedback == VelocityFeedbacks.TYPE_FEEDBACK_NONE)
            {
                if (_myMC != null)
                {
                    _myMC.ConfigHelper.AddWarning("Velocity units",
                                                  "Velocity units cannot be estimated from Feedback",
                                                  "Feedbacks");
                }
            }
            else if (velocityFeedback == VelocityFeedbacks.TYPE_FEEDBACK_DERIVATIVE)
            {
                // A derivative velocity is taken from the position feedback, so its units exist
                // only when a position sensor is selected.
                if (positionFeedback == PositionFeedbacks.TYPE_FEEDBACK_NONE)
                {
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.AddWarning("Velocity units",
                                                      "Velocity units cannot be estimated from Feedback",
                                                      "Feedbacks");
                    }
                }
                else
                {
                    if (_myMC != null)
                    {
                        // clear Velocity unit
                        _myMC.ConfigHelper.RemoveWarning("Velocity units",
                                                         "Velocity units cannot be estimated from Feedback");
                    }
                }
            }
            else
            {
                if (_myMC != null)
                {
                    // clear Velocity unit                                                  
                    _myMC.ConfigHelper.RemoveWarning("Velocity units",
                                                     "Velocity units cannot be estimated from Feedback");
                }
            }
        }

        /// <summary>
        /// Creates saving values array
        /// </summary>
        private ObservableCollection<ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            var valuesList = new ObservableCollection<ValueInfo>();
            // Each row holds the name, the synchronized description, the edited description, a "-"
            // placeholder and whether the two sensor values match.
            valuesList.Add(new ValueInfo(sCPositionSensor,
                                         _settingsSynch.PositionSensor.GetLocalizedDescription(),
                                         _settings.PositionSensor.GetLocalizedDescription(),
                                         "-",
                                         _settingsSynch.PositionSensor == _settings.PositionSensor));

            valuesList.Add(new ValueInfo(sCVelocitySensor,
                                         _settingsSynch.VelocitySensor.GetLocalizedDescription(),
                                         _settings.VelocitySensor.GetLocalizedDescription(),
                                         "-",
                                         _settingsSynch.VelocitySensor == _settings.VelocitySensor));

            // With bOnlyChanged, rows whose IsSync is false are kept; for example, if only the
            // position sensor was changed, the result holds just that one row, and with no changes
            // it is empty.
            if(bOnlyChanged)
            {
                ObservableCollection<ValueInfo> filteredValuesList = new ObservableCollection<ValueInfo>();
                foreach(ValueInfo value in valuesList)
                {
                    if(value.IsSync == false)
                    {
                        filteredValuesList.Add(value);
                    }
                }
                valuesList = filteredValuesList;
            }

            return valuesList;
        }

        /// <summary>
        /// Push conversion parameters values into MC controller to estimate inverse conversion
        /// </summary>
        private void updateConversionParameters()
        {
            // The configuration is written first so the converter recalculates from the new sensor
            // selection.
            SaveParameters();
            _myMC.UnitsConverter.updateParameterValues();
        }

        /// <summary>
        /// Add toolbar icons
        /// </summary>
        private void addToolbarIcons()
        {
            // Status updates stay off while the toolbar is rebuilt and are turned back on at the
            // end, and on the early-return path too.
            Toolbar.Instance.UpdateStatusEnabled = false;

            _upperToolbarItems = Toolbar.Instance.UpperItems;
            if (_upperToolbarItems == null)
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            // A separate copy, so buttons added to _upperToolbarItems below do not appear in the
            // backup.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);

            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();

            // With no controller, no buttons are added and the lower bar stays as it was.
            if (_myMC != null)
            {
                // Tools
                ToolbarButton motionButton = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null);
                // These tool buttons have no command, so pressing them here does nothing.
                _upperToolbarItems.Add(motionButton);
                ToolbarButton scopeButton = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null);
                _upperToolbarItems.Add(scopeButton);
                ToolbarButton composerButton = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null);
                _upperToolbarItems.Add(composerButton);
                ToolbarButton unitsButton = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null);
                _upperToolbarItems.Add(unitsButton);
                ToolbarSeparator toolsSeparator = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(toolsSeparator);

                // Default Enable Button values
                COMMNETAPI.EStateMachineStatusManaged sMStatus = COMMNETAPI.EStateMachineStatusManaged.Unknown;
                try
                {
                    // If the state cannot be read, the method returns after re-enabling status
                    // updates: the tool buttons remain, but Enable, Fault Reset and the lower
                    // buttons are not added.
                    sMStatus = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                try
                {
                    // set Motor buttons values in upper status bar
                    ToolbarButton enableMotorButton = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);
                    ToolbarButton faultResetButton = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png", "Execute Fault Reset", FaultResetCommand);

                    // update just depending on MC status    
                    if (sMStatus == COMMNETAPI.EStateMachineStatusManaged.OperationEnabled)
                    {
                        // Replaces the Enable-form button built above so OnToolbarEnable, which
                        // reads the text, sends the drive to SwitchOn on the next press.
                        enableMotorButton = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                        enableMotorButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }
                    else if (sMStatus == COMMNETAPI.EStateMachineStatusManaged.Fault)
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
                    ToolbarSeparator enableSeparator = new ToolbarSeparator("EnableSeparator");
                    _upperToolbarItems.Add(enableSeparator);
                    _upperToolbarItems.Add(faultResetButton);
                    ToolbarSeparator faultResetSeparator = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(faultResetSeparator);
                }
                catch (Exception)
                { }

                // Review Values Bottom status bar
                ToolbarButton saveValuesButton = new ToolbarButton("FeedbacksSaveButton", "Download 'Feedbacks' Settings to Drive", "../Resources/download.png", "Save values to Drive", ReviewValuesCommand);
                ToolbarButton readValuesButton = new ToolbarButton("FeedbacksLoadButton", "Upload 'Feedbacks' Settings from Drive", "../Resources/upload.png", "Load values from Drive", ReadValuesCommand);

                // Upload is placed before Download in the lower bar; Download opens the review
                // first and does not write directly.
                _lowerToolbarItems.Add(readValuesButton);
                _lowerToolbarItems.Add(saveValuesButton);

                // Assigned back in case the toolbar had no lower collection and a new one was
                // created above.
                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }
            
            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Remove toolbar icons
        /// </summary>
        private void removeToolbarIcons()
        {
            // Status updates are suspended while the items change, as in addToolbarIcons.
            Toolbar.Instance.UpdateStatusEnabled = false;

            // The current collection is emptied before the backup taken in addToolbarIcons is put
            // in its place.
            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;

            // The lower bar is emptied rather than restored, and then hidden.
            if (Toolbar.Instance.LowerItems != null)
                Toolbar.Instance.LowerItems.Clear();

            Toolbar.Instance.IsLowerVisible = false;

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Show Error Window
        /// </summary>
        public void ShowError(string sHeader, string sMessage)
        {
            // show message
            if (_myMC.ConnectionLost == false)
            {
                // Nothing is shown while the connection is lost; the dialog is modal and blocks
                // until the user closes it.
                var wdConnectionError = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage)
                {
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                wdConnectionError.ShowDialog();
            }
        }

        #endregion
    }
}
