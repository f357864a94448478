/*
 * Backs a WPF page that edits a drive's position, velocity and acceleration units, and keeps two
 * copies of them: the edited values in _settings, which is shared with the controller's
 * configuration helper, and the values the drive holds in _settingsSynch. Prism navigation drives
 * its lifecycle. Arriving binds to a named online controller, installs toolbar buttons and loads
 * values from the controller's local objects. Leaving offers a values review of unsynchronised
 * edits, writes the edits back to those objects and restores the toolbar. Upload re-reads the
 * three objects from the drive, while download opens a review window that calls back into the save
 * command, which writes the chosen entries and can commit them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using COMMNETAPI;
using MCLocalization.Resources;
using MCManager;
using MCManager.Models;
using MCManager.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Telerik.Windows.Controls;
using MCSettings.Models;
using MCSettings.Views;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Prism region member: INavigationAware supplies the arrive and leave hooks, and KeepAlive
    /// returning false lets the region drop the view after it is left, so each visit starts with a
    /// fresh instance and its own toolbar backup.
    /// </summary>
    public class UnitsSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager = null;
        /// <summary>
        /// Controller looked up by name in OnNavigatedTo; it is null before that, which the warning
        /// setters and toolbar code check for.
        /// </summary>
        private MotionController _myMC = null;
        private DataTransformer _dt = null;
        /// <summary>
        /// Edited values. GetParameters replaces this reference with the configuration helper's
        /// UnitsSettings object, so edits made through the unit properties change that shared
        /// object directly, and SaveParameters hands the same reference back.
        /// </summary>
        private SettingsUnits _settings = null;
        /// <summary>
        /// Values the drive is known to hold, decoded from each object's SyncValue. It is a
        /// separate instance that is never swapped out. Comparing it with _settings decides the
        /// field colours, the rows offered for review and whether leaving or uploading needs
        /// confirmation.
        /// </summary>
        private SettingsUnits _settingsSynch = null;
        /// <summary>
        /// Copy of _settings taken at the end of GetParameters; it stays null if any unit object is
        /// missing.
        /// </summary>
        private SettingsUnits _settingsInit = null;
        /// <summary>
        /// Brushes returned by the colour properties: _base when a field matches the drive copy,
        /// _modified when it differs.
        /// </summary>
        private SolidColorBrush _base = null;
        private SolidColorBrush _modified = null;
        /// <summary>
        /// Kept in a field so that the same delegate instance is handed to
        /// setSettingsEnabledDelegate on arrival; leaving passes null instead.
        /// </summary>
        private SettingEnabledChangedDelegate _unitsEnabledDelegate = null;

        // Warning visibilities
        private Visibility _positionUnitsWarningVisibility = Visibility.Collapsed;
        private Visibility _velocityUnitsWarningVisibility = Visibility.Collapsed;
        private Visibility _accelerationUnitsWarningVisibility = Visibility.Collapsed;

        // ToolBar var
        private ObservableCollection<IToolbarElement> _upperToolbarItems = null;
        /// <summary>
        /// Copy of the toolbar's upper items, taken before this page adds its buttons;
        /// removeToolbarIcons installs it back as the upper collection.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak = null;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems = null;

        /// <summary>
        /// Only builds local state and commands. No controller is touched until OnNavigatedTo, and
        /// GetParameters replaces the _settings object created here.
        /// </summary>
        public UnitsSettingsViewModel()
            : base()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();
            _settings = new SettingsUnits();
            _settingsSynch = new SettingsUnits();
            _settingsInit = null;
            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);
            _unitsEnabledDelegate = new SettingEnabledChangedDelegate(this.onSettingEnabledChanged);
            ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);
            // SaveValuesCommand is not placed on the toolbar; it is passed to the review windows,
            // which invoke it with the chosen entries.
            SaveValuesCommand = new DelegateCommand<object>(OnSaveValues);
            ReviewValuesCommand = new DelegateCommand<object>(OnReviewValues);
            ReadValuesCommand = new DelegateCommand<object>(OnReadValues);
        }

        public string HeaderImage
        {
            get
            {
                // The image file name goes in as the converter parameter; the value and culture
                // arguments are null, so the result depends only on that name.
                return (string)ResourceNames.ImageConverter.Convert(null, null, "units_48.png", null);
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

        public string PositionUnit
        {
            get
            {
                return _settings.PositionUnit;
            }
            set
            {
                // Writes straight into the shared settings object. The colour notification is also
                // raised because PositionUnitColor compares this value with the drive copy.
                _settings.PositionUnit = value;
                this.OnPropertyChanged("PositionUnit");
                this.OnPropertyChanged("PositionUnitColor");
            }
        }

        public Brush PositionUnitColor
        {
            get
            {
                // Example: the drive copy holds one unit and the user picks another from
                // PositionUnitValues. The strings differ, so the modified brush is returned until
                // an upload or save brings the drive copy into line.
                if (_settings.PositionUnit != _settingsSynch.PositionUnit)
                    return _modified;
                return _base;
            }
        }

        /// <summary>
        /// The lists come from whichever settings object is current, which after GetParameters is
        /// the configuration helper's object.
        /// </summary>
        public ObservableCollection<string> PositionUnitValues
        {
            get
            {
                return _settings.PositionUnitValues;
            }
        }

        public Visibility PositionUnitsWarningVisibility
        {
            get
            {
                return _positionUnitsWarningVisibility;
            }
            set
            {
                // Besides toggling the icon, the setter mirrors the state into the controller's
                // warning list under the Feedbacks group. RemoveWarning gets the same name and
                // message text as AddWarning, so the two strings must change together. Setting
                // Visible again calls AddWarning again.
                _positionUnitsWarningVisibility = value;
                if (value == Visibility.Visible)
                {
                    // Add warning
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.AddWarning("Position units", "Position units cannot be estimated from Feedback", "Feedbacks");
                    }
                }
                else
                {
                    // Remove warning
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.RemoveWarning("Position units", "Position units cannot be estimated from Feedback");
                    }

                }
                this.OnPropertyChanged("PositionUnitsWarningVisibility");
            }
        }

        /// <summary>
        /// Same text as the one passed to AddWarning and RemoveWarning in the setter above.
        /// </summary>
        public string PositionUnitsWarningMessage
        {
            get
            {
                return "Position units cannot be estimated from Feedback";
            }
        }

        public string VelocityUnit
        {
            get
            {
                return _settings.VelocityUnit;
            }
            set
            {
                _settings.VelocityUnit = value;
                this.OnPropertyChanged("VelocityUnit");
                this.OnPropertyChanged("VelocityUnitColor");
            }
        }

        public Brush VelocityUnitColor
        {
            get
            {
                if (_settings.VelocityUnit != _settingsSynch.VelocityUnit)
                    return _modified;
                return _base;
            }
        }

        public ObservableCollection<string> VelocityUnitValues
        {
            get
            {
                return _settings.VelocityUnitValues;
            }
        }

        public Visibility VelocityUnitsWarningVisibility
        {
            get
            {
                return _velocityUnitsWarningVisibility;
            }
            set
            {
                // Same add and remove pairing as PositionUnitsWarningVisibility, keyed on the
                // velocity name and message.
                _velocityUnitsWarningVisibility = value;
                if (value == Visibility.Visible)
                {
                    // Add warning
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.AddWarning("Velocity units", "Velocity units cannot be estimated from Feedback", "Feedbacks");
                    }
                }
                else
                {
                    // Remove warning
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.RemoveWarning("Velocity units", "Velocity units cannot be estimated from Feedback");
                    }
                }
                this.OnPropertyChanged("VelocityUnitsWarningVisibility");
            }
        }

        public string VelocityUnitsWarningMessage
        {
            get
            {
                return "Velocity units cannot be estimated from Feedback";
            }
        }

        public string AccelerationUnit
        {
            get
            {
                return _settings.AccelerationUnit;
            }
            set
            {
                _settings.AccelerationUnit = value;
                this.OnPropertyChanged("AccelerationUnit");
                this.OnPropertyChanged("AccelerationUnitColor");
            }
        }

        public Brush AccelerationUnitColor
        {
            get
            {
                if (_settings.AccelerationUnit != _settingsSynch.AccelerationUnit)
                    return _modified;
                return _base;
            }
        }

        public ObservableCollection<string> AccelerationUnitValues
        {
            get
            {
                return _settings.AccelerationUnitValues;
            }
        }

        public Visibility AccelerationUnitsWarningVisibility
        {
            get
            {
                return _accelerationUnitsWarningVisibility;
            }
            set
            {
                // Same add and remove pairing as the position warning, keyed on the acceleration
                // name and message.
                _accelerationUnitsWarningVisibility = value;
                if (value == Visibility.Visible)
                {
                    // Add warning
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.AddWarning("Acceleration units", "Acceleration units cannot be estimated from Feedback", "Feedbacks");
                    }
                }
                else
                {
                    // Remove warning
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.RemoveWarning("Acceleration units", "Acceleration units cannot be estimated from Feedback");
                    }
                }
                this.OnPropertyChanged("AccelerationUnitsWarningVisibility");
            }
        }

        public string AccelerationUnitsWarningMessage
        {
            get
            {
                return "Acceleration units cannot be estimated from Feedback";
            }
        }

        public string ForceUnit
        {
            get
            {
                return _settings.LinearForceUnit;
            }
            set
            {
                _settings.LinearForceUnit = value;
                this.OnPropertyChanged("ForceUnit");
                this.OnPropertyChanged("ForceUnitColor");
            }
        }

        public Brush ForceUnitColor
        {
            // Force and torque are never compared with a drive copy, so their colour stays at the
            // base brush even after edits. UpdateParametersColor still notifies them.
            get
            {
                return _base;
            }
        }

        public ObservableCollection<string> ForceUnitValues
        {
            get
            {
                return _settings.LinearForceUnitValues;
            }
        }

        public string TorqueUnit
        {
            get
            {
                return _settings.RotaryTorqueUnit;
            }
            set
            {
                _settings.RotaryTorqueUnit = value;
                this.OnPropertyChanged("TorqueUnit");
                this.OnPropertyChanged("TorqueUnitColor");
            }
        }

        public Brush TorqueUnitColor
        {
            get
            {
                return _base;
            }
        }

        public ObservableCollection<string> TorqueUnitValues
        {
            get
            {
                return _settings.RotaryTorqueUnitValues;
            }
        }

        /// <summary>
        /// False when the drive lacks the unit registers (UserDisabled, set by disableWindow) or
        /// when the settings object is disabled. UserDisabled is checked first, so it wins.
        /// </summary>
        public bool IsControlEnabled
        {
            get
            {
                if (_settings.UserDisabled) return false;
                return _settings.IsEnabled;
            }
        }

        public Visibility AlertMessageVisibility
        {
            get
            {
                // Shown exactly when the controls are disabled.
                if (this.IsControlEnabled)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public String AlertMessage
        {
            get
            {
                // Gives the reason that matches IsControlEnabled: UserDisabled selects the
                // missing-registers text, and a plain IsEnabled of false selects the open-windows
                // text.
                if (_settings.UserDisabled)
                    return "Drive not contains user-defined units registers";
                else
                    return "Units cannot be changed while scope and/or motion window(s) are open";
            }
        }

        /// <summary>
        /// Always true, so Prism reuses this instance for any navigation request to the view
        /// instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Acts only when an ID parameter is present. The name selects the online controller and is
        /// also stored as the current drive name. _myMC must be set before addToolbarIcons and
        /// GetParameters, because both read it. The menu delegates let the shared menu trigger
        /// loading and saving for this page.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                string name = navigationContext.Parameters["ID"];
                _myMC = _mcManager.getOnlineMCByName(name);
                _mcManager.CurrentDriveInfo.Name = name;

                MCMenu.Instance.addGetParametersDelegate(new GetParametersDelegate(GetParameters));
                MCMenu.Instance.addSaveParametersDelegate(new SaveParametersDelegate(SaveParameters));
                this.addToolbarIcons();
                this.GetParameters();

                // Subscribe to getsettings rights changed delegate
                _myMC.setSettingsEnabledDelegate(_unitsEnabledDelegate);
            }
        }

        /// <summary>
        /// Nothing is saved while the connection is lost. Otherwise, when edits differ from the
        /// drive copy, a modal window lists only the changed entries. After that, SaveParameters
        /// always writes the edits to the local objects, whatever the user chose. Cleanup restores
        /// the toolbar and clears the menu and enabled-state delegates. Every exception is
        /// swallowed, so one thrown early skips the rest of the cleanup.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                if (!_myMC.ConnectionLost)
                {
                    if (AreNotSynchedValues())
                    {
                        // The review model is not passed to the window itself. It reaches the
                        // window only through the MainRegion context, so the context is set before
                        // the window is created.
                        SaveValuesReview svr = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);

                        _regionManager.Regions["MainRegion"].Context = svr;
                        LeaveSettingWindow save2DriveWindow = new LeaveSettingWindow();
                        save2DriveWindow.Header = "Values Review";
                        save2DriveWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        save2DriveWindow.Owner = Application.Current.MainWindow;
                        save2DriveWindow.ResizeMode = ResizeMode.NoResize;
                        save2DriveWindow.ShowDialog();
                    }
                    this.SaveParameters();
                }
            }
            catch (Exception e) { ShowError("Error found", e.Message); }
            finally
            {
                removeToolbarIcons();
                MCMenu.Instance.addGetParametersDelegate(null);
                MCMenu.Instance.addSaveParametersDelegate(null);
                // Unsubscribe from getsettings rights changed delegate
                _myMC.setSettingsEnabledDelegate(null);
            }
        }

        public bool KeepAlive
        {
            get
            {
                // False tells the Prism region to remove this view once it is navigated away from.
                return false;
            }
        }

        #region ToolbarEnableCommand

        public ICommand ToolbarEnableCommand { get; private set; }

        /// <summary>
        /// The button text is the only record of which way the toggle goes. The enable text sends
        /// EM_EDPOWERED and switches the button to its disable look. The disable text sends
        /// EM_OPERATIONENABLED and switches it back. The button changes only after setStateMachine
        /// returns, so a throw leaves it as it was and shows the message. Any other text does
        /// nothing.
        /// </summary>
        public void OnToolbarEnable(object arg)
        {
            ToolbarButton syncBtn = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if (syncBtn != null)
            {
                try
                {
                    // Estado actual es Disabled (deshabilitado la potencia) Cambio a Enable
                    if (syncBtn.Text == ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                            syncBtn.setText(ResourceTexts.DisableMotorText);
                            syncBtn.setImage("../Resources/toolbar_disable.png");
                            syncBtn.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (syncBtn.Text == ResourceTexts.DisableMotorText)
                    {
                        // Estado actual es Enable (Potencia habilitada) Cambio a Disable
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                            syncBtn.setText(ResourceTexts.EnableMotorText);
                            syncBtn.setImage("../Resources/toolbar_enable.png");
                            syncBtn.setToolTip(ResourceTexts.EnableMotorDescriptionText);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.ShowError("Error found", e.Message);
                }
            }
        }

        #endregion

        #region FaultResetCommand

        public ICommand FaultResetCommand { get; private set; }

        /// <summary>
        /// Does nothing unless both toolbar buttons and a controller exist. It sends EM_EXECUTION;
        /// on success the fault button is greyed and the enable button made usable, the reverse of
        /// the EM_FAULT layout from addToolbarIcons. On failure the buttons keep their state and a
        /// fixed message replaces the exception text.
        /// </summary>
        public void OnFaultReset(object arg)
        {
            ToolbarButton faultBtn = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton enableBtn = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");

            if (faultBtn != null && enableBtn != null)
            {
                if (_myMC != null)
                {
                    try
                    {
                        this._myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                        faultBtn.IsEnabled = false;
                        enableBtn.IsEnabled = true;
                    }
                    catch
                    {
                        this.ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                    }
                }
            }
        }

        #endregion

        #region ReadValues_Command
        public ICommand ReadValuesCommand { get; private set; }

        /// <summary>
        /// Uploading overwrites edits, so confirmation is asked only when edits differ from the
        /// drive copy, and the dialog's Closed handler performs the read. With nothing to lose, the
        /// handler is called directly with null arguments, which it treats as consent.
        /// </summary>
        public void OnReadValues(object arg)
        {
            if (AreNotSynchedValues())
            {
                String header = "Upload from drive";
                String message =
                    "Actual modified values will be lost." +
                    "\n" + "Continue anyway?";

                UserInteractionWindow window = new UserInteractionWindow(UserWindowType.YesNo, header, message);

                window.Owner = Application.Current.MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.Closed += new EventHandler<WindowClosedEventArgs>(OnClosedRead);

                window.ShowDialog();
            }
            else
            {
                this.OnClosedRead(null, null);
            }
        }

        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // A null event means no dialog was shown. Otherwise only an explicit OK proceeds,
            // because DialogResult is nullable and cancelling or closing gives false or null.
            if ((e == null) || (e.DialogResult == true))
            {
                // Collects each confirmed read so the controller can be updated afterwards, even
                // if a later object throws.
                ObservableCollection<MCObjectIOResult> results = new ObservableCollection<MCObjectIOResult>();
                try
                {
                    // Checks IsEnabled only, not UserDisabled. When it is false, results stays
                    // empty and the update after the catch runs with no objects.
                    if (_settings.IsEnabled)
                    {
                        // Get the Object from the work buffer
                        MCObject position_units_object = _myMC.getObjectByIndex("0x60a8", "0x0");
                        if (position_units_object != null)
                        {
                            // Unlike GetParameters, this reads the object from the drive and waits
                            // for confirmation. Value goes through the PositionUnit setter, which
                            // raises change events. SyncValue goes straight into the drive copy,
                            // which raises none, hence the explicit colour notification below.
                            MCObjectIOResult position_units_io_result = _myMC.readMCObjectFromNetworkConfirmed(position_units_object);
                            uint position_units_value = _dt.getNumericValueU32(position_units_io_result.Object.Value);
                            // A code with no matching unit maps to null and falls back to the
                            // first listed unit. For example, an unrecognised code makes the field
                            // show PositionUnitValues[0] instead of an empty selection.
                            string position_unit = _settings.getUnitsFromValue(position_units_value);
                            if (position_unit == null)
                            {
                                this.PositionUnit = _settings.PositionUnitValues.ElementAt(0);
                            }
                            else
                            {
                                this.PositionUnit = position_unit;
                            }
                            uint position_units_sync_value = _dt.getNumericValueU32(position_units_io_result.Object.SyncValue);
                            string syncUnit = _settingsSynch.getUnitsFromValue(position_units_sync_value);
                            if (syncUnit == null)
                            {
                                this._settingsSynch.PositionUnit = this._settingsSynch.PositionUnitValues.ElementAt(0);
                            }
                            else
                            {
                                this._settingsSynch.PositionUnit = syncUnit;
                            }
                            this.OnPropertyChanged("PositionUnitColor");
                            results.Add(position_units_io_result);
                        }

                        // Get the Object from the work buffer
                        MCObject velocity_units_object = _myMC.getObjectByIndex("0x60a9", "0x0");
                        // Same read pattern for velocity and then acceleration. A missing object
                        // is skipped quietly here, whereas GetParameters disables the page.
                        if (velocity_units_object != null)
                        {
                            MCObjectIOResult velocity_units_io_result = _myMC.readMCObjectFromNetworkConfirmed(velocity_units_object);
                            uint velocity_units_value = _dt.getNumericValueU32(velocity_units_io_result.Object.Value);
                            string velocity_unit = _settings.getUnitsFromValue(velocity_units_value);
                            if (velocity_unit == null)
                            {
                                this.VelocityUnit = _settings.VelocityUnitValues.ElementAt(0);
                            }
                            else
                            {
                                this.VelocityUnit = velocity_unit;
                            }
                            uint velocity_units_sync_value = _dt.getNumericValueU32(velocity_units_io_result.Object.SyncValue);
                            string syncUnit = _settingsSynch.getUnitsFromValue(velocity_units_sync_value);
                            if (syncUnit == null)
                            {
                                this._settingsSynch.VelocityUnit = this._settingsSynch.VelocityUnitValues.ElementAt(0);
                            }
                            else
                            {
                                this._settingsSynch.VelocityUnit = syncUnit;
                            }
                            this.OnPropertyChanged("VelocityUnitColor");
                            results.Add(velocity_units_io_result);
                        }

                        // Get the Object from the work buffer
                        MCObject acceleration_units_object = _myMC.getObjectByIndex("0x60aa", "0x0");
                        if (acceleration_units_object != null)
                        {
                            MCObjectIOResult acceleration_units_io_result = _myMC.readMCObjectFromNetworkConfirmed(acceleration_units_object);
                            uint acceleration_units_value = _dt.getNumericValueU32(acceleration_units_io_result.Object.Value);
                            string acceleration_unit = _settings.getUnitsFromValue(acceleration_units_value);
                            if (acceleration_unit == null)
                            {
                                this.AccelerationUnit = _settings.AccelerationUnitValues.ElementAt(0);
                            }
                            else
                            {
                                this.AccelerationUnit = acceleration_unit;
                            }
                            uint acceleration_units_sync_value = _dt.getNumericValueU32(acceleration_units_io_result.Object.SyncValue);
                            string syncUnit = _settingsSynch.getUnitsFromValue(acceleration_units_sync_value);
                            if (syncUnit == null)
                            {
                                this._settingsSynch.AccelerationUnit = this._settingsSynch.AccelerationUnitValues.ElementAt(0);
                            }
                            else
                            {
                                this._settingsSynch.AccelerationUnit = syncUnit;
                            }
                            this.OnPropertyChanged("AccelerationUnitColor");
                            results.Add(acceleration_units_io_result);
                        }
                    }
                    else
                    {
                        this.ShowError("Error found", "Cannot upload Settings with screen disabled.");
                    }
                }
                catch (Exception ex)
                {
                    this.ShowError("Error found", ex.Message);
                }
                // Acualizo los valores que he leido en el MotionController
                ObservableCollection<MCObject> lObjects = _myMC.getObjectsfromIOResult(results);
                // Runs after the catch, so objects read before an exception still reach the
                // controller, and any read errors are printed.
                ObservableCollection<MCObjectErrorInfo> lErrors = _myMC.getErrorsfromIOResult(results);
                if (lErrors.Count > 0) { _myMC.printReadErrors(lErrors); }
                _myMC.setControllerNetworkValues(lObjects);
            }
        }

        #endregion

        #region Compare

        private bool AreNotSynchedValues()
        {
            // True when any of the three units differs from the drive copy; force and torque are
            // not compared. Decides whether to confirm before upload and whether to show the
            // changed values when leaving.
            if (_settingsSynch.PositionUnit != _settings.PositionUnit ||
                _settingsSynch.VelocityUnit != _settings.VelocityUnit ||
                _settingsSynch.AccelerationUnit != _settings.AccelerationUnit)
                return true;

            return false;
        }

        #endregion

        #region ReviewValues

        public ICommand ReviewValuesCommand { get; private set; }

        /// <summary>
        /// Download entry point from the toolbar. It lists every unit, changed or not, and passes
        /// SaveValuesCommand so the review window can perform the actual write. As in the leave
        /// path, the review model travels through the MainRegion context.
        /// </summary>
        public void OnReviewValues(object arg)
        {
            if (_settings.IsEnabled)
            {
                SaveValuesReview svr = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);

                _regionManager.Regions["MainRegion"].Context = svr;
                Save2DriveReviewWindow save2DriveWindow = new Save2DriveReviewWindow();
                save2DriveWindow.Header = "Values Review";
                save2DriveWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                save2DriveWindow.Owner = Application.Current.MainWindow;
                save2DriveWindow.ResizeMode = ResizeMode.NoResize;
                save2DriveWindow.ShowDialog();
            }
            else
            {
                this.ShowError("Error found", "Cannot download Settings with screen disabled.");
            }
        }

        #endregion

        #region SaveValues

        public ICommand SaveValuesCommand { get; private set; }

        public void OnSaveValues(object arg)
        {
            // Called back by a review window. arg must be a List<object> whose first item converts
            // to bool (commit after writing) and whose second is the ValueInfo collection from
            // CreateSavingValues; null does nothing. Rows are matched by display name, so these
            // strings must equal the ones in CreateSavingValues.
            if (arg == null) return;

            List<object> args = (List<object>)arg;
            bool bCommitValues = Convert.ToBoolean(args.ElementAt(0));
            ObservableCollection<ValueInfo> values = (ObservableCollection<ValueInfo>)args.ElementAt(1);
            ObservableCollection<MCObjectIOResult> results = new ObservableCollection<MCObjectIOResult>();

            try
            {
                ValueInfo pos_units = values.FirstOrDefault(value => value.Name == "Position units");
                // Only rows still active in the review are written; a missing row or a missing
                // object skips that unit.
                if (pos_units != null && pos_units.IsActive)
                {
                    MCObject mc_pos_units = _myMC.getObjectByIndex("0x60a8", "0x00");
                    if (mc_pos_units != null)
                    {
                        // The unit string is converted back to its code and written with
                        // confirmation. The returned SyncValue is then decoded into the drive
                        // copy, so the colour reflects what the drive accepted. No first-entry
                        // fallback is applied here.
                        mc_pos_units.Value = _settings.getValueFromUnits(this.PositionUnit);
                        MCObjectIOResult mc_pos_units_result = _myMC.writeMCObjectToNetworkConfirmed(mc_pos_units);
                        uint sync_position_unit = _dt.getNumericValueU32(mc_pos_units_result.Object.SyncValue);
                        _settingsSynch.PositionUnit = _settings.getUnitsFromValue(sync_position_unit);
                        this.OnPropertyChanged("PositionUnitColor");
                        results.Add(mc_pos_units_result);
                    }
                }

                ValueInfo vel_units = values.FirstOrDefault(value => value.Name == "Velocity units");
                if (vel_units != null && vel_units.IsActive)
                {
                    MCObject mc_vel_units = _myMC.getObjectByIndex("0x60a9", "0x00");
                    if (mc_vel_units != null)
                    {
                        mc_vel_units.Value = _settings.getValueFromUnits(VelocityUnit);
                        MCObjectIOResult mc_vel_units_result = _myMC.writeMCObjectToNetworkConfirmed(mc_vel_units);
                        uint sync_velocity_unit = _dt.getNumericValueU32(mc_vel_units_result.Object.SyncValue);
                        _settingsSynch.VelocityUnit = _settings.getUnitsFromValue(sync_velocity_unit);
                        this.OnPropertyChanged("VelocityUnitColor");
                        results.Add(mc_vel_units_result);
                    }
                }

                ValueInfo acc_units = values.FirstOrDefault(value => value.Name == "Acceleration units");
                if (acc_units != null && acc_units.IsActive)
                {
                    MCObject mc_acc_units = _myMC.getObjectByIndex("0x60aa", "0x00");
                    if (mc_acc_units != null)
                    {
                        mc_acc_units.Value = _settings.getValueFromUnits(AccelerationUnit);
                        MCObjectIOResult mc_acc_units_result = _myMC.writeMCObjectToNetworkConfirmed(mc_acc_units);
                        uint sync_acceleration_unit = _dt.getNumericValueU32(mc_acc_units_result.Object.SyncValue);
                        _settingsSynch.AccelerationUnit = _settings.getUnitsFromValue(sync_acceleration_unit);
                        this.OnPropertyChanged("AccelerationUnitColor");
                        results.Add(mc_acc_units_result);
                    }
                }
            }
            catch (Exception e)
            {
                this.ShowError("Error found", e.Message);
            }
            // As in the upload path, this runs even after an exception, so completed writes reach
            // the controller; write errors are printed instead of read errors.
            ObservableCollection<MCObject> lObjects = _myMC.getObjectsfromIOResult(results);
            ObservableCollection<MCObjectErrorInfo> lErrors = _myMC.getErrorsfromIOResult(results);
            if (lErrors.Count > 0) { _myMC.printWriteErrors(lErrors); }
            _myMC.setControllerNetworkValues(lObjects);
            // Commit is attempted only when the review asked for it. It runs after the writes
            // whether or not any write failed, and its own failure gets a separate message.
            if (bCommitValues)
            {
                try
                {
                    _myMC.CommitParameters();
                }
                catch (Exception) { this.ShowError("Save Values", "Unable to Commit Parameters to Drive"); }
            }
        }

        #endregion

        /// <summary>
        /// Registered through setSettingsEnabledDelegate. It only re-raises the two properties that
        /// depend on the enabled flags and leaves the values untouched.
        /// </summary>
        private void onSettingEnabledChanged()
        {
            this.OnPropertyChanged("IsControlEnabled");
            this.OnPropertyChanged("AlertMessageVisibility");
        }

        /// <summary>
        /// Loads from the controller's local objects, not from the network. Each object's Value
        /// feeds the edited copy and its SyncValue feeds the drive copy, with the first listed unit
        /// used for unknown codes. The warnings are set first from the feedback checks. A missing
        /// object disables the page and returns at once, skipping the snapshot, enableWindow and
        /// the final colour refresh. An exception shows its message and then falls through to the
        /// colour refresh.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                // From here on, _settings is the configuration helper's own object, including its
                // value lists.
                _settings = _myMC.ConfigHelper.UnitsSettings;

                // Check that units can be estimated from Feedbacks
                if (!_myMC.ConfigHelper.FeedbacksSettings.IsPositionFeedBackActive(_myMC))
                {
                    // Add warning
                    this.PositionUnitsWarningVisibility = Visibility.Visible;
                }
                else
                {
                    // Remove warning
                    this.PositionUnitsWarningVisibility = Visibility.Collapsed;
                }

                if (!_myMC.ConfigHelper.FeedbacksSettings.IsVelocityFeedBackActive(_myMC))
                {
                    // Add warning
                    this.VelocityUnitsWarningVisibility = Visibility.Visible;
                }
                else
                {
                    // Remove warning
                    this.VelocityUnitsWarningVisibility = Visibility.Collapsed;
                }

                if (!_myMC.ConfigHelper.FeedbacksSettings.IsPositionFeedBackActive(_myMC))
                {
                    // Add warning
                    this.AccelerationUnitsWarningVisibility = Visibility.Visible;
                }
                else
                {
                    // Remove warning
                    this.AccelerationUnitsWarningVisibility = Visibility.Collapsed;
                }

                // Get the Object from the dialog buffer
                MCObject position_units_object = _myMC.getObjectByIndex("0x60a8", "0x0");
                if (position_units_object != null)
                {
                    uint position_units_value = _dt.getNumericValueU32(position_units_object.Value);
                    string position_unit = _settings.getUnitsFromValue(position_units_value);
                    if (position_unit == null)
                    {
                        this.PositionUnit = _settings.PositionUnitValues.ElementAt(0);
                    }
                    else
                    {
                        this.PositionUnit = position_unit;
                    }
                    uint sync_position_units_value = _dt.getNumericValueU32(position_units_object.SyncValue);
                    string sync_position_unit = _settingsSynch.getUnitsFromValue(sync_position_units_value);
                    if (sync_position_unit == null)
                    {
                        this._settingsSynch.PositionUnit = this._settingsSynch.PositionUnitValues.ElementAt(0);
                    }
                    else
                    {
                        this._settingsSynch.PositionUnit = sync_position_unit;
                    }
                }
                else
                {
                    this.disableWindow();
                    return;
                }

                // Get the Object from the dialog buffer
                MCObject velocity_units_object = _myMC.getObjectByIndex("0x60a9", "0x0");
                if (velocity_units_object != null)
                {
                    uint velocity_units_value = _dt.getNumericValueU32(velocity_units_object.Value);
                    string velocity_unit = _settings.getUnitsFromValue(velocity_units_value);
                    if (velocity_unit == null)
                    {
                        this.VelocityUnit = _settings.VelocityUnitValues.ElementAt(0);
                    }
                    else
                    {
                        this.VelocityUnit = velocity_unit;
                    }
                    uint sync_velocity_units_value = _dt.getNumericValueU32(velocity_units_object.SyncValue);
                    string sync_velocity_unit = _settingsSynch.getUnitsFromValue(sync_velocity_units_value);
                    if (sync_velocity_unit == null)
                    {
                        this._settingsSynch.VelocityUnit = this._settingsSynch.VelocityUnitValues.ElementAt(0);
                    }
                    else
                    {
                        this._settingsSynch.VelocityUnit = sync_velocity_unit;
                    }
                }
                else
                {
                    this.disableWindow();
                    return;
                }

                // Get the Object from the dialog buffer
                MCObject acceleration_units_object = _myMC.getObjectByIndex("0x60aa", "0x0");
                if (acceleration_units_object != null)
                {
                    uint acceleration_units_value = _dt.getNumericValueU32(acceleration_units_object.Value);
                    string acceleration_unit = _settings.getUnitsFromValue(acceleration_units_value);
                    if (acceleration_unit == null)
                    {
                        this.AccelerationUnit = _settings.AccelerationUnitValues.ElementAt(0);
                    }
                    else
                    {
                        this.AccelerationUnit = acceleration_unit;
                    }
                    uint sync_acceleration_units_value = _dt.getNumericValueU32(acceleration_units_object.SyncValue);
                    string sync_acceleration_unit = _settingsSynch.getUnitsFromValue(sync_acceleration_units_value);
                    if (sync_acceleration_unit == null)
                    {
                        this._settingsSynch.AccelerationUnit = this._settingsSynch.AccelerationUnitValues.ElementAt(0);
                    }
                    else
                    {
                        this._settingsSynch.AccelerationUnit = sync_acceleration_unit;
                    }
                }
                else
                {
                    this.disableWindow();
                    return;
                }

                // Reached only when all three unit objects exist.
                _settingsInit = new SettingsUnits(_settings);

                // enableWindow clears UserDisabled only when IsEnabled holds; otherwise
                // UserDisabled keeps whatever value the settings object already had.
                if (_settings.IsEnabled)
                {
                    enableWindow();
                }
            }
            catch (Exception e)
            {
                this.ShowError("Error found", e.Message);
            }

            this.UpdateParametersColor();
        }

        /// <summary>
        /// Publishes the edited settings object to the configuration helper. When enabled, it then
        /// converts each unit back to its code and stores it in the controller's local objects;
        /// nothing is sent to the drive here. Called from OnNavigatedFrom and by the shared menu
        /// through the delegate registered on arrival.
        /// </summary>
        private void SaveParameters()
        {
            try
            {
                // Send current SettingsUnits to MotionController
                _myMC.ConfigHelper.UnitsSettings = _settings;

                if (_settings.IsEnabled)
                {
                    // Save parameters to Dialog Buffer
                    try
                    {
                        // The three stores are separate calls, but a throw in one stops the
                        // remaining ones in this block.
                        string strPositionUnit = _settings.getValueFromUnits(this.PositionUnit);
                        _myMC.setObjectValue("0x60a8", "0x0", strPositionUnit);

                        string strVelocityUnit = _settings.getValueFromUnits(this.VelocityUnit);
                        _myMC.setObjectValue("0x60a9", "0x0", strVelocityUnit);

                        string strAccelerationUnit = _settings.getValueFromUnits(this.AccelerationUnit);
                        _myMC.setObjectValue("0x60aa", "0x0", strAccelerationUnit);
                    }
                    catch (Exception e)
                    {
                        this.ShowError("Error found", e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                this.ShowError("Error found", e.Message);
            }
        }

        private void UpdateParametersColor()
        {
            // Raises change events for every colour so bindings re-read them after _settings has
            // been replaced as a whole.
            this.OnPropertyChanged("PositionUnitColor");
            this.OnPropertyChanged("VelocityUnitColor");
            this.OnPropertyChanged("AccelerationUnitColor");
            this.OnPropertyChanged("ForceUnitColor");
            this.OnPropertyChanged("TorqueUnitColor");
        }

        /// <summary>
        /// Builds one row per unit with the drive value, the edited value, a literal dash and
        /// whether the two match. Example: position was changed while velocity and acceleration
        /// match. With bOnlyChanged true only the position row remains; with false all three rows
        /// are returned.
        /// </summary>
        private ObservableCollection<ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            ObservableCollection<ValueInfo> lValues = new ObservableCollection<ValueInfo>();

            lValues.Add(new ValueInfo("Position units", this._settingsSynch.PositionUnit, this._settings.PositionUnit, "-", _settingsSynch.PositionUnit == _settings.PositionUnit));
            lValues.Add(new ValueInfo("Velocity units", this._settingsSynch.VelocityUnit, this._settings.VelocityUnit, "-", _settingsSynch.VelocityUnit == _settings.VelocityUnit));
            lValues.Add(new ValueInfo("Acceleration units", this._settingsSynch.AccelerationUnit, this._settings.AccelerationUnit, "-", _settingsSynch.AccelerationUnit == _settings.AccelerationUnit));

            if (bOnlyChanged)
            {
                ObservableCollection<ValueInfo> lAux = new ObservableCollection<ValueInfo>();
                foreach (ValueInfo vi in lValues)
                {
                    // IsSync is read back from each row to drop the unchanged ones.
                    if (!vi.IsSync)
                    {
                        lAux.Add(vi);
                    }
                }
                lValues = lAux;
            }
            return lValues;
        }

        private void disableWindow()
        {
            // Used when a unit object is missing: the two flags make IsControlEnabled false and
            // select the missing-registers alert text.
            _settings.IsEnabled = false;
            _settings.UserDisabled = true;
            this.OnPropertyChanged("AlertMessage");
        }

        private void enableWindow()
        {
            // Clears only UserDisabled and leaves IsEnabled alone, so the controls follow that
            // flag afterwards.
            _settings.UserDisabled = false;
            this.OnPropertyChanged("AlertMessage");
        }

        private void addToolbarIcons()
        {
            // Toolbar status updates are paused while items are swapped. They resume at the end of
            // every path, including the early return when the state cannot be read.
            Toolbar.Instance.UpdateStatusEnabled = false;

            _upperToolbarItems = Toolbar.Instance.UpperItems;
            if (_upperToolbarItems == null)
            {
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            }
            // A separate collection, so later additions to the live upper items, and clearing
            // them, leave it unchanged.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);

            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
            {
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();
            }

            if (_myMC != null)
            {
                try
                {
                    ToolbarButton motion = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null);
                    _upperToolbarItems.Add(motion);

                    ToolbarButton speedloop = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null);
                    _upperToolbarItems.Add(speedloop);

                    ToolbarButton composer = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null);
                    _upperToolbarItems.Add(composer);

                    ToolbarButton converter = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null);
                    _upperToolbarItems.Add(converter);

                    ToolbarSeparator tools_separator = new ToolbarSeparator("ToolsSeparator");
                    _upperToolbarItems.Add(tools_separator);

                    // Obtener el Estado del PA
                    EStateMachineStatusManaged es_state = EStateMachineStatusManaged.Unknown;
                    // If the state cannot be read, the tool buttons already added stay, but the
                    // enable, fault-reset, upload and download buttons are never added.
                    try
                    {
                        es_state = _myMC.getCurrentState();
                    }
                    catch (Exception) { Toolbar.Instance.UpdateStatusEnabled = true; return; }

                    // Icon Enable/Disable
                    ToolbarButton sync_btn = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, this.ToolbarEnableCommand);

                    ToolbarButton fault_btn = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png", "Execute Fault Reset", this.FaultResetCommand);

                    // EM_EDPOWERED shows the disable variant with fault reset off. EM_FAULT greys
                    // the enable button and offers fault reset. Any other state shows the enable
                    // variant with fault reset off. The text chosen here is what OnToolbarEnable
                    // later compares.
                    if (es_state == EStateMachineStatusManaged.OperationEnabled)
                    {
                        sync_btn = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, this.ToolbarEnableCommand);
                        sync_btn.IsEnabled = true;
                        fault_btn.IsEnabled = false;
                    }
                    else if (es_state == EStateMachineStatusManaged.Fault)
                    {
                        sync_btn.IsEnabled = false;
                        fault_btn.IsEnabled = true;
                    }
                    else
                    {
                        sync_btn.IsEnabled = true;
                        fault_btn.IsEnabled = false;
                    }

                    _upperToolbarItems.Add(sync_btn);

                    ToolbarSeparator enable_separator = new ToolbarSeparator("EnableSeparator");
                    _upperToolbarItems.Add(enable_separator);

                    _upperToolbarItems.Add(fault_btn);

                    ToolbarSeparator fault_reset_separator = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(fault_reset_separator);

                    // Download is wired to the review command, not the save command, so every
                    // write passes through the review window.
                    ToolbarButton save_btn = new ToolbarButton("VelocityLoopSaveButton", "Download 'Units' Settings to Drive", "../Resources/download.png", "Save values to Drive", ReviewValuesCommand);

                    ToolbarButton read_btn = new ToolbarButton("PowerLoadButton", "Upload 'Units' Settings from Drive", "../Resources/upload.png", "Load values from Drive", ReadValuesCommand);
                    _lowerToolbarItems.Add(read_btn);
                    _lowerToolbarItems.Add(save_btn);
                    // Assigned back because a new collection may have been created above when the
                    // toolbar had none.
                    Toolbar.Instance.LowerItems = _lowerToolbarItems;

                    Toolbar.Instance.IsLowerVisible = true;
                }
                catch (Exception) { }
            }
            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        private void removeToolbarIcons()
        {
            // Empties the live upper collection of this page's buttons, then installs the copy
            // taken on arrival. The lower collection is emptied in place and hidden.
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

        public void ShowError(string sHeader, string sMessage)
        {
            // Errors appear as a modal confirm window only while the connection is up; with the
            // connection lost they are dropped without a message.
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow window = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                window.Owner = Application.Current.MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            }
        }
    }
}
