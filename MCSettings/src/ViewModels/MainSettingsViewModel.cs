/*
 * Builds the settings overview page for one online motion controller: it exposes icon paths and
 * show/hide flags for each settings tile, routes tile clicks to the matching settings view, and
 * adds drive-specific buttons to the shared toolbar. Navigating to the page with an "ID" parameter
 * looks up the controller, saves a copy of the toolbar's upper items, appends the extra buttons,
 * and reads tile visibility from the shared tree. While the page is active, the tree's
 * settings-updated delegate re-runs that visibility pass. Navigating away clears the delegate and
 * puts the saved toolbar items back. The enable and fault-reset buttons drive the controller's
 * state machine and flip each other's enabled state.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using MCManager.Models;
using Microsoft.Practices.ServiceLocation;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using MCManager.Views;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Because KeepAlive returns false, the region drops this view model when it is left, so each
    /// navigation to the page builds a fresh instance with its own controller, toolbar copy and
    /// delegate registration.
    /// </summary>
    public class MainSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Initialization
        /// <summary>
        /// Resolved once in the constructor. OnNavigate uses it to load the chosen settings view
        /// into "MainRegion".
        /// </summary>
        readonly IRegionManager _regionManager;
        /// <summary>
        /// Shared manager singleton. It looks up the controller by name and holds the current drive
        /// info that OnNavigatedTo writes.
        /// </summary>
        private MCManagerClass _mcManager;
        /// <summary>
        /// Set only in OnNavigatedTo from the "ID" parameter. Navigation, visibility, toolbar and
        /// error methods all act on this controller.
        /// </summary>
        private MotionController _myMC;

        /// <summary>
        /// Backing flags for the tiles that can be hidden. They start false, so those tiles stay
        /// collapsed until DetermineItemsVisibility runs.
        /// </summary>
        private bool _bIsBrakeVisible = false;
        private bool _bIsCommutationVisible = false;
        private bool _bIsFeedbacksVisible = false;
        private bool _bIsDigEncoderVisible = false;
        private bool _bIsDigHallsVisible = false;
        private bool _bIsSincosEncoderVisible = false;
        private bool _bIsAnalogHallsVisible = false;
        private bool _bIsAnalogSignalVisible = false;
        private bool _bIsTachometerVisible = false;
        private bool _bIsPLoopVisible = false;
        private bool _bIsVLoopVisible = false;
        private bool _bIsCLoopVisible = false;
        /// <summary>
        /// Working reference to the toolbar's upper item collection. The drive-specific buttons and
        /// separators are added to it.
        /// </summary>
        private ObservableCollection<IToolbarElement> _toolbarItems;
        /// <summary>
        /// Copy of the upper items taken before any buttons are added. removeToolbarIcons hands
        /// this copy back to the toolbar, which drops the buttons this page added.
        /// </summary>
        private ObservableCollection<IToolbarElement> _toolbarItemsBak;

        /// <summary>
        /// Takes the manager singleton and resolves the region manager through the service locator.
        /// It then wires each command to its handler, so the toolbar buttons built later can carry
        /// ToolbarEnableCommand and FaultResetCommand.
        /// </summary>
        public MainSettingsViewModel()
        {
            _mcManager = MCManagerClass.Instance;
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            NavigationCommand = new DelegateCommand<object>(OnNavigate);
            ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Each image getter passes the file name as the converter's parameter with a null value
        /// and casts the result to a string. The converter runs again on every read; no result is
        /// cached.
        /// </summary>
        public string HeaderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "settings_48.png", null); }
        }
        /// <summary>
        /// Unlike the other images, this one is a fixed relative path that does not go through the
        /// converter.
        /// </summary>
        public string InfoImage
        {
            get { return "../Resources/info_small.png"; }
        }
        public string SourceImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "sources_48.png", null); }
        }
        public string PowerImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "power_48.png", null); }
        }
        public string MotorImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "motor_48.png", null); }
        }
        public string CommutationImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "commutation_48.png", null); }
        }
        /// <summary>
        /// Every visibility setter raises two notifications: one for the flag and one for the
        /// derived Visibility property. A binding on either one then refreshes. A new tile flag
        /// needs the same pair.
        /// </summary>
        public bool IsCommutationVisible
        {
            get { return _bIsCommutationVisible; }
            set 
            { 
                _bIsCommutationVisible = value;
                OnPropertyChanged("IsCommutationVisible");
                OnPropertyChanged("CommutationVisibility");
            }
        }
        /// <summary>
        /// Maps the flag to Collapsed rather than Hidden, so a hidden tile also gives up its layout
        /// space. The other Visibility properties use the same mapping.
        /// </summary>
        public Visibility CommutationVisibility
        {
            get
            {
                if (_bIsCommutationVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public string FeedbackImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "feedback_48.png", null); }
        }
        public bool IsFeedbacksVisible
        {
            get { return _bIsFeedbacksVisible; }
            set
            {
                _bIsFeedbacksVisible = value;
                OnPropertyChanged("IsFeedbacksVisible");
                OnPropertyChanged("FeedbacksVisibility");
            }
        }
        public Visibility FeedbacksVisibility
        {
            get
            {
                if (_bIsFeedbacksVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public string DigitalEncoderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "encoder_digital_48.png", null); }
        }
        public bool IsDigitalEncoderVisible
        {
            get { return _bIsDigEncoderVisible; }
            set
            {
                _bIsDigEncoderVisible = value;
                OnPropertyChanged("IsDigitalEncoderVisible");
                OnPropertyChanged("DigitalEncoderVisibility");
            }
        }
        public Visibility DigitalEncoderVisibility
        {
            get
            {
                if (_bIsDigEncoderVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Uses the same icon file as the digital encoder tile.
        /// </summary>
        public string DigitalHallsImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "encoder_digital_48.png", null); }
        }
        public bool IsDigitalHallsVisible
        {
            get { return _bIsDigHallsVisible; }
            set
            {
                _bIsDigHallsVisible = value;
                OnPropertyChanged("IsDigitalHallsVisible");
                OnPropertyChanged("DigitalHallsVisibility");
            }
        }
        public Visibility DigitalHallsVisibility
        {
            get
            {
                if (_bIsDigHallsVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public string SinCosEncoderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "sincos_48.png", null); }
        }
        public bool IsSinCosEncoderVisible
        {
            get { return _bIsSincosEncoderVisible; }
            set
            {
                _bIsSincosEncoderVisible = value;
                OnPropertyChanged("IsSinCosEncoderVisible");
                OnPropertyChanged("SinCosEncoderVisibility");
            }
        }
        public Visibility SinCosEncoderVisibility
        {
            get
            {
                if (_bIsSincosEncoderVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public string AnalogHallsImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "analog_sensor_48.png", null); }
        }
        public bool IsAnalogHallsVisible
        {
            get { return _bIsAnalogHallsVisible; }
            set
            {
                _bIsAnalogHallsVisible = value;
                OnPropertyChanged("IsAnalogHallsVisible");
                OnPropertyChanged("AnalogHallsVisibility");
            }
        }
        public Visibility AnalogHallsVisibility
        {
            get
            {
                if (_bIsAnalogHallsVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Uses the same icon file as the analog halls tile.
        /// </summary>
        public string AnalogSignalImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "analog_sensor_48.png", null); }
        }
        public bool IsAnalogSignalVisible
        {
            get { return _bIsAnalogSignalVisible; }
            set
            {
                _bIsAnalogSignalVisible = value;
                OnPropertyChanged("IsAnalogSignalVisible");
                OnPropertyChanged("AnalogSignalVisibility");
            }
        }
        public Visibility AnalogSignalVisibility
        {
            get
            {
                if (_bIsAnalogSignalVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public string TachometerImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "tachometer_48.png", null); }
        }
        public bool IsTachometerVisible
        {
            get { return _bIsTachometerVisible; }
            set
            {
                _bIsTachometerVisible = value;
                OnPropertyChanged("IsTachometerVisible");
                OnPropertyChanged("TachometerVisibility");
            }
        }
        public Visibility TachometerVisibility
        {
            get
            {
                if (_bIsTachometerVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public string BrakeImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "brake_48.png", null); }
        }
        public bool IsBrakeVisible
        {
            get { return _bIsBrakeVisible; }
            set 
            { 
                _bIsBrakeVisible = value;
                OnPropertyChanged("IsBrakeVisible");
                OnPropertyChanged("BrakeVisibility");
            }
        }
        public Visibility BrakeVisibility
        {
            get
            {
                if (_bIsBrakeVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public string UnitsImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "units_48.png", null); }
        }
        public string MotionImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "motion_setting_48.png", null); }
        }
        public string LimitsImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "limits_48.png", null); }
        }
        public string ProfileImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "profile_48.png", null); }
        }
        public string IOImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "io_48.png", null); }
        }
        public string ActuatorImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "actuator_48.png", null); }
        }
        public string ControlImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "controlfunction_48.png", null); }
        }
        public string LoopsConfigImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "loops_48.png", null); }
        }
        /// <summary>
        /// The current, velocity and position loop tiles all use the same loop icon.
        /// </summary>
        public string CurrentLoopImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "loop_48.png", null); }
        }
        public bool IsCurrentLoopVisible
        {
            get {return _bIsCLoopVisible;}
            set
            {
                _bIsCLoopVisible = value;
                OnPropertyChanged("IsCurrentLoopVisible");
                OnPropertyChanged("CurrentLoopVisibility");
            }
        }
        public Visibility CurrentLoopVisibility
        {
            get
            {
                if (_bIsCLoopVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public string VelocityLoopImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "loop_48.png", null); }
        }
        public bool IsVelocityLoopVisible
        {
            get {return _bIsVLoopVisible;}
            set
            {
                _bIsVLoopVisible = value;
                OnPropertyChanged("IsVelocityLoopVisible");
                OnPropertyChanged("VelocityLoopVisibility");
            }
        }
        public Visibility VelocityLoopVisibility
        {
            get
            {
                if (_bIsVLoopVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public string PositionLoopImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "loop_48.png", null); }
        }
        public bool IsPositionLoopVisible
        {
            get { return _bIsPLoopVisible; }
            set
            {
                _bIsPLoopVisible = value;
                OnPropertyChanged("IsPositionLoopVisible");
                OnPropertyChanged("PositionLoopVisibility");
            }
        }
        public Visibility PositionLoopVisibility
        {
            get
            {
                if (_bIsPLoopVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        #endregion Public Properties

        #region INavigationAware Members
        /// <summary>
        /// Always returns true, so navigation to this view reuses an existing instance if the
        /// region holds one, whatever the parameters.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Does nothing unless the navigation carries an "ID". Without one, _myMC stays null, no
        /// toolbar buttons are added and no visibility callback is registered.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Get the MC Name from the parameters
            if (navigationContext.Parameters["ID"] != null)
            {
                // The ID is the controller's name. It is also written into the manager's current
                // drive info so other views can read which drive is active.
                string objID = navigationContext.Parameters["ID"];
                // This lookup must come before addToolbarIcons and DetermineItemsVisibility. Both
                // read _myMC, and DetermineItemsVisibility builds tree paths from its Name.
                _myMC = _mcManager.getOnlineMCByName(objID);
                _mcManager.CurrentDriveInfo.Name = objID;

                // Add the global toolbar elements
                this.addToolbarIcons();

                // Determine what is visible and what not
                this.DetermineItemsVisibility();

                // Register the callback for update the visibility
                Tree.Instance.SettingsUpdatedDelegate += UpdateItemsVisibility;
            }
        }

        /// <summary>
        /// Assigning null to the delegate removes every handler on it, not only this page's. The
        /// toolbar is then restored from the copy taken on arrival.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // The try/catch only wraps the unregister and restore steps. Any exception there is
            // swallowed, so leaving the page is never blocked.
            try
            {
                // Unregister the callback for update visibility
                Tree.Instance.SettingsUpdatedDelegate = null;

                // Delete the global toolbar
                this.removeToolbarIcons();
            }
            catch (Exception)
            {
                // Nothing to do here.
                // Only protects against list modified exceptions in this.removeToolbarIcons();
            }
        }
        #endregion

        /// <summary>
        /// False tells the Prism region to remove this view when it is deactivated.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }
        #region Commands

        /// <summary>
        /// Target of the tree's settings-updated delegate. It re-reads every tile flag from the
        /// tree whenever settings change.
        /// </summary>
        public void UpdateItemsVisibility()
        {
            DetermineItemsVisibility();
        }

        // Toolbar Commands
        public ICommand ToolbarEnableCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Toggles the motor by reading the enable button's current label. The enable text requests
        /// OperationEnabled and relabels the button to disable. The disable text requests SwitchOn
        /// and relabels it back to enable.
        /// </summary>
        public void OnToolbarEnable(object arg)
        {
            // Finds the button by the name addToolbarIcons gave it. If the button is absent, the
            // command does nothing.
            ToolbarButton tb = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if (tb != null)
            {
                try
                {
                    // The comparison uses the localized texts, so the label is the only record of
                    // which state the button last requested.
                    if (tb.Text == MCLocalization.Resources.ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            // The state change is requested before the label, image and tooltip
                            // change. If setStateMachine throws, the button keeps its old look and
                            // the catch below shows the error.
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.OperationEnabled);
                            tb.setText(MCLocalization.Resources.ResourceTexts.DisableMotorText);
                            tb.setImage("../Resources/toolbar_disable.png");
                            tb.setToolTip(MCLocalization.Resources.ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (tb.Text == MCLocalization.Resources.ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            // Disabling asks for SwitchOn rather than a lower state, so the drive
                            // stays switched on with its operation disabled.
                            _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOn);
                            tb.setText(MCLocalization.Resources.ResourceTexts.EnableMotorText);
                            tb.setImage("../Resources/toolbar_enable.png");
                            tb.setToolTip(MCLocalization.Resources.ResourceTexts.EnableMotorDescriptionText);
                        }
                    }
                }
                catch (Exception e)
                {
                    // ShowError suppresses the dialog if the controller's connection is lost.
                    ShowError("Error found", e.Message);
                }
            }
        }
        public ICommand FaultResetCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Needs both the fault-reset and enable buttons and a controller. If any is missing,
        /// nothing is requested.
        /// </summary>
        public void OnFaultReset(object arg)
        {
            ToolbarButton tbFR = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton tbEnb = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if ((tbFR != null) && (tbEnb != null))
            {
                if (_myMC != null)
                {
                    try
                    {
                        // Requests SwitchOnDisabled as the reset. Only after that succeeds does
                        // the fault-reset button grey out and the enable button become clickable
                        // again. Its label stays as it was.
                        _myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOnDisabled);
                        tbFR.IsEnabled = false;
                        tbEnb.IsEnabled = true;
                    }
                    catch
                    {
                        ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                    }
                }
            }
        }
        // Menu commands
        public ICommand NavigationCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Maps a tile key to a view name and a tree path. It selects that tree node, then
        /// navigates "MainRegion" to the view, passing the controller's object ID and type as query
        /// values.
        /// </summary>
        public void OnNavigate(object arg)
        {
            if (arg != null)
            {
                string navPath = (string)arg;
                // Tree paths are relative to this drive's Settings node. For a controller named
                // Drive1 with key "Motor", navNode becomes "Online
                // Drives/Drive1/Settings/Actuator/Motor" and navPath becomes "MotorSettings".
                string navNode = "Online Drives/" + _myMC.Name + "/Settings/";
                UriQuery query;
                switch (navPath)
                {
                    case "Sources":
                        navPath = "SourcesSettings";
                        navNode += "Command Source";
                        break;

                    case "Units":
                        navPath = "UnitsSettings";
                        navNode += "Units";
                        break;

                    case "Power":
                        navPath = "PowerSettings";
                        navNode += "Power";
                        break;

                    case "Actuator":
                        navPath = "ActuatorSettings";
                        navNode += "Actuator";
                        break;

                    case "Motor":
                        navPath = "MotorSettings";
                        navNode += "Actuator/Motor";
                        break;

                    case "Brake":
                        navPath = "BrakeSettings";
                        navNode += "Actuator/Brake";
                        break;

                    case "Commutation":
                        navPath = "CommutationSettings";
                        navNode += "Actuator/Commutation";
                        break;

                    case "Feedback":
                         navPath = "Feedbacks";
                        navNode += "Actuator/Feedbacks";
                        break;

                    case "DigitalEncoder":
                        navPath = "SensorDigitalEncoder";
                        navNode += "Actuator/Digital Encoder";
                        break;

                    case "SinCosEncoder":
                        navPath = "SensorSinCos";
                        navNode += "Actuator/SinCos Encoder";
                        break;

                    case "DigitalHalls":
                        navPath = "SensorDigitalHalls";
                        navNode += "Actuator/Digital Halls";
                        break;

                    case "AnalogHalls":
                        navPath = "SensorAnalogHalls";
                        navNode += "Actuator/Analog Halls";
                        break;

                    case "AnalogSignal":
                        navPath = "SensorAnalogSignalView";
                        navNode += "Actuator/Analog Signal";
                        break;

                    case "Tachometer":
                        navPath = "SensorTachometer";
                        navNode += "Actuator/Tachometer";
                        break;

                    case "LoopsConfig":
                        navPath = "LoopsConfiguration";
                        navNode += "Loops Configuration";
                        break;

                    case "CurrentLoop":
                        navPath = "CurrentLoop";
                        navNode += "Loops Configuration/Current Loop";
                        break;

                    case "VelocityLoop":
                        navPath = "VelocityLoop";
                        navNode += "Loops Configuration/Velocity Loop";
                        break;

                    case "PositionLoop":
                        navPath = "PositionLoop";
                        navNode += "Loops Configuration/Position Loop";
                        break;

                    case "Motion":
                        navPath = "MotionSettings";
                        navNode += "Motion";
                        break;

                    case "Control":
                        navPath = "ControlSettings";
                        navNode += "Motion/Control Functions";
                        break;

                    case "Profile":
                        navPath = "ProfileSettings";
                        navNode += "Motion/Profiler";
                        break;

                    case "Limits":
                        navPath = "LimitsSettings";
                        navNode += "System Limits";
                        break;

                    case "IO":
                        navPath = "IOSettings";
                        navNode += "IO";
                        break;

                    case "Switches":
                        navPath = "SwitchesSettings";
                        navNode += "Switches";
                        break;

                    // An unknown key falls back to this page's own view. navNode keeps just the
                    // Settings prefix, so the Settings node itself is selected.
                    default:
                        navPath = "MainSettings";
                        break;
                }
                // navNode always starts with the Settings prefix, so a tree node is selected for
                // every key, including the default.
                if (navNode != "")
                    Tree.Instance.SelectNode(navNode);

                // The query text is appended straight to the view name to form the relative URI.
                // The target view reads "ID" and "Type" from it, just as this page reads "ID".
                query = new UriQuery();
                query.Add("ID", _myMC.NavInfo.object_id);
                query.Add("Type", _myMC.NavInfo.type.ToString());
                _regionManager.RequestNavigate("MainRegion", new Uri(navPath + query, UriKind.Relative));
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Each tile flag mirrors whether the tree shows the matching node under this drive's
        /// Settings path. Every assignment goes through a setter, so bindings are notified even
        /// when a value does not change.
        /// </summary>
        private void DetermineItemsVisibility()
        {
            Tree mcTree = Tree.Instance;
            // Must match the prefix OnNavigate uses, or the flags would test different nodes from
            // the ones the tiles select.
            String sNodeStr = "Online Drives/" + _myMC.Name + "/Settings/";

            IsBrakeVisible = mcTree.IsNodeVisible(sNodeStr + "Actuator/Brake");
            IsCommutationVisible = mcTree.IsNodeVisible(sNodeStr + "Actuator/Commutation");
            IsDigitalEncoderVisible = mcTree.IsNodeVisible(sNodeStr + "Actuator/Digital Encoder");
            IsDigitalHallsVisible = mcTree.IsNodeVisible(sNodeStr + "Actuator/Digital Halls");
            IsSinCosEncoderVisible = mcTree.IsNodeVisible(sNodeStr + "Actuator/SinCos Encoder");
            IsAnalogHallsVisible = mcTree.IsNodeVisible(sNodeStr + "Actuator/Analog Halls");
            IsAnalogSignalVisible = mcTree.IsNodeVisible(sNodeStr + "Actuator/Analog Signal");
            IsTachometerVisible = mcTree.IsNodeVisible(sNodeStr + "Actuator/Tachometer");
            // Feedbacks is forced on here rather than read from the tree.
            IsFeedbacksVisible = true;
            IsPositionLoopVisible = mcTree.IsNodeVisible(sNodeStr + "Loops Configuration/Position Loop");
            IsVelocityLoopVisible = mcTree.IsNodeVisible(sNodeStr + "Loops Configuration/Velocity Loop");
            IsCurrentLoopVisible = mcTree.IsNodeVisible(sNodeStr + "Loops Configuration/Current Loop");
        }
        /// <summary>
        /// Sets tile flags from an operation mode name. "Current" hides feedbacks and the velocity
        /// and position loops. "Velocity" and "Position" each show feedbacks and their own loop and
        /// hide the other loop.
        /// </summary>
        private void setOperationsVisibility(string operation_mode)
        {
            switch (operation_mode)
            {
                case "Current":
                    IsFeedbacksVisible = false;
                    IsPositionLoopVisible = false;
                    IsVelocityLoopVisible = false;
                    break;
                case "Velocity":
                    IsFeedbacksVisible = true;
                    IsPositionLoopVisible = false;
                    IsVelocityLoopVisible = true;
                    break;
                case "Position":
                    IsFeedbacksVisible = true;
                    IsPositionLoopVisible = true;
                    IsVelocityLoopVisible = false;
                    break;
                // Any other mode name leaves all flags as they were. No mode changes the current
                // loop flag.
                default: break;

            }
        }
        /// <summary>
        /// Toolbar status updates are paused while items are added. Every path that returns turns
        /// them back on.
        /// </summary>
        private void addToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;
            // The backup copy is taken before any additions, so it holds only the items that were
            // present before this page arrived.
            _toolbarItems = Toolbar.Instance.UpperItems;
            _toolbarItemsBak = new ObservableCollection<IToolbarElement>(_toolbarItems);

            if (_toolbarItems == null)
                _toolbarItems = new ObservableCollection<IToolbarElement>();
            if (_myMC != null)
            {
                ToolbarButton tbt = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png",
                                                        "Open Motion for Current Drive", null);
                _toolbarItems.Add((IToolbarElement)tbt);

                ToolbarButton tbs = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png",
                                                                "Open Scope for Current Drive", null);
                _toolbarItems.Add((IToolbarElement)tbs);

                ToolbarButton tbc = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png",
                                                                "Open Composer for Current Drive", null);
                _toolbarItems.Add((IToolbarElement)tbc);

                ToolbarButton tbu = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png",
                                                                "Convert values between different units", null);
                _toolbarItems.Add((IToolbarElement)tbu);
                ToolbarSeparator tbSep1 = new ToolbarSeparator("ToolsSeparator");
                _toolbarItems.Add(tbSep1);

                // Fault is only the starting value. It is replaced by the controller's state or
                // never used, because a failed read returns early.
                COMMNETAPI.EStateMachineStatusManaged myState = COMMNETAPI.EStateMachineStatusManaged.Fault;
                try
                {
                    // If the state cannot be read, the method stops after the four tool buttons
                    // and first separator. The enable and fault-reset buttons are then never
                    // added.
                    myState = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    // Status updates are turned back on before the early return, the same as at
                    // the normal end.
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                try
                {
                    // Both buttons start in the enable-motor form. The enable button is rebuilt
                    // below only when the drive is already operating.
                    ToolbarButton tb = new ToolbarButton("EnableButton", MCLocalization.Resources.ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png",
                                                            MCLocalization.Resources.ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);

                    ToolbarButton tbFR = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png",
                                                            "Execute Fault Reset", FaultResetCommand);

                    // Three cases set the initial buttons. In OperationEnabled, the button shows
                    // disable text and fault reset is off. In Fault, only fault reset is usable.
                    // Any other state leaves enable usable and fault reset off.
                    if (myState == COMMNETAPI.EStateMachineStatusManaged.OperationEnabled)
                    {
                        tb = new ToolbarButton("EnableButton", MCLocalization.Resources.ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png",
                                                                    MCLocalization.Resources.ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                        tb.IsEnabled = true;
                        tbFR.IsEnabled = false;
                    }
                    else if (myState == COMMNETAPI.EStateMachineStatusManaged.Fault)
                    {
                        tb.IsEnabled = false;
                        tbFR.IsEnabled = true;
                    }
                    else
                    {
                        tb.IsEnabled = true;
                        tbFR.IsEnabled = false;
                    }

                    // Order on the toolbar: enable button, separator, fault reset, separator. Any
                    // exception while building them is swallowed, so the page still opens without
                    // these controls.
                    _toolbarItems.Add((IToolbarElement)tb);

                    ToolbarSeparator tbSep2 = new ToolbarSeparator("EnableSeparator");
                    _toolbarItems.Add(tbSep2);
                    _toolbarItems.Add((IToolbarElement)tbFR);

                    ToolbarSeparator tbSep3 = new ToolbarSeparator("FaultResetSeparator");
                    _toolbarItems.Add(tbSep3);
                }
                catch (Exception)
                {
                }
            }
            // Reached when _myMC is null as well, in which case no buttons were added.
            Toolbar.Instance.UpdateStatusEnabled = true;
        }
        /// <summary>
        /// Clears the current upper items, then assigns the saved copy, so the toolbar goes back to
        /// what it showed before addToolbarIcons ran. Status updates are paused during the swap.
        /// </summary>
        private void removeToolbarIcons()
        {
            Toolbar tb = Toolbar.Instance;
            tb.UpdateStatusEnabled = false;
            tb.UpperItems.Clear();
            tb.UpperItems = _toolbarItemsBak;
            tb.UpdateStatusEnabled = true;
        }
        /// <summary>
        /// Shows a modal error dialog centered on the main window, but only while the controller
        /// still reports a live connection. Otherwise the message is dropped.
        /// </summary>
        public void ShowError(string sHeader, string sMessage)
        {
            if (!_myMC.ConnectionLost)
            {
                var w = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                // Owning the dialog by the main window keeps it in front of the main window and
                // lets CenterOwner place it over that window.
                w.Owner = (ContentControl)Application.Current.MainWindow;
                w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                w.ShowDialog();
            }
        }
        #endregion
    }
}
