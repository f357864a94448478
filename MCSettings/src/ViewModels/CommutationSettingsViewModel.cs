using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Telerik.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using MCSettings.Views;
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCManager.Views;
using MCSettings.Models;
using MCLocalization.Resources;
using MCManager.ViewModels.ViewHelpers;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Through INavigationAware, Prism calls OnNavigatedTo and OnNavigatedFrom as the page is shown
    /// and left. Through IRegionMemberLifetime, the KeepAlive value of false lets the region drop
    /// this instance once it is left, so each visit builds a fresh view model and rebinds
    /// everything.
    /// </summary>
    public class CommutationSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {

        #region Fields

        // Constants
        private const string sCCommutationSensor = "Commutation sensor";
        /// <summary>
        /// These names are the keys shared by CreateSavingValues and OnSaveValues: each ValueInfo
        /// is created under one of them and later found again with FirstOrDefault, so changing a
        /// name on one side only would stop that setting from being written; the first two also key
        /// the warnings added to and removed from ConfigHelper.
        /// </summary>
        private const string sCInitialAngleDetermination = "Initial angle determination method";
        private const string sCProcessTime = "Process time";
        private const string sCProcessCurrent = "Process current";
        private const string sCProcessTolerance = "Process tolerance";
        private const string sCInitialRotorAngle = "Initial rotor angle";

        // Region Manager
        private readonly IRegionManager _regionManager;

        // Instance to the MCManager
        private MCManagerClass _mcManager;

        // Instance to the MC selected for this tab
        private MotionController _myMC;

        // Instance to the commutations settings model
        private SettingsCommutation _settings;  // Current values. These are the values showed in the GUI
        /// <summary>
        /// Compared field by field with _settings by the Color properties, by AreNotSynchedValues
        /// and by CreateSavingValues; besides its construction, it is only ever written from the
        /// SyncValue of a drive object, never from user edits.
        /// </summary>
        private SettingsCommutation _settingsSynch;  // Last synchonized values. These are the values used to mark which values has been changed by the user without being synchonized
        /// <summary>
        /// Turns the values held by drive objects into unsigned numbers of the sizes used here (U8,
        /// U16, U32) before they are formatted or converted for display.
        /// </summary>
        private DataTransformer _dt;

        // Colors
        private SolidColorBrush _base;
        /// <summary>
        /// _base marks a value equal to its synchronized counterpart and _modified one that
        /// differs; the Color properties return these shared brush instances rather than creating
        /// new ones.
        /// </summary>
        private SolidColorBrush _modified;
        private SolidColorBrush _modifiedReadOnly;

        // Visibility
        private Visibility _isInitialRotorKnown;
        /// <summary>
        /// Backing fields for IsInitialRotorKnown and IsForcedAlignment; they are assigned only
        /// through those setters by setAngleDeterminationVisibility and setInitialAngleVisibility,
        /// and at most one of the two is ever Visible.
        /// </summary>
        private Visibility _isForcedAlignment;

        // Delegates
        private SettingEnabledChangedDelegate _commutationEnabledDelegate;

        // MCObjects
        private MCObject _commutationSensorObject;  // Connection with the sensor installed to the MC to get the motors data
        /// <summary>
        /// Each object is bound in GetParameters by index and subindex and stays null when the
        /// controller has no such object; a null object is skipped on read, review, write and save,
        /// and for the process and rotor angle objects it also collapses the field.
        /// </summary>
        private MCObject _initialAngleObject;  // Defines the method to obtain the initial angle for the commutation sensor settings
        private MCObject _processTimeObject;  // Forced alignment process time
        private MCObject _processCurrentObject;  // Forced alignment process current
        private MCObject _processToleranceObject;  // Forced alignment process tolerance
        private MCObject _initialRotorAngleObject;  // Initial rotor angle

        // Save current toolbar status
        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        /// <summary>
        /// _upperToolbarItemsBak is a separate copy of the upper items taken before this page adds
        /// its buttons and restored by removeToolbarIcons; the other two refer to the toolbar's own
        /// collections when it has them, so adding to them changes the toolbar directly.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        #endregion

        #region Operations

        /// <summary>
        /// Class constructor
        /// </summary>
        public CommutationSettingsViewModel()
        {
            // Get the Region Manager Instance
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // Get the MCManager instance
            _mcManager = MCManagerClass.Instance;

            _dt = new DataTransformer();

            // Initialize the settings
            _settings = new SettingsCommutation(_myMC);
            // _myMC has not been assigned yet when these are built; GetParameters later replaces
            // _settings with the controller's own CommutationSettings object, while _settingsSynch
            // stays this separate instance and only receives synchronized values.
            _settingsSynch = new SettingsCommutation(_myMC);

            // Instantiate the colors
            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);
            _modifiedReadOnly = new SolidColorBrush(Colors.Red);

            // Instantiate the TOOLBAR commands
            this.ToolbarEnableCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(OnToolbarEnable);
            // Each command is a Prism DelegateCommand<object> whose handler receives the command
            // parameter; of the handlers, only OnSaveValues uses it.
            this.FaultResetCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(OnFaultReset);

            // Instantiate the upload/download commands
            this.ReadValuesCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(OnReadValues);
            this.SaveValuesCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(OnSaveValues);
            // ReviewValuesCommand is the one bound to the toolbar download button;
            // SaveValuesCommand is not placed on the toolbar but is passed to SaveValuesReview,
            // and OnSaveValues expects its argument to be a list holding a commit flag and the
            // reviewed ValueInfo list.
            this.ReviewValuesCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(OnReviewValues);

            // Instantiate the commutation enable delegate
            this._commutationEnabledDelegate = new SettingEnabledChangedDelegate(this.onSettingEnabledChanged);
        }

        #endregion

        #region Properties

        // ---- General GUI settings ----
        // Header Image
        public string HeaderImage
        {
            get
            {
                // The header icon goes through ImageConverter with the file name passed as the
                // converter parameter, and the result is cast to a string path for binding.
                return (String)ResourceNames.ImageConverter.Convert(null, null, "commutation_48.png", null);
            }
        }

        // Info Image Source
        public string InfoImage
        {
            get
            {
                // A plain relative path, unlike HeaderImage, which is resolved through
                // ImageConverter.
                return "../Resources/info_small.png";
            }
        }

        // Warning Image Source
        public string WarningImage
        {
            get
            {
                return "../Resources/warning_small.png";
            }
        }

        // ---- Commutation sensor ----
        // Selected Commutation sensor getter/setter
        public PositionFeedbacks CommutationSensor
        {
            get { return _settings.CommutationSensor; }
            // Every assignment, including those made by GetParameters and OnClosedRead, raises the
            // warning properties; bound views then call their getters, and those getters add or
            // remove ConfigHelper warnings as a side effect.
            set
            {
                _settings.CommutationSensor = value;

                // Write new value in the commutation sensor GUI object
                OnPropertyChanged("CommutationSensor");
                // The view then compares the new value with _settingsSynch; this setter never
                // touches _settingsSynch, so an edit stays marked as modified until a read or a
                // write updates the synchronized copy.
                OnPropertyChanged("CommutationSensorColor");

                // Update the visibility of the warning and error messages
                OnPropertyChanged("CommutationSensorWarningVisible");
                OnPropertyChanged("InitialAngleWarningVisible");

                // Update the visibility of the angle determination related objects
                this.setAngleDeterminationVisibility(value);

                // Update Tree view
                if (_myMC != null)
                {
                    // _myMC is null until OnNavigatedTo resolves a controller, so the tree refresh
                    // is skipped for any assignment made before that.
                    _myMC.setTreeNodesVisibility();
                }
            }
        }

        /// <summary>
        /// Computed on each read rather than stored, and reading it also updates the ConfigHelper
        /// warnings for the sensor.
        /// </summary>
        public Visibility CommutationSensorWarningVisible
        {
            get
            {
                return this.getCommutationSensorWarningVisibility();
            }
        }

        // Commutation sensor combobox elements
        public IEnumerable<PositionFeedbacks> SupportedPositionFeedbacksGet()
        {
            // As an iterator method, the null check runs only when the sequence is enumerated, and
            // a null CommutationSensorValues yields an empty sequence instead of throwing.
            if (_settings.CommutationSensorValues != null)
            {
                foreach (PositionFeedbacks feedback in _settings.CommutationSensorValues)
                {
                    yield return feedback;
                }
            }
        }

        public Brush CommutationSensorColor
        {
            get
            {
                // Compares enum values, so changing the sensor and then choosing the original one
                // again returns the color to _base; every Color property below follows the same
                // pattern with its own field.
                if (_settings.CommutationSensor != _settingsSynch.CommutationSensor)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public string CommutationSensorWarning
        {
            get
            {
                // The same text is registered as the warning message in
                // getCommutationSensorWarningVisibility and passed again to RemoveWarning there.
                return "Commutation sensor does not match with selected motor";
            }
        }

        // ---- Initial angle determination ----
        // Selected Initial angle determination getter/setter
        public string InitialAngleDetermination
        {
            get { return _settings.InitialAngleDetermination; }
            // Unlike the CommutationSensor setter, this one does not raise
            // CommutationSensorWarningVisible, because that warning depends only on the sensor and
            // the motor type; setInitialAngleVisibility then opens the group that fits the new
            // method name.
            set
            {
                _settings.InitialAngleDetermination = value;
                OnPropertyChanged("InitialAngleDetermination");
                OnPropertyChanged("InitialAngleDeterminationColor");

                // Update the visibility of the warning and error messages
                OnPropertyChanged("InitialAngleWarningVisible");
                // Update the visibility of the angle determination related objects
                this.setInitialAngleVisibility(value);

                // Update Tree view
                if (_myMC != null)
                {
                    _myMC.setTreeNodesVisibility();
                }
            }
        }

        public Visibility InitialAngleWarningVisible
        {
            get
            {
                return this.getInitialAngleWarningVisibility();
            }
        }

        // Initial angle determination combobox elements
        public ObservableCollection<string> InitialAngleDeterminationValues
        {
            // Its Count drives AngleDeterminationVisible, so an empty list hides the method
            // selector, and with it both dependent groups, through setInitialAngleVisibility.
            get { return _settings.InitialAngleDeterminationValues; }
            set
            {
                _settings.InitialAngleDeterminationValues = value;
                OnPropertyChanged("InitialAngleDeterminationValues");
            }
        }

        public Brush InitialAngleDeterminationColor
        {
            get
            {
                // String != in C# is an ordinal comparison, so a method name differing only in
                // case counts as modified.
                if (_settings.InitialAngleDetermination != _settingsSynch.InitialAngleDetermination)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public string InitialAngleWarning
        {
            get
            {
                return "Initial angle determination method does not fit with commutation sensor";
            }
        }

        // ---- Forced alignment ----
        // Process time getter/setter
        public string ProcessTime
        {
            // Kept as text: GetParameters and OnClosedRead format the drive's U32 value with
            // ToString, and OnSaveValues and SaveParameters hand the text to the drive object
            // unchanged, so a value read as 500 round-trips as "500".
            get { return _settings.ProcessTime; }
            set
            {
                _settings.ProcessTime = value;
                OnPropertyChanged("ProcessTime");
                OnPropertyChanged("ProcessTimeColor");
            }
        }

        public Brush ProcessTimeColor
        {
            get
            {
                // The texts are compared, not the numbers, so "0500" typed by the user shows as
                // modified against a synchronized "500".
                if (_settings.ProcessTime != _settingsSynch.ProcessTime)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        // Process current getter/setter
        public double ProcessCurrent
        {
            // Held in the units returned by UnitsConverter.currentRatedToValue; the drive object
            // stores the rated form, and OnSaveValues and SaveParameters convert back with
            // currentValueToRated and round to a whole number before writing.
            get { return _settings.ProcessCurrent; }
            set
            {
                _settings.ProcessCurrent = value;
                OnPropertyChanged("ProcessCurrent");
                OnPropertyChanged("ProcessCurrentColor");
            }
        }

        public Brush ProcessCurrentColor
        {
            get
            {
                if (_settings.ProcessCurrent != _settingsSynch.ProcessCurrent)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        // Process tolerance getter/setter
        public string ProcessTolerance
        {
            // Text of a U8 drive value, so values read from the drive lie between 0 and 255; this
            // property passes any typed text through to _settings unchanged.
            get { return _settings.ProcessTolerance; }
            set
            {
                _settings.ProcessTolerance = value;
                OnPropertyChanged("ProcessTolerance");
                OnPropertyChanged("ProcessToleranceColor");
            }
        }

        public Brush ProcessToleranceColor
        {
            get
            {
                if (_settings.ProcessTolerance != _settingsSynch.ProcessTolerance)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        // ---- Initial rotor position known ----
        // Initial rotor angle
        public double InitialRotorAngle
        {
            // Values loaded from the drive come from a U16, so they are whole numbers from 0 to
            // 65535; the value is written back with ToString.
            get { return _settings.InitialRotorAngle; }
            set
            {
                _settings.InitialRotorAngle = value;
                OnPropertyChanged("InitialRotorAngle");
                OnPropertyChanged("InitialRotorAngleColor");
            }
        }

        public Brush InitialRotorAngleColor
        {
            get
            {
                if (_settings.InitialRotorAngle != _settingsSynch.InitialRotorAngle)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        // ---- Visibillity ----

        public Visibility IsForcedAlignment
        {
            // Besides showing the forced-alignment fields, a Visible state here is what makes
            // AreNotSynchedValues, OnSaveValues and CreateSavingValues consider the process time,
            // current and tolerance at all.
            get { return _isForcedAlignment; }
            set
            {
                _isForcedAlignment = value;
                OnPropertyChanged("IsForcedAlignment");
            }
        }

        public Visibility IsInitialRotorKnown
        {
            // Likewise, the rotor angle is compared, reviewed and written only while this is
            // Visible.
            get { return _isInitialRotorKnown; }
            set
            {
                _isInitialRotorKnown = value;
                OnPropertyChanged("IsInitialRotorKnown");
            }
        }

        public bool IsControlEnabled
        {
            // Reads IsEnabled from _settings, which after GetParameters is the controller's own
            // CommutationSettings; onSettingEnabledChanged raises this name when the controller
            // reports a change.
            get { return _settings.IsEnabled; }
        }

        public Visibility AlertMessageVisibility
        {
            get
            {
                // The inverse of IsControlEnabled: the alert is shown exactly when the controls
                // are disabled.
                if (this.IsControlEnabled)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public string AlertMessage
        {
            get
            {
                return "Commutation settings cannot be changed while motion window is open";
            }
        }

        // ---- Custom GUI ----
        // Angle determination visibility
        public Visibility AngleDeterminationVisible
        {
            get
            {
                // Visible only when _settings offers at least one method;
                // setInitialAngleVisibility reads it so that a chosen forced-alignment or
                // known-rotor method opens nothing while the selector itself is hidden.
                if (this.InitialAngleDeterminationValues.Count > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility ProcessTimeVisibility
        {
            get
            {
                // Depends only on whether GetParameters found the object, not on the chosen
                // method; the forced-alignment group as a whole is controlled separately by
                // IsForcedAlignment, and these four properties are raised only by
                // UpdateParametersVisibility.
                if (_processTimeObject == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility ProcessCurrentVisibility
        {
            get
            {
                if (_processCurrentObject == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility ProcessToleranceVisibility
        {
            get
            {
                if (_processToleranceObject == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility InitialRotorAngleVisibility
        {
            get
            {
                if (_initialRotorAngleObject == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        #endregion

        #region RequestNavigation

        /// <summary>
        /// Returning true makes Prism reuse an existing instance for every navigation request to
        /// this view instead of creating another.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always return true. This tab is a children of MainRegion and it has already been selected.
            return true;
        }

        #endregion

        #region NavigationAware

        /// <summary>
        /// Order matters: the controller is resolved before addToolbarIcons, which checks _myMC,
        /// and before GetParameters, which dereferences it, and the enable delegate is registered
        /// last, after _settings has become the controller's settings object. Without an ID
        /// parameter nothing is loaded and _myMC stays null.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Get MC selected (check if not null in order to avoid problems when launching without device
            if (navigationContext.Parameters["ID"] != null)
            {
                var id = (String)navigationContext.Parameters["ID"];
                _myMC = _mcManager.getOnlineMCByName(id);

                // Records the selected drive's name in the manager's shared CurrentDriveInfo.
                _mcManager.CurrentDriveInfo.Name = id;

                // Hands GetParameters and SaveParameters to the MCMenu singleton; OnNavigatedFrom
                // passes null to the same two methods when the page is left.
                MCMenu.Instance.addGetParametersDelegate(new GetParametersDelegate(GetParameters));
                MCMenu.Instance.addSaveParametersDelegate(new SaveParametersDelegate(SaveParameters));

                addToolbarIcons();

                // Update parameters from objects
                GetParameters();

                // Register commutation enable delegate
                _myMC.setSettingsEnabledDelegate(this._commutationEnabledDelegate);
            }
        }

        /// <summary>
        /// When the connection is still up and AreNotSynchedValues finds edits, a modal review of
        /// only the changed values is shown with SaveValuesCommand so they can be written before
        /// leaving. SaveParameters then stores the current edits into the controller's objects
        /// whether or not they were written. With a lost connection neither step runs, and the
        /// toolbar is restored and the menu delegates cleared in both cases.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                if (_myMC.ConnectionLost == false)
                {
                    // Check if save to drive is necessary
                    if (this.AreNotSynchedValues())
                    {
                        // Show save to drive popup
                        SaveValuesReview save = new SaveValuesReview(this.CreateSavingValues(true), this.SaveValuesCommand);

                        // The review object is published as the MainRegion context before the
                        // dialog is created; the dialog is given no other reference to it here.
                        _regionManager.Regions["MainRegion"].Context = save;

                        LeaveSettingWindow saveWindow = new LeaveSettingWindow();
                        saveWindow.Header = "Values Review";
                        saveWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        saveWindow.Owner = Application.Current.MainWindow;
                        saveWindow.ResizeMode = ResizeMode.NoResize;

                        // ShowDialog blocks until the window closes, so SaveParameters below runs
                        // only after any save triggered from the dialog has updated
                        // _settingsSynch.
                        saveWindow.ShowDialog();
                    }
                    // Stores the edits locally even when the user declined to write them, so they
                    // are kept in the controller's settings.
                    SaveParameters();
                }

                removeToolbarIcons();

                // Clearing both delegates keeps MCMenu from calling into this instance after the
                // page is gone.
                MCMenu.Instance.addGetParametersDelegate(null);
                MCMenu.Instance.addSaveParametersDelegate(null);


            }
            catch (Exception e)
            {
                // Program closed while leaving tab
            }
        }

        /// <summary>
        /// False means Prism removes this view and view model from the region when it is
        /// deactivated.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }

        #endregion

        #region ButtonTOOLBAR

        public ICommand ToolbarEnableCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Toggles on the button's current text: EnableMotorText requests operation enabled and
        /// switches the button to its disable face, and DisableMotorText requests switched on and
        /// switches it back. The face changes only after setStateMachine returns, so a throwing
        /// call leaves it unchanged and shows the error. Any other text does nothing.
        /// </summary>
        public void OnToolbarEnable(object arg)
        {
            // Looked up by the name given in addToolbarIcons; it is null when that method returned
            // early because reading the controller state failed.
            ToolbarButton enableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if (enableButton != null)
            {
                try
                {
                    if (enableButton.Text == ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            // Requested before the button is relabeled, so the button's face
                            // follows only a state change that did not throw.
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.OperationEnabled);

                            enableButton.setText(ResourceTexts.DisableMotorText);
                            enableButton.setImage("../Resources/toolbar_disable.png");
                            enableButton.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (enableButton.Text == ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOn);

                            enableButton.setText(ResourceTexts.EnableMotorText);
                            enableButton.setImage("../Resources/toolbar_enable.png");
                            enableButton.setToolTip(ResourceTexts.EnableMotorDescriptionText);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.ShowError("Error found", e.Message);
                }
            }
        }

        public ICommand FaultResetCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs only when both buttons and a controller exist. After the request for
        /// switched-on-disabled succeeds, fault reset is disabled and enable re-enabled, matching
        /// what addToolbarIcons shows for a drive that is neither in fault nor enabled; the enable
        /// button's text is not touched.
        /// </summary>
        public void OnFaultReset(object arg)
        {
            ToolbarButton faultResetButton = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton enableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if ((faultResetButton != null) && (enableButton != null) && (_myMC != null))
            {
                try
                {
                    // On failure the buttons keep their state and a fixed message is shown instead
                    // of the exception text.
                    _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOnDisabled);

                    faultResetButton.IsEnabled = false;
                    enableButton.IsEnabled = true;
                }
                catch(Exception e)
                {
                    this.ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                }
            }
        }

        #endregion

        #region ButtonLOAD

        public ICommand ReadValuesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// With unsynchronized edits it asks for confirmation and lets OnClosedRead act on the
        /// answer; otherwise it calls OnClosedRead directly with a null event, which that handler
        /// treats as confirmed. A disabled screen only shows an error.
        /// </summary>
        public void OnReadValues(object arg)
        {
            if (_settings.IsEnabled)
            {
                // Check if values has benn modified without being synch with the drive
                if (this.AreNotSynchedValues())
                {
                    string title = "Upload from drive";
                    string message = "Actual modified values will be lost.\nContinue anyway?";
                    UserInteractionWindow query = new UserInteractionWindow(UserWindowType.YesNo, title, message);
                    query.Owner = Application.Current.MainWindow;
                    query.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // Subscribed before ShowDialog so the handler sees the dialog result when the
                    // window closes.
                    query.Closed += OnClosedRead;
                    query.ShowDialog();
                }
                else
                {
                    // A null event argument stands for a confirmed read, which the check at the
                    // top of OnClosedRead accepts.
                    OnClosedRead(null, null);
                }
            }
            else
            {
                this.ShowError("Error found", "Cannot upload Settings with screen disabled.");
            }
        }

        /// <summary>
        /// For each bound object, readMCObjectFromNetworkConfirmed returns the value now on the
        /// drive (Value) and the synchronized value (SyncValue). Value goes through the public
        /// setters so colors, warnings and visibility update, and SyncValue goes straight into
        /// _settingsSynch. Results gathered before an exception are still passed on after the try.
        /// </summary>
        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // Check if pressed the OK buttom
            if ((e == null) || (e.DialogResult == (bool?)true))
            {
                // Operation result list to check for errors
                ObservableCollection<MCObjectIOResult> readResults = new ObservableCollection<MCObjectIOResult>();

                try
                {
                    // Update commutation sensor value
                    if (_commutationSensorObject != null)
                    {
                        // Read value from drive
                        MCObjectIOResult commutationSensorRead = _myMC.readMCObjectFromNetworkConfirmed(_commutationSensorObject);

                        // Update current and synchronized value
                        CommutationSensor = _settings.getCommutationSensorByValue(commutationSensorRead.Object.Value);
                        // Assigned after the setter, which already raised CommutationSensorColor
                        // against the old synchronized value; hence the extra notification below.
                        _settingsSynch.CommutationSensor = _settings.getCommutationSensorByValue(commutationSensorRead.Object.SyncValue);

                        // Update color
                        OnPropertyChanged("CommutationSensorColor");

                        // Add read result to list to check for errors
                        readResults.Add(commutationSensorRead);
                    }

                    // Update initial angle determination
                    if (_initialAngleObject != null)
                    {
                        // Read value from drive
                        MCObjectIOResult initialAngleRead = _myMC.readMCObjectFromNetworkConfirmed(_initialAngleObject);

                        // Update current and synchronized value
                        byte initialAngleValue = _dt.getNumericValueU8(initialAngleRead.Object.Value);
                        // The U8 code is mapped to its method name by getInitialAngleFromValue
                        // before going through the setter.
                        InitialAngleDetermination = _settings.getInitialAngleFromValue(initialAngleValue);
                        // The setter already calls setInitialAngleVisibility; this repeats it with
                        // the value now stored in _settings.
                        setInitialAngleVisibility(_settings.InitialAngleDetermination);

                        byte initialAngleValueSynch = _dt.getNumericValueU8(initialAngleRead.Object.SyncValue);
                        _settingsSynch.InitialAngleDetermination = _settings.getInitialAngleFromValue(initialAngleValueSynch);

                        // Update color
                        OnPropertyChanged("InitialAngleDeterminationColor");

                        // Add read result to list to check for errors
                        readResults.Add(initialAngleRead);
                    }

                    // Update process time
                    if (_processTimeObject != null)
                    {
                        // Read value from drive
                        MCObjectIOResult processTimeRead = _myMC.readMCObjectFromNetworkConfirmed(_processTimeObject);

                        // Update current value
                        UInt32 processTimeValue = _dt.getNumericValueU32(processTimeRead.Object.Value);
                        ProcessTime = processTimeValue.ToString();

                        // Update synchro value
                        UInt32 processTimeValueSynch = _dt.getNumericValueU32(processTimeRead.Object.SyncValue);
                        _settingsSynch.ProcessTime = processTimeValueSynch.ToString();

                        // Update color
                        OnPropertyChanged("ProcessTimeColor");

                        // Add read result to list to check for errors
                        readResults.Add(processTimeRead);
                    }

                    // Update process current
                    if (_processCurrentObject != null)
                    {
                        // Read value from drive
                        MCObjectIOResult processCurrentRead = _myMC.readMCObjectFromNetworkConfirmed(_processCurrentObject);

                        // Update current value
                        double processCurrentValue = _dt.getNumericValueU32(processCurrentRead.Object.Value);
                        // The drive holds the rated form, and currentRatedToValue converts it to
                        // the displayed unit; neither the current nor the synchronized value is
                        // rounded on this path.
                        ProcessCurrent = _myMC.UnitsConverter.currentRatedToValue(processCurrentValue);

                        // Update synch value
                        double processCurrentValueSynch = _dt.getNumericValueU32(processCurrentRead.Object.SyncValue);
                        _settingsSynch.ProcessCurrent = _myMC.UnitsConverter.currentRatedToValue(processCurrentValueSynch);

                        // Update color
                        OnPropertyChanged("ProcessCurrentColor");

                        // Add read result to list to check for errors
                        readResults.Add(processCurrentRead);
                    }

                    // Update process tolerance
                    if (_processToleranceObject != null)
                    {
                        // Read value from drive
                        MCObjectIOResult processToleranceRead = _myMC.readMCObjectFromNetworkConfirmed(_processToleranceObject);

                        // Update current value
                        UInt32 processToleranceValue = _dt.getNumericValueU8(processToleranceRead.Object.Value);
                        // The U8 result is widened into a UInt32 before formatting, so the text is
                        // a decimal number from 0 to 255.
                        ProcessTolerance = processToleranceValue.ToString();

                        // Update synch value
                        UInt32 processToleranceValueSynch = _dt.getNumericValueU8(processToleranceRead.Object.SyncValue);
                        _settingsSynch.ProcessTolerance = processToleranceValueSynch.ToString();

                        // Update color
                        OnPropertyChanged("ProcessToleranceColor");

                        // Add read result to list to check for errors
                        readResults.Add(processToleranceRead);
                    }

                    // Update initial rotor angle
                    if (_initialRotorAngleObject != null)
                    {
                        // Read value from drive
                        MCObjectIOResult initialRotorAngleRead = _myMC.readMCObjectFromNetworkConfirmed(_initialRotorAngleObject);

                        // Update current value
                        InitialRotorAngle = _dt.getNumericValueU16(initialRotorAngleRead.Object.Value);

                        // Update synch value
                        _settingsSynch.InitialRotorAngle = _dt.getNumericValueU16(initialRotorAngleRead.Object.SyncValue);

                        // Update color
                        OnPropertyChanged("InitialRotorAngleColor");

                        // Add read result to list to check for errors
                        readResults.Add(initialRotorAngleRead);
                    }
                }
                catch (Exception exc)
                {
                    // Only the first failing read is reported, and the objects after it in the
                    // sequence are not read.
                    ShowError("Error found", exc.Message);
                }
                
                // readResults holds only the reads that completed, so after an exception fewer
                // objects than are bound are forwarded.
                ObservableCollection<MCObject> networkObjects = _myMC.getObjectsfromIOResult(readResults);
                ObservableCollection<MCObjectErrorInfo> networkErrors = _myMC.getErrorsfromIOResult(readResults);

                if (networkErrors.Count > 0)
                {
                    _myMC.printReadErrors(networkErrors);
                }

                // The objects returned by the confirmed reads are handed to
                // setControllerNetworkValues on the controller.
                _myMC.setControllerNetworkValues(networkObjects);
            }
        }

        /// <summary>
        /// The sensor and method are always compared; the forced-alignment values only while
        /// IsForcedAlignment is Visible, and the rotor angle only while IsInitialRotorKnown is
        /// Visible, so an edit in a hidden group does not count. For example, a changed process
        /// time with the known-rotor method selected gives false.
        /// </summary>
        private bool AreNotSynchedValues()
        {
            if ((_settingsSynch.CommutationSensor != this._settings.CommutationSensor) || (_settingsSynch.InitialAngleDetermination != this._settings.InitialAngleDetermination))
            {
                return true;
            }

            // Enum CompareTo returns 0 for equal values, so this is an equality test on the
            // visibility.
            if (this.IsForcedAlignment.CompareTo(Visibility.Visible) == 0)
            {
                if ((_settingsSynch.ProcessTime != _settings.ProcessTime) || (_settingsSynch.ProcessCurrent != _settings.ProcessCurrent) || (_settingsSynch.ProcessTolerance != _settings.ProcessTolerance))
                {
                    return true;
                }
            }

            if (this.IsInitialRotorKnown.CompareTo(Visibility.Visible) == 0)
            {
                if (_settingsSynch.InitialRotorAngle != _settings.InitialRotorAngle)
                {
                    return true;
                }
            }
            return false;
        }

        public ICommand ReviewValuesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Unlike OnNavigatedFrom, it lists every applicable value through
        /// CreateSavingValues(false), so synchronized ones appear too, and it opens
        /// Save2DriveReviewWindow instead of LeaveSettingWindow.
        /// </summary>
        public void OnReviewValues(object arg)
        {
            if (_settings.IsEnabled)
            {
                // Show save to drive popup
                SaveValuesReview save = new SaveValuesReview(this.CreateSavingValues(false), this.SaveValuesCommand);

                // Same publishing step as in OnNavigatedFrom, done before the dialog window is
                // created.
                _regionManager.Regions["MainRegion"].Context = save;

                Save2DriveReviewWindow saveWindow = new Save2DriveReviewWindow();
                saveWindow.Header = "Values Review";
                saveWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                saveWindow.Owner = Application.Current.MainWindow;
                saveWindow.ResizeMode = ResizeMode.NoResize;

                saveWindow.ShowDialog();
            }
            else
            {
                this.ShowError("Error found", "Cannot download Settings with screen disabled.");
            }
        }

        #endregion

        #region ButtonSAVE

        public ICommand SaveValuesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Expects arg to be a List&lt;Object&gt; with the commit flag at index 0 and the reviewed
        /// ObservableCollection&lt;ValueInfo&gt; at index 1; a null arg returns without writing. A
        /// setting is written only when its ValueInfo is present by name and IsActive and its
        /// object is bound, and the group conditions mirror CreateSavingValues. After each
        /// confirmed write, _settingsSynch takes the drive's SyncValue, so a field turns back to
        /// the base color only when that equals the edit.
        /// </summary>
        public void OnSaveValues(object arg)
        {
            if (arg == null)
            {
                return;
            }
            // Get args
            List<Object> argList = (List<Object>)arg;
            // These casts run outside the try, so an argument of another shape throws before
            // anything is written.
            bool commit = Convert.ToBoolean(argList.ElementAt(0));
            ObservableCollection<ValueInfo> values = (ObservableCollection<ValueInfo>)argList.ElementAt(1);

            ObservableCollection<MCObjectIOResult> writeResults = new ObservableCollection<MCObjectIOResult>();
            try
            {
                // Save commutation sensor
                ValueInfo commutationSensor = values.FirstOrDefault(value => value.Name == sCCommutationSensor);

                // FirstOrDefault returns null for a name that is not in the list, for example when
                // only changed values were offered, and that setting is then skipped.
                if ((commutationSensor != null) && (commutationSensor.IsActive) && (_commutationSensorObject != null))
                {
                    // The current edit from _settings is written, not the ValueInfo's text; the
                    // review list only decides which settings are written.
                    _commutationSensorObject.Value = _settings.getValueByCommutationSensor(CommutationSensor);
                    MCObjectIOResult ioOCommutationSensor = _myMC.writeMCObjectToNetworkConfirmed(_commutationSensorObject);

                    // Update the synchronized value
                    _settingsSynch.CommutationSensor = _settings.getCommutationSensorByValue(ioOCommutationSensor.Object.SyncValue);
                    OnPropertyChanged("CommutationSensorColor");

                    // Add write result to list to check for error
                    writeResults.Add(ioOCommutationSensor);
                }
            
                // The method is written only while its selector is shown, matching the condition
                // under which CreateSavingValues lists it.
                if (AngleDeterminationVisible.CompareTo(Visibility.Visible) == 0)
                {
                    // Save initial angle determination
                    ValueInfo initialAngle = values.FirstOrDefault(value => value.Name == sCInitialAngleDetermination);

                    if ((initialAngle != null) && (initialAngle.IsActive) && (_initialAngleObject != null))
                    {
                        _initialAngleObject.Value = _settings.getValueFromInitialAngle(InitialAngleDetermination);
                        MCObjectIOResult ioOInitialAngle = _myMC.writeMCObjectToNetworkConfirmed(_initialAngleObject);

                        // Update the synchronized value
                        byte initialAngleValue = _dt.getNumericValueU8(ioOInitialAngle.Object.SyncValue);
                        _settingsSynch.InitialAngleDetermination = _settings.getInitialAngleFromValue(initialAngleValue);
                        OnPropertyChanged("InitialAngleDeterminationColor");

                        // Add write result to list to check for error
                        writeResults.Add(ioOInitialAngle);
                    }
                }

                if (IsForcedAlignment.CompareTo(Visibility.Visible) == 0)
                {
                    // Save process time
                    ValueInfo processTime = values.FirstOrDefault(value => value.Name == sCProcessTime);

                    if ((processTime != null) && (processTime.IsActive) && (_processTimeObject != null))
                    {
                        // The edited text is written as it stands; the synchronized value is then
                        // rebuilt from the drive's U32, so "0500" written would come back as
                        // "500".
                        _processTimeObject.Value = ProcessTime;
                        MCObjectIOResult ioOProcessTime = _myMC.writeMCObjectToNetworkConfirmed(_processTimeObject);

                        // Update the synchronized value
                        UInt32 ioOProcessTimeValue = _dt.getNumericValueU32(ioOProcessTime.Object.SyncValue);
                        _settingsSynch.ProcessTime = ioOProcessTimeValue.ToString();
                        OnPropertyChanged("ProcessTimeColor");

                        // Add write result to list to check for error
                        writeResults.Add(ioOProcessTime);
                    }

                    // Save process current
                    ValueInfo processCurrent = values.FirstOrDefault(value => value.Name == sCProcessCurrent);

                    if ((processCurrent != null) && (processCurrent.IsActive) && (_processCurrentObject != null))
                    {
                        // For example, if the converter gives a rated value of 1234.6 for the
                        // edited current, the object receives "1235"; the synchronized value is
                        // converted back from the drive's integer.
                        double processCurrentRated = _myMC.UnitsConverter.currentValueToRated(ProcessCurrent);
                        _processCurrentObject.Value = Math.Round(processCurrentRated).ToString();
                        MCObjectIOResult ioOprocessCurrent = _myMC.writeMCObjectToNetworkConfirmed(_processCurrentObject);

                        // Update the synchronized value
                        double processCurrentValue = _dt.getNumericValueU32(ioOprocessCurrent.Object.SyncValue);
                        _settingsSynch.ProcessCurrent = _myMC.UnitsConverter.currentRatedToValue(processCurrentValue);
                        OnPropertyChanged("ProcessCurrentColor");

                        // Add write result to list to check for error
                        writeResults.Add(ioOprocessCurrent);
                    }

                    // Save process tolerance
                    ValueInfo processTolerance = values.FirstOrDefault(value => value.Name == sCProcessTolerance);

                    if ((processTolerance != null) && (processTolerance.IsActive) && (_processToleranceObject != null))
                    {
                        _processToleranceObject.Value = ProcessTolerance;
                        MCObjectIOResult ioOProcessTolerance = _myMC.writeMCObjectToNetworkConfirmed(_processToleranceObject);

                        // Update the synchronized value
                        UInt32 ioOProcessToleranceValue = _dt.getNumericValueU8(ioOProcessTolerance.Object.SyncValue);
                        _settingsSynch.ProcessTolerance = ioOProcessToleranceValue.ToString();
                        OnPropertyChanged("ProcessToleranceColor");

                        // Add write result to list to check for error
                        writeResults.Add(ioOProcessTolerance);
                    }
                }

                if (IsInitialRotorKnown.CompareTo(Visibility.Visible) == 0)
                {
                    ValueInfo initialRotor = values.FirstOrDefault(value => value.Name == sCInitialRotorAngle);

                    if ((initialRotor != null) && (initialRotor.IsActive) && (_initialRotorAngleObject != null))
                    {
                        // Written as the text of the double; the synchronized value is then read
                        // back as a U16.
                        _initialRotorAngleObject.Value = InitialRotorAngle.ToString();
                        MCObjectIOResult ioOInitialRotor = _myMC.writeMCObjectToNetworkConfirmed(_initialRotorAngleObject);

                        // Update the synchronized value
                        _settingsSynch.InitialRotorAngle = _dt.getNumericValueU16(ioOInitialRotor.Object.SyncValue);
                        OnPropertyChanged("InitialRotorAngleColor");

                        // Add write result to list to check for error
                        writeResults.Add(ioOInitialRotor);
                    }
                }
            }
            catch (Exception exc)
            {
                ShowError("Error found", exc.Message);
            }
            
            // Collected results are processed even after an exception, so writes that completed
            // are still reported and passed to the controller.
            ObservableCollection<MCObject> networkObjects = _myMC.getObjectsfromIOResult(writeResults);
            ObservableCollection<MCObjectErrorInfo> networkErrors = _myMC.getErrorsfromIOResult(writeResults);

            if (networkErrors.Count > 0)
            {
                _myMC.printWriteErrors(networkErrors);
            }

            _myMC.setControllerNetworkValues(networkObjects);

            // Check if commit to flash
            if (commit)
            {
                try
                {
                    // Runs whenever commit was requested, even if some writes above failed; a
                    // failure here only shows a fixed message.
                    _myMC.CommitParameters();
                }
                catch (Exception e)
                {
                    ShowError("Save Values", "Unable to Commit Parameters to Drive");
                }
            }
        }

        #endregion

        #region Support

        #region delegate

        /// <summary>
        /// Registered with the controller in OnNavigatedTo; it refreshes only the two bindings that
        /// depend on _settings.IsEnabled.
        /// </summary>
        private void onSettingEnabledChanged()
        {
            OnPropertyChanged("IsControlEnabled");
            OnPropertyChanged("AlertMessageVisibility");
        }

        #endregion

        /// <summary>
        /// Takes the controller's CommutationSettings as the edited copy, fills its option lists,
        /// then binds each drive object by index and subindex. A found object sends its Value
        /// through the public setter and its SyncValue into _settingsSynch; an object that is not
        /// found stays null and leaves both copies unchanged. Visibility and colors are refreshed
        /// at the end even if an exception stopped the sequence partway.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                // Get the parameters
                _settings = _myMC.ConfigHelper.CommutationSettings;

                // Generate available values
                _settings.createAvailableValues(_myMC);
                OnPropertyChanged("SupportedPositionFeedbacks");

                // Get the parameters connections
                _commutationSensorObject = _myMC.getObjectByIndex("0x2305", "0x01");
                if (_commutationSensorObject != null)
                {
                    // Update the commutation sensor
                    CommutationSensor = _settings.getCommutationSensorByValue(_commutationSensorObject.Value);
                    _settingsSynch.CommutationSensor = _settings.getCommutationSensorByValue(_commutationSensorObject.SyncValue);
                }

                _initialAngleObject = _myMC.getObjectByIndex("0x2305", "0x02");
                if (_initialAngleObject != null)
                {
                    // Update the initial angle determination method
                    byte initialAngleValue = _dt.getNumericValueU8(_initialAngleObject.Value);
                    // createAvailableValues must have run first, because the visibility decision
                    // made by this setter reads InitialAngleDeterminationValues.Count.
                    InitialAngleDetermination = _settings.getInitialAngleFromValue(initialAngleValue);
                    byte initialAngleValueSynch = _dt.getNumericValueU8(_initialAngleObject.SyncValue);
                    _settingsSynch.InitialAngleDetermination = _settings.getInitialAngleFromValue(initialAngleValueSynch);
                }

                _processTimeObject = _myMC.getObjectByIndex("0x2306", "0x01");
                if (_processTimeObject != null)
                {
                    var processTimeValue = _dt.getNumericValueU32(_processTimeObject.Value);
                    ProcessTime = processTimeValue.ToString();
                    UInt32 processTimeValueSynch = _dt.getNumericValueU32(_processTimeObject.SyncValue);
                    _settingsSynch.ProcessTime = processTimeValueSynch.ToString();
                }

                _processCurrentObject = _myMC.getObjectByIndex("0x2306", "0x02");
                if (_processCurrentObject != null)
                {
                    double processCurrentValue = _dt.getNumericValueU32(_processCurrentObject.Value);
                    ProcessCurrent = _myMC.UnitsConverter.currentRatedToValue(processCurrentValue);
                    double processCurrentValueSynch = _dt.getNumericValueU32(_processCurrentObject.SyncValue);
                    _settingsSynch.ProcessCurrent = _myMC.UnitsConverter.currentRatedToValue(processCurrentValueSynch);
                }

                _processToleranceObject = _myMC.getObjectByIndex("0x2306", "0x03");
                if (_processToleranceObject != null)
                {
                    var processToleranceValue = _dt.getNumericValueU8(_processToleranceObject.Value);
                    ProcessTolerance = processToleranceValue.ToString();
                    UInt32 processToleranceValueSynch = _dt.getNumericValueU8(_processToleranceObject.SyncValue);
                    _settingsSynch.ProcessTolerance = processToleranceValueSynch.ToString();
                }

                _initialRotorAngleObject = _myMC.getObjectByIndex("0x2307", "0x01");
                if (_initialRotorAngleObject != null)
                {
                    // Update the initial rotor angle
                    InitialRotorAngle = _dt.getNumericValueU16(_initialRotorAngleObject.Value);
                    _settingsSynch.InitialRotorAngle = _dt.getNumericValueU16(_initialRotorAngleObject.SyncValue);
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }

            // Update the GUI visibility and colors (no update inside the constructor)
            UpdateParametersVisibility();
            // Each setter raised its Color before the matching _settingsSynch value was assigned,
            // so the colors are raised again now that both copies are set.
            UpdateParametersColor();
        }

        /// <summary>
        /// Stores the edits locally: it assigns _settings back to ConfigHelper and sets each bound
        /// object through setObjectValue, with the same conversions as OnSaveValues but without the
        /// confirmed network writes used there, and leaves _settingsSynch untouched.
        /// </summary>
        private void SaveParameters()
        {
            try
            {
                // DIRECT WRITE TO PARAMETERS
                _myMC.ConfigHelper.CommutationSettings = _settings;

                // MCObjects
                if (_commutationSensorObject != null)
                {
                    _myMC.setObjectValue(_commutationSensorObject, _settings.getValueByCommutationSensor(CommutationSensor));
                }

                if (_initialAngleObject != null)
                {
                    // The method name is turned back into its drive value by
                    // getValueFromInitialAngle, the reverse of the mapping used when reading.
                    _myMC.setObjectValue(_initialAngleObject, _settings.getValueFromInitialAngle(InitialAngleDetermination));
                }

                if (_processTimeObject != null)
                {
                    _myMC.setObjectValue(_processTimeObject, ProcessTime);
                }

                if (_processCurrentObject != null)
                {
                    Double processCurrentRated = _myMC.UnitsConverter.currentValueToRated(ProcessCurrent);
                    // Converted to the rated form and rounded exactly as in OnSaveValues, so both
                    // paths store the same text for the same edit.
                    _myMC.setObjectValue(_processCurrentObject, Math.Round(processCurrentRated).ToString());
                }

                if (_processToleranceObject != null)
                {
                    _myMC.setObjectValue(_processToleranceObject, ProcessTolerance);
                }

                if (_initialRotorAngleObject != null)
                {
                    _myMC.setObjectValue(_initialRotorAngleObject, InitialRotorAngle.ToString());
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }
        }

        /// <summary>
        /// Raises every Color name so bound views recompare both copies after a bulk load.
        /// </summary>
        private void UpdateParametersColor()
        {
            // GUI colors
            OnPropertyChanged("CommutationSensorColor");
            OnPropertyChanged("InitialAngleDeterminationColor");
            OnPropertyChanged("ProcessTimeColor");
            OnPropertyChanged("ProcessCurrentColor");
            OnPropertyChanged("ProcessToleranceColor");
            OnPropertyChanged("InitialRotorAngleColor");
        }

        /// <summary>
        /// These visibilities depend on which objects GetParameters bound, so they are raised once
        /// after binding.
        /// </summary>
        private void UpdateParametersVisibility()
        {
            OnPropertyChanged("AngleDeterminationVisible");
            OnPropertyChanged("ProcessTimeVisibility");
            OnPropertyChanged("ProcessCurrentVisibility");
            OnPropertyChanged("ProcessToleranceVisibility");
            OnPropertyChanged("InitialRotorAngleVisibility");
        }

        /// <summary>
        /// Builds one ValueInfo per setting under the same conditions OnSaveValues uses, passing
        /// the name key, the synchronized and edited values as text, a unit label and a flag that
        /// is true when the two match. With bOnlyChanged only mismatched entries remain; for
        /// example, if only the process current differs while forced alignment is shown, the
        /// filtered list holds a single entry for it.
        /// </summary>
        private ObservableCollection<ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            ObservableCollection<ValueInfo> valueList = new ObservableCollection<ValueInfo>();

            if (_commutationSensorObject != null)
            {
                // The sensor is shown by its localized description, while the save path reads the
                // enum from _settings directly.
                valueList.Add(new ValueInfo(sCCommutationSensor, _settingsSynch.CommutationSensor.GetLocalizedDescription(), _settings.CommutationSensor.GetLocalizedDescription(), "-", (_settingsSynch.CommutationSensor == _settings.CommutationSensor)));
            }

            if ((this.AngleDeterminationVisible.CompareTo(Visibility.Visible) == 0) && (_initialAngleObject != null))
            {
                valueList.Add(new ValueInfo(sCInitialAngleDetermination, _settingsSynch.InitialAngleDetermination, _settings.InitialAngleDetermination, "-", (_settingsSynch.InitialAngleDetermination == _settings.InitialAngleDetermination)));
            }

            if (this.IsForcedAlignment.CompareTo(Visibility.Visible) == 0)
            {
                if (_processTimeObject != null)
                {
                    valueList.Add(new ValueInfo(sCProcessTime, _settingsSynch.ProcessTime, _settings.ProcessTime, "ms", (_settingsSynch.ProcessTime == _settings.ProcessTime)));
                }

                if (_processCurrentObject != null)
                {
                    // The currents are shown with the default ToString of the converted doubles.
                    valueList.Add(new ValueInfo(sCProcessCurrent, _settingsSynch.ProcessCurrent.ToString(), _settings.ProcessCurrent.ToString(), "mA", (_settingsSynch.ProcessCurrent == _settings.ProcessCurrent)));
                }

                if (_processToleranceObject != null)
                {
                    valueList.Add(new ValueInfo(sCProcessTolerance, _settingsSynch.ProcessTolerance, _settings.ProcessTolerance, "%", (_settingsSynch.ProcessTolerance == _settings.ProcessTolerance)));
                }
            }

            if ((this.IsInitialRotorKnown.CompareTo(Visibility.Visible) == 0) && (_initialRotorAngleObject != null))
            {
                valueList.Add(new ValueInfo(sCInitialRotorAngle, _settingsSynch.InitialRotorAngle.ToString(), _settings.InitialRotorAngle.ToString(), "rad", (_settingsSynch.InitialRotorAngle == _settings.InitialRotorAngle)));
            }

            // Check if filtering the modified values
            if (bOnlyChanged)
            {
                // A new collection is built instead of removing from valueList, so the unfiltered
                // list is never changed while it is being enumerated.
                ObservableCollection<ValueInfo> filteredValueList = new ObservableCollection<ValueInfo>();

                foreach (ValueInfo val in valueList)
                {
                    if (val.IsSync == false)
                    {
                        filteredValueList.Add(val);
                    }
                }
                valueList = filteredValueList;
            }

            return valueList;
        }

        /// <summary>
        /// Update the visibility of the angle determination objects
        /// </summary>
        private void setAngleDeterminationVisibility(PositionFeedbacks commutation)
        {
            // Both groups are collapsed first, then setInitialAngleVisibility reopens the one that
            // fits the current method name.
            this.IsForcedAlignment = Visibility.Collapsed;
            this.IsInitialRotorKnown = Visibility.Collapsed;

            this.setInitialAngleVisibility(this.InitialAngleDetermination);
        }

        private void setInitialAngleVisibility(string initial_angle)
        {
            // Matches the exact method names produced by getInitialAngleFromValue; any other text,
            // including null, takes the default and collapses both groups.
            switch (initial_angle)
            {
                case "Digital halls transition method":
                case "Non incremental sensor used":
                    this.IsForcedAlignment = Visibility.Collapsed;
                    this.IsInitialRotorKnown = Visibility.Collapsed;
                    break;
                case "Forced alignment method":
                    // AngleDeterminationVisible is read at the moment the method is set, so a
                    // forced-alignment or known-rotor method opens its group only while the
                    // selector has options.
                    if (this.AngleDeterminationVisible == Visibility.Visible)
                    {
                        this.IsForcedAlignment = Visibility.Visible;
                        this.IsInitialRotorKnown = Visibility.Collapsed;
                    }
                    else
                    {
                        this.IsForcedAlignment = Visibility.Collapsed;
                        this.IsInitialRotorKnown = Visibility.Collapsed;
                    }
                    break;
                case "Initial rotor position known":
                    if (this.AngleDeterminationVisible == Visibility.Visible)
                    {
                        this.IsForcedAlignment = Visibility.Collapsed;
                        this.IsInitialRotorKnown = Visibility.Visible;
                    }
                    else
                    {
                        this.IsForcedAlignment = Visibility.Collapsed;
                        this.IsInitialRotorKnown = Visibility.Collapsed;
                    }
                    break;
                default:
                    this.IsForcedAlignment = Visibility.Collapsed;
                    this.IsInitialRotorKnown = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Warns only when HALLSM is selected and the motor type in ConfigHelper is
        /// RotaryBrushlessAC (commutated from its encoder) or DCBrushed (commutated outside the
        /// drive); every call also brings ConfigHelper's warning list in
        /// line with the result.
        /// </summary>
        private Visibility getCommutationSensorWarningVisibility()
        {
            Visibility warningVisibility = Visibility.Collapsed;

            // Check possible warnings
            if (this.CommutationSensor == PositionFeedbacks.HALLSM)
            {
                // Check the motor type
                SettingsMotor motor = _myMC.ConfigHelper.MotorSettings;
                if (motor.MotorType == MotorTypes.RotaryBrushlessAC || motor.MotorType == MotorTypes.DCBrushed)
                {
                    warningVisibility = Visibility.Visible;
                }
            }

            // Check if is necessary to add or remove the error message from the tree view
            if (warningVisibility == Visibility.Visible)
            {
                if (_myMC != null)
                {
                    // The sensor name constant keys the warning and the third argument names this
                    // page; RemoveWarning below passes the same key and text, so both calls must
                    // stay identical for a warning to be cleared.
                    _myMC.ConfigHelper.AddWarning(CommutationSettingsViewModel.sCCommutationSensor, "Commutation sensor does not match with selected motor", "CommutationSettings");
                }
            }
            else
            {
                if (_myMC != null)
                {
                    _myMC.ConfigHelper.RemoveWarning(CommutationSettingsViewModel.sCCommutationSensor, "Commutation sensor does not match with selected motor");
                }
            }

            return warningVisibility;
        }

        /// <summary>
        /// Warns when HALLSM is selected together with any method other than the digital halls
        /// transition method, and keeps ConfigHelper in step the same way as the sensor warning.
        /// </summary>
        private Visibility getInitialAngleWarningVisibility()
        {
            Visibility warningVisibility = Visibility.Collapsed;

            // Check possible warnings
            if (this.CommutationSensor == PositionFeedbacks.HALLSM)
            {
                // A null or empty method also differs from the expected name, so with HALLSM the
                // warning shows until a method is chosen.
                if ((this.InitialAngleDetermination != "Digital halls transition method"))
                {
                    warningVisibility = Visibility.Visible;
                }
            }

            if (warningVisibility == Visibility.Visible)
            {
                if (_myMC != null)
                {
                    _myMC.ConfigHelper.AddWarning(CommutationSettingsViewModel.sCInitialAngleDetermination, "Initial angle determination method does not fit with commutation sensor", "CommutationSettings");
                }
            }
            else
            {
                if (_myMC != null)
                {
                    _myMC.ConfigHelper.RemoveWarning(CommutationSettingsViewModel.sCInitialAngleDetermination, "Initial angle determination method does not fit with commutation sensor");
                }
            }

            return warningVisibility;
        }

        #region ToolBar

        /// <summary>
        /// Status updates are suspended while the toolbar is built and the upper items are backed
        /// up. Then come the tool buttons, a separator, an enable and fault reset pair that matches
        /// the drive state, and the upload and download pair in the lower bar. If reading the state
        /// throws, updates are turned back on and the method returns after the tool buttons,
        /// without the enable pair or the lower bar.
        /// </summary>
        private void addToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            Toolbar toolbar = Toolbar.Instance;
            _upperToolbarItems = Toolbar.Instance.UpperItems;

            if (_upperToolbarItems == null)
            {
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            }
            // The backup is copied before any button is added, so removeToolbarIcons can bring
            // back exactly the earlier upper items.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);

            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
            {
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();
            }

            if (_myMC != null)
            {
                // Upper Toolbar
                // Buttons
                ToolbarButton motion = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null);
                _upperToolbarItems.Add(motion);
                ToolbarButton scope = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null);
                _upperToolbarItems.Add(scope);
                ToolbarButton composer = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null);
                _upperToolbarItems.Add(composer);
                ToolbarButton converter = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null);
                _upperToolbarItems.Add(converter);

                // Tools separator
                ToolbarSeparator toolsSeparator = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(toolsSeparator);

                // The starting value is replaced by getCurrentState; if that call throws, the
                // method returns before this value is used.
                COMMNETAPI.EStateMachineStatusManaged currentState = COMMNETAPI.EStateMachineStatusManaged.Unknown;

                try
                {
                    currentState = _myMC.getCurrentState();
                }
                catch (Exception e)
                {
                    // Status updates are turned back on before the early return, so the toolbar
                    // does not stay suspended.
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                // Enable and fault reset information
                try
                {
                    ToolbarButton ebutton = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, this.ToolbarEnableCommand);
                    ToolbarButton frbutton = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png", "Execute Fault Reset", this.FaultResetCommand);

                    // For example, a drive in operation enabled gets a Disable button and a
                    // disabled fault reset; in fault the enable button is disabled and fault reset
                    // enabled; any other state enables only the enable button.
                    if (currentState == COMMNETAPI.EStateMachineStatusManaged.OperationEnabled)
                    {
                        ebutton = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, this.ToolbarEnableCommand);
                        ebutton.IsEnabled = true;
                        frbutton.IsEnabled = false;
                    }
                    else if (currentState == COMMNETAPI.EStateMachineStatusManaged.Fault)
                    {
                        ebutton.IsEnabled = false;
                        frbutton.IsEnabled = true;
                    }
                    else
                    {
                        ebutton.IsEnabled = true;
                        frbutton.IsEnabled = false;
                    }

                    _upperToolbarItems.Add(ebutton);
                    ToolbarSeparator firstSeparator = new ToolbarSeparator("EnableSeparator");
                    _upperToolbarItems.Add(firstSeparator);
                    _upperToolbarItems.Add(frbutton);
                    ToolbarSeparator secondSeparator = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(secondSeparator);
                }
                catch (Exception e)
                {

                }

                // Lower Toolbar
                // Buttons
                ToolbarButton uploadbutton = new ToolbarButton("CommutationLoadButton", "Upload 'Commutation' Settings from Drive", "../Resources/upload.png", "Load values from Drive", ReadValuesCommand);
                // Upload runs ReadValuesCommand directly, while download opens the review through
                // ReviewValuesCommand, so writing happens only from the dialog.
                _lowerToolbarItems.Add(uploadbutton);
                ToolbarButton downloadButton = new ToolbarButton("CommutationSaveButton", "Download 'Commutation' Settings to Drive", "../Resources/download.png", "Save values to Drive", ReviewValuesCommand);
                _lowerToolbarItems.Add(downloadButton);

                // Assigned back because a newly created lower collection would otherwise not be
                // known to the toolbar.
                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Clearing first empties the collection this page added to; the backup is a separate copy,
        /// so it still holds the items that were there before. The lower items are cleared and the
        /// lower bar hidden, with status updates suspended for the whole change.
        /// </summary>
        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            Toolbar toolbar = Toolbar.Instance;
            toolbar.UpperItems.Clear();
            // Replaces the cleared collection with the copy taken in addToolbarIcons.
            toolbar.UpperItems = _upperToolbarItemsBak;
            if (Toolbar.Instance.LowerItems != null)
            {
                Toolbar.Instance.LowerItems.Clear();
            }
            Toolbar.Instance.IsLowerVisible = false;

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        #endregion

        #region Errors

        /// <summary>
        /// Shows a modal info window owned by the main window only while the connection is up; with
        /// a lost connection the error is not shown.
        /// </summary>
        public void ShowError(String sHeader, String sMessage)
        {
            if (_myMC.ConnectionLost == false)
            {
                UserInteractionWindow info = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                info.Owner = Application.Current.MainWindow;
                info.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                info.ShowDialog();
            }
        }

        #endregion

        #endregion
    }
}
