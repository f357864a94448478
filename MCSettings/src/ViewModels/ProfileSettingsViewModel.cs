/*
 * Backs a settings page that edits four motion-profile parameters of the selected motion
 * controller: profile velocity, profile acceleration, profile deceleration and torque slope. On
 * navigation it loads values from the controller's configuration helper and object dictionary into
 * two SettingsProfile instances. One holds the values being edited and the other holds the values
 * last synchronised with the drive; every colour, review list and unsaved-changes check compares
 * the two. User edits pass through unit conversion and boundary checks in the property setters,
 * while reads from and writes to the drive use confirmed network calls that refresh the
 * synchronised copy. Entering the page adds toolbar buttons and registers global get/save
 * delegates; leaving it offers a review of unsaved changes, copies the values back and restores
 * the toolbar.
 */
using COMMNETAPI;
using MCLocalization.Resources;
using MCManager;
using MCManager.Models;
using MCManager.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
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
    /// <summary>
    /// Implements INavigationAware so Prism calls OnNavigatedTo and OnNavigatedFrom as the page is
    /// shown and left, and IRegionMemberLifetime so the region decides through KeepAlive whether to
    /// keep this view after it is deactivated.
    /// </summary>
    public class ProfileSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Used both as the ValueInfo name built in CreateSavingValues and as the lookup key in
        /// OnSaveValues, so those two always match. The other three parameter names are repeated as
        /// string literals in both methods and must be kept identical by hand.
        /// </summary>
        private const String sCTorqueSlopeText = "Torque Slope";

        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;          // manager de toda la aplicacion
        private MotionController _myMC;             // controlador de movimiento seleccionado
        /// <summary>
        /// _settings holds what the user sees and edits, and _settingsSynch holds the values last
        /// read from or confirmed by the drive. The Color properties, AreNotSynchedValues and
        /// CreateSavingValues all compare these two field by field.
        /// </summary>
        private SettingsProfile _settings;          // parametros actuales del profile Settings
        private SettingsProfile _settingsSynch;     // parametros sincronizados del profile Settings
        private SettingsMotor _motor;               // parametros actuales del motor
        private SettingsUnits _units;               // parametros actuales de las unidades
        private DataTransformer _dt;                // transformador de datos
        /// <summary>
        /// Brushes for a field whose edited value equals its synchronised value (_base) or differs
        /// from it (_modified). They are built once from the LayoutValues colours and returned by
        /// every Color property.
        /// </summary>
        private SolidColorBrush _base;
        private SolidColorBrush _modified;

        /// <summary>
        /// Object-dictionary entries for the four edited parameters, fetched in GetParameters. Each
        /// is null when the controller has no such entry; reads and writes then skip that
        /// parameter. Each entry's DataType bounds the values its property setter stores.
        /// </summary>
        private MCObject _profileVelocity;
        private MCObject _profileAcceleration;
        private MCObject _profileDeceleration;
        private MCObject _torqueSlope;

        /// <summary>
        /// Limit entries used only by the warning-visibility getters to decide whether an edited
        /// value goes beyond what the controller allows. A null entry leaves the corresponding
        /// limit at 0.
        /// </summary>
        private MCObject _MaxSpeedObject;
        private MCObject _MaxProfVelocityObject;
        private MCObject _MaxAccelerationObject;
        private MCObject _MaxDecelerationObject;

        /// <summary>
        /// Backing stores for the two feedback warnings set in GetParameters; the matching setters
        /// also add or remove the ConfigHelper warning.
        /// </summary>
        private Visibility _velocityUnitsWarningVisibility;
        private Visibility _accelerationUnitsWarningVisibility;

        /// <summary>
        /// Resolves the region manager through the service locator and takes the application-wide
        /// manager singleton. _myMC, _units and the dictionary objects stay null until
        /// OnNavigatedTo receives a controller ID. The parameter setters dereference the dictionary
        /// objects on every path, so none of them may run before GetParameters has fetched those
        /// objects.
        /// </summary>
        public ProfileSettingsViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();
            _settings = new SettingsProfile();
            _settingsSynch = new SettingsProfile();

            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);

            // inicializa los comandos
            ToolbarEnableCommand = new DelegateCommand<Object>(this.OnToolbarEnable);
            // Commands are created once, here. addToolbarIcons hands the Enable and Fault Reset
            // commands to toolbar buttons and the review and read commands to the lower Save and
            // Load buttons. SaveValuesCommand goes into each SaveValuesReview, which is how the
            // review dialog gets a way to start the write.
            FaultResetCommand = new DelegateCommand<Object>(this.OnFaultReset);
            SaveValuesCommand = new DelegateCommand<Object>(this.OnSaveValues);
            ReviewValuesCommand = new DelegateCommand<Object>(this.OnReviewValues);
            ReadValuesCommand = new DelegateCommand<Object>(this.OnReadValues);
        }

        #region Properties

        public String HeaderImage
        {
            // Resolves the header icon through the shared image converter. The two images below
            // are returned as relative paths instead.
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, "profile_48.png", null); }
        }
        public String InfoImage
        {
            get { return "../Resources/info_small.png"; }
        }
        public String WarningImage
        {
            get { return "../Resources/warning_small.png"; }
        }

        /// <summary>
        /// Obtiene la magnitud en unidades de usuario                                       
        /// </summary>
        public Double ProfileVelocity
        {
            get { return _settings.ProfileVelocity; }
            // With units loaded, the typed value is converted to native units, checked by
            // checkBoundaries against the object's DataType, then converted back. The stored user
            // value therefore always comes from a native value that passed that check. Without
            // units, the value is treated as native and only checked. Both paths read
            // _profileVelocity.DataType, so the object must be fetched before the setter runs.
            // GetParameters keeps that order.
            set
            {
                if (_units != null)
                {
                    Double dVelocityUser = value;
                    Double dVelocityNative = _myMC.UnitsConverter.velocityUserToNative(dVelocityUser, VelocityUnits);
                    dVelocityNative = _dt.checkBoundaries(dVelocityNative, _profileVelocity.DataType);
                    _settings.ProfileVelocity = _myMC.UnitsConverter.velocityNativeToUser(dVelocityNative, VelocityUnits);
                }
                else
                {
                    Double dValor = value;
                    _settings.ProfileVelocity = _dt.checkBoundaries(dValor, _profileVelocity.DataType);
                }

                // The colour and the warning are both derived from the stored value, so all three
                // are re-announced together whenever it changes.
                OnPropertyChanged("ProfileVelocity");
                OnPropertyChanged("ProfileVelocityColor");
                OnPropertyChanged("ProfileVelocityWarningVisibility");
            }
        }
        public Brush ProfileVelocityColor
        {
            get
            {
                // Uses an exact double comparison. Any difference left after a unit round trip,
                // however small, marks the field as modified.
                if (_settings.ProfileVelocity != _settingsSynch.ProfileVelocity)
                    return _modified;
                return _base;
            }
        }
        /// <summary>
        /// Reading this getter has a side effect. Each evaluation adds or removes the Profile
        /// Velocity warning in the controller's ConfigHelper, so the shared warning list follows
        /// whatever the bound view last read.
        /// </summary>
        public Visibility ProfileVelocityWarningVisibility
        {
            get
            {
                try
                {
                    // The limit is the smaller in magnitude of the two limit objects, in user
                    // units when units are loaded. For example, a max speed of 3000 and a max
                    // profile velocity of 2000 give a limit of 2000, so a ProfileVelocity of 2500
                    // shows the warning and 1500 hides it.
                    Double dMaxSpeedNative = 0;

                    if (_MaxSpeedObject != null)
                    {
                        // Limit values are read as unsigned 32-bit numbers before any conversion.
                        UInt32 u32ObjectValue = _dt.getNumericValueU32(_MaxSpeedObject.Value);
                        if (_units != null)
                        {
                            dMaxSpeedNative = _myMC.UnitsConverter.velocityNativeToUser(u32ObjectValue, VelocityUnits);
                        }
                        else
                        {
                            dMaxSpeedNative = u32ObjectValue;
                        }
                    }

                    // The profile-velocity limit only replaces the current limit when it is
                    // smaller. If the max-speed object is absent, the limit starts at 0 and
                    // nothing is smaller, so any nonzero velocity shows the warning.
                    if (_MaxProfVelocityObject != null)
                    {
                        UInt32 u32ObjectValue = _dt.getNumericValueU32(_MaxProfVelocityObject.Value);
                        if (_units != null)
                        {
                            Double dValue = _myMC.UnitsConverter.velocityNativeToUser(u32ObjectValue, VelocityUnits);
                            if (Math.Abs(dValue) < Math.Abs(dMaxSpeedNative))
                            {
                                dMaxSpeedNative = dValue;
                            }
                        }
                        else
                        {
                            if (Math.Abs(u32ObjectValue) < Math.Abs(dMaxSpeedNative))
                            {
                                dMaxSpeedNative = u32ObjectValue;
                            }
                        }
                    }

                    // Magnitudes are compared, so a negative velocity is tested by its absolute
                    // value. A value exactly equal to the limit counts as within limits.
                    if (Math.Abs(ProfileVelocity) > Math.Abs(dMaxSpeedNative))
                    {
                        if (_myMC != null)
                        {
                            _myMC.ConfigHelper.AddWarning("Profile Velocity", ProfileVelocityWarningMessage, "ProfileSettings");
                        }

                        return Visibility.Visible;
                    }
                    else
                    {
                        if (_myMC != null)
                        {
                            _myMC.ConfigHelper.RemoveWarning("Profile Velocity", ProfileVelocityWarningMessage);
                        }

                        return Visibility.Hidden;
                    }
                }
                catch (Exception)
                {
                    // Any exception while reading or converting the limits is treated as out of
                    // limits: the warning is registered and shown.
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.AddWarning("Profile Velocity", ProfileVelocityWarningMessage, "ProfileSettings");
                    }

                    return Visibility.Visible;
                }
            }
        }
        public String ProfileVelocityWarningMessage
        {
            // Passed unchanged to both AddWarning and RemoveWarning, so a change here changes both
            // calls together.
            get { return "Velocity is out of limits. Check System Limits setting"; }
        }

        /// <summary>
        /// Obtiene la magnitud en unidades de usuario                                       
        /// </summary>
        public Double ProfileAcceleration
        {
            get { return _settings.ProfileAcceleration; }
            // Follows the same convert, check and convert-back path as ProfileVelocity, using the
            // acceleration conversions and _profileAcceleration's DataType.
            set
            {
                if (_units != null)
                {
                    Double dAccelerationUser = value;
                    Double dAccelerationNative = _myMC.UnitsConverter.accelerationUserToNative(dAccelerationUser, AccelerationUnits);
                    dAccelerationNative = _dt.checkBoundaries(dAccelerationNative, _profileAcceleration.DataType);
                    _settings.ProfileAcceleration = _myMC.UnitsConverter.accelerationNativeToUser(dAccelerationNative, AccelerationUnits);
                }
                else
                {
                    Double dValor = value;
                    _settings.ProfileAcceleration = _dt.checkBoundaries(dValor, _profileAcceleration.DataType);
                }

                OnPropertyChanged("ProfileAcceleration");
                OnPropertyChanged("ProfileAccelerationColor");
                OnPropertyChanged("ProfileAccelerationWarningVisibility");
            }
        }
        public Visibility ProfileAccelerationWarningVisibility
        {
            get
            {
                try
                {
                    // Unlike velocity, only one limit object is consulted here. If it is absent,
                    // the limit stays 0 and any nonzero acceleration shows the warning.
                    Double dMaxAccelerationNative = 0;
                    if (_MaxAccelerationObject != null)
                    {
                        UInt32 u32ObjectValue = _dt.getNumericValueU32(_MaxAccelerationObject.Value);
                        if (_units != null)
                        {
                            dMaxAccelerationNative = _myMC.UnitsConverter.accelerationNativeToUser(u32ObjectValue, AccelerationUnits);
                        }
                        else
                        {
                            dMaxAccelerationNative = u32ObjectValue;
                        }
                    }

                    if (Math.Abs(ProfileAcceleration) > Math.Abs(dMaxAccelerationNative))
                    {
                        if (_myMC != null)
                        {
                            _myMC.ConfigHelper.AddWarning("Profile Acceleration", ProfileAccelerationWarningMessage, "ProfileSettings");
                        }

                        return Visibility.Visible;
                    }
                    else
                    {
                        if (_myMC != null)
                        {
                            _myMC.ConfigHelper.RemoveWarning("Profile Acceleration", ProfileAccelerationWarningMessage);
                        }

                        return Visibility.Hidden;
                    }
                }
                catch (Exception)
                {
                    // A failure while evaluating the limit also registers the warning and shows
                    // it.
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.AddWarning("Profile Acceleration", ProfileAccelerationWarningMessage, "ProfileSettings");
                    }

                    return Visibility.Visible;
                }
            }
        }
        public Brush ProfileAccelerationColor
        {
            get
            {
                if (_settings.ProfileAcceleration != _settingsSynch.ProfileAcceleration)
                    return _modified;
                return _base;
            }
        }
        public String ProfileAccelerationWarningMessage
        {
            get { return "Acceleration is out of limits. Check System Limits setting"; }
        }

        /// <summary>
        /// Obtiene la magnitud en unidades de usuario                                       
        /// </summary>
        public Double ProfileDeceleration
        {
            get { return _settings.ProfileDeceleration; }
            // Deceleration uses the acceleration units and conversions but is checked against its
            // own object's DataType.
            set
            {
                if (_units != null)
                {
                    Double dDecelerationUser = value;
                    Double dDecelerationNative = _myMC.UnitsConverter.accelerationUserToNative(dDecelerationUser, AccelerationUnits);
                    dDecelerationNative = _dt.checkBoundaries(dDecelerationNative, _profileDeceleration.DataType);
                    _settings.ProfileDeceleration = _myMC.UnitsConverter.accelerationNativeToUser(dDecelerationNative, AccelerationUnits);
                }
                else
                {
                    Double dValor = value;
                    _settings.ProfileDeceleration = _dt.checkBoundaries(dValor, _profileDeceleration.DataType);
                }

                OnPropertyChanged("ProfileDeceleration");
                OnPropertyChanged("ProfileDecelerationColor");
                OnPropertyChanged("ProfileDecelerationWarningVisibility");
            }
        }
        public Visibility ProfileDecelerationWarningVisibility
        {
            get
            {
                try
                {
                    // Compared only with the deceleration limit object. An absent object means a
                    // limit of 0, and the same side effects on ConfigHelper apply as for
                    // acceleration.
                    Double dMaxDecelerationNative = 0;
                    if (_MaxDecelerationObject != null)
                    {
                        UInt32 u32ObjectValue = _dt.getNumericValueU32(_MaxDecelerationObject.Value);
                        if (_units != null)
                        {
                            dMaxDecelerationNative = _myMC.UnitsConverter.accelerationNativeToUser(u32ObjectValue, AccelerationUnits);
                        }
                        else
                        {
                            dMaxDecelerationNative = u32ObjectValue;
                        }
                    }

                    if (Math.Abs(ProfileDeceleration) > Math.Abs(dMaxDecelerationNative))
                    {
                        if (_myMC != null)
                        {
                            _myMC.ConfigHelper.AddWarning("Profile Deceleration", ProfileDecelerationWarningMessage, "ProfileSettings");
                        }

                        return Visibility.Visible;
                    }
                    else
                    {
                        if (_myMC != null)
                        {
                            _myMC.ConfigHelper.RemoveWarning("Profile Deceleration", ProfileDecelerationWarningMessage);
                        }

                        return Visibility.Hidden;
                    }
                }
                catch (Exception)
                {
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.AddWarning("Profile Deceleration", ProfileDecelerationWarningMessage, "ProfileSettings");
                    }

                    return Visibility.Visible;
                }
            }
        }
        public Brush ProfileDecelerationColor
        {
            get
            {
                if (_settings.ProfileDeceleration != _settingsSynch.ProfileDeceleration)
                    return _modified;
                return _base;
            }
        }
        public String ProfileDecelerationWarningMessage
        {
            get { return "Deceleration is out of limits. Check System Limits setting"; }
        }

        public Double TorqueSlope
        {
            get { return _settings.TorqueSlope; }
            // The value is stored as given, with no unit conversion or boundary check, and no
            // limit warning exists for it. Conversion to native units and the DataType check
            // happen only when the value is written, in OnSaveValues and SaveParameters.
            set
            {
                _settings.TorqueSlope = value;
                OnPropertyChanged("TorqueSlope");
                OnPropertyChanged("TorqueSlopeColor");
            }
        }
        public Brush TorqueSlopeColor
        {
            get
            {
                if (_settings.TorqueSlope != _settingsSynch.TorqueSlope)
                    return _modified;
                return _base;
            }
        }

        /// <summary>
        /// Obtiene la magnitud en unidades de usuario                                       
        /// </summary>
        public String VelocityUnits
        {
            // Empty until GetParameters loads the units settings. The converter calls receive this
            // string to name the unit they convert to or from.
            get
            {
                if (_units != null)
                    return _units.VelocityUnit;
                return "";
            }
        }
        /// <summary>
        /// Indica si las unidades de user son enteras o con decimales
        /// </summary>
        public Boolean IsIntegerVelocity
        {
            // The units listed here take decimals. Every other string, including the empty string
            // returned before units load, counts as integer.
            get
            {
                switch (VelocityUnits)
                {
                    case "rad/s":
                    case "º/s":
                    case "mm/s":
                    case "um/s":
                    case "c/s":
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Obtiene la magnitud en unidades de usuario                                       
        /// </summary>
        public String AccelerationUnits
        {
            get
            {
                if (_units != null)
                    return _units.AccelerationUnit;
                return "";
            }
        }
        /// <summary>
        /// Indica si las unidades de user son enteras o con decimales
        /// </summary>
        public Boolean IsIntegerAcceleration
        {
            get
            {
                // Same rule as IsIntegerVelocity: the listed acceleration units take decimals, and
                // any other string counts as integer.
                switch (AccelerationUnits)
                {
                    case "rad/s2":
                    case "º/s2":
                    case "mm/s2":
                    case "um/s2":
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Obtiene la magnitud en unidades de usuario                                       
        /// </summary>
        public String TorqueUnits
        {
            get
            {
                // Chooses the linear force unit when the motor type is linear and the rotary
                // torque unit otherwise. _motor is assigned in GetParameters together with _units,
                // and both are needed here.
                if (_units != null)
                {
                    // comprueba el tipo de motor lineal (LinearMotor) o angular (RotaryMotor)
                    if (_motor.isLinear(_motor.MotorType))
                        return _units.LinearForceUnit;
                    return _units.RotaryTorqueUnit;
                }
                return "";
            }
        }
        public String TorqueSlopeUnits
        {
            // Adds a per-second suffix to the torque unit. Before units load, TorqueUnits is
            // empty, so this yields just "/s".
            get { return TorqueUnits + "/s"; }
        }
        /// <summary>
        /// Indica si las unidades de user son enteras o con decimales
        /// </summary>
        public Boolean IsIntegerTorque
        {
            get
            {
                switch (TorqueUnits)
                {
                    default:
                        break;
                }
                return true;
            }
        }
        
        public Visibility VelocityUnitsWarningVisibility
        {
            get
            {
                return _velocityUnitsWarningVisibility;
            }
            // Setting Visible registers a warning under the Feedbacks category, and any other
            // value (GetParameters uses Collapsed) removes it. With no controller selected,
            // ConfigHelper is left alone, but the stored value and the notification still update.
            set
            {
                _velocityUnitsWarningVisibility = value;
                if (value == Visibility.Visible)
                {
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.AddWarning("Velocity units", VelocityUnitsWarningMessage, "Feedbacks");
                    }
                }
                else
                {
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.RemoveWarning("Velocity units", VelocityUnitsWarningMessage);
                    }
                }
                OnPropertyChanged("VelocityUnitsWarningVisibility");
            }
        }
        public String VelocityUnitsWarningMessage
        {
            get { return "Velocity units cannot be estimated from Feedback"; }
        }

        public Visibility AccelerationUnitsWarningVisibility
        {
            get
            {
                return _accelerationUnitsWarningVisibility;
            }
            // Same add-or-remove behaviour as the velocity units warning, keyed by its own name
            // and message.
            set
            {
                _accelerationUnitsWarningVisibility = value;
                if (value == Visibility.Visible)
                {
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.AddWarning("Acceleration units", AccelerationUnitsWarningMessage, "Feedbacks");
                    }
                }
                else
                {
                    if (_myMC != null)
                    {
                        _myMC.ConfigHelper.RemoveWarning("Acceleration units", AccelerationUnitsWarningMessage);
                    }
                }
                OnPropertyChanged("AccelerationUnitsWarningVisibility");
            }
        }
        public String AccelerationUnitsWarningMessage
        {
            get { return "Acceleration units cannot be estimated from Feedback"; }
        }

        private UpdateTooltipsDelegate _updateTooltipsDelegate;
        public UpdateTooltipsDelegate UpdateTooltips
        {
            get { return _updateTooltipsDelegate; }
            set { _updateTooltipsDelegate = value; }
        }

        private DisableTooltipsDelegate _disableTooltipsDelegate;
        /// <summary>
        /// When set, it is invoked before each dialog opens and when the page is left. Every call
        /// site checks it for null first.
        /// </summary>
        public DisableTooltipsDelegate DisableTooltips
        {
            get { return _disableTooltipsDelegate; }
            set { _disableTooltipsDelegate = value; }
        }
        #endregion

        #region INavigationAware Members

        public Boolean IsNavigationTarget(NavigationContext navigationContext)
        {
            // Accepts every navigation request, whatever its parameters.
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Nothing is set up unless the navigation carries an ID. Without one, the controller,
            // objects and toolbar stay unset.
            if (navigationContext.Parameters["ID"] != null)
            {
                String ID = navigationContext.Parameters["ID"];
                // The same ID serves both as the name used to find the online controller and as
                // the current drive name in the manager.
                _myMC = _mcManager.getOnlineMCByName(ID);
                _mcManager.CurrentDriveInfo.Name = ID;

                // Se activan las funciones globales del General y Software View
                MCMenu.Instance.addGetParametersDelegate(this.GetParameters);
                // Registers this page's save routine with the global menu alongside its get
                // routine. OnNavigatedFrom replaces both registrations with null.
                MCMenu.Instance.addSaveParametersDelegate(this.SaveParameters);

                // se añaden los iconos de la toolbar
                addToolbarIcons();

                // se recuperan los valores enviados desde el General y software view
                GetParameters();
            }
        }

        /// <summary>
        /// The order matters. Unsaved changes are first offered for review, then the edited values
        /// are copied back into ConfigHelper and the dictionary objects. The finally block always
        /// restores the toolbar and unregisters the global delegates, even when saving throws.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                if (DisableTooltips != null)
                    DisableTooltips();

                // When the connection is lost, nothing is reviewed or copied back; only the
                // toolbar and the delegates are cleaned up.
                if (!_myMC.ConnectionLost)
                {
                    // comprueba si se han cambiado los valores
                    if (AreNotSynchedValues())
                    {
                        // Muestra un mensaje de confirmacion
                        SaveValuesReview review = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);
                        // The review lists only the changed parameters (CreateSavingValues(true))
                        // and carries SaveValuesCommand. It is placed as the MainRegion context
                        // before the modal window opens, and execution waits here until that
                        // window closes.
                        _regionManager.Regions["MainRegion"].Context = review;
                        LeaveSettingWindow w = new LeaveSettingWindow();
                        w.Header = "Values Review";
                        w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        w.Owner = Application.Current.MainWindow;
                        w.ResizeMode = System.Windows.ResizeMode.NoResize;
                        w.ShowDialog();
                    }

                    // Runs whether or not anything was sent in the review. The edited values are
                    // kept in ConfigHelper and in the objects' Value for the next visit, even if
                    // they never reached the drive.
                    SaveParameters();
                }
            }
            catch (Exception e)
            {
                ShowError("Error found", e.Message);
            }
            finally
            {
                removeToolbarIcons();

                // Se desactivan las funciones globales
                MCMenu.Instance.addGetParametersDelegate(null);
                MCMenu.Instance.addSaveParametersDelegate(null);
            }
        }

        public Boolean KeepAlive
        {
            // False lets Prism remove this view from its region when it is deactivated, so a later
            // navigation does not find this instance still in place.
            get { return false; }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Comando asociado al boton Enable/Disable de la toolbar
        /// </summary>
        public ICommand ToolbarEnableCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Comportamiento del boton Enable/Disable de la toolbar
        /// </summary>
        /// <param name="arg"></param>
        public void OnToolbarEnable(object arg)
        {
            // The button's current text decides the direction. The Enable text means the motor is
            // to be enabled and the Disable text means it is to be disabled; any other text does
            // nothing.
            ToolbarButton enableButton = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if (enableButton != null)
            {
                try
                {
                    if (enableButton.Text == ResourceTexts.EnableMotorText)
                    {
                        if (_myMC != null)
                        {
                            // The button is relabelled only after the state change returns. If
                            // setStateMachine throws, the catch shows an error and the button
                            // keeps its old text, image and tooltip.
                            _myMC.setStateMachine(EStateMachineStatusManaged.OperationEnabled);

                            enableButton.setText(ResourceTexts.DisableMotorText);
                            enableButton.setImage("../Resources/toolbar_disable.png");
                            enableButton.setToolTip(ResourceTexts.DisableMotorDescriptionText);
                        }
                    }
                    else if (enableButton.Text == ResourceTexts.DisableMotorText)
                    {
                        if (_myMC != null)
                        {
                            // Disabling requests the SwitchOn state and then swaps the button back
                            // to its Enable text, image and tooltip.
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
        /// <summary>
        /// Comando asociado al botón Fault Reset de la toolbar
        /// </summary>
        public ICommand FaultResetCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Botón de la toolbar que implementa el estado FaultReset del controlador de movimiento
        /// </summary>
        /// <param name="arg"></param>
        public void OnFaultReset(object arg)
        {
            // Both buttons must be on the toolbar, which only happens when addToolbarIcons could
            // read the controller state; otherwise this command does nothing.
            ToolbarButton btnFaultReset = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
            ToolbarButton btnEnable = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
            if (btnFaultReset != null && btnEnable != null)
            {
                if (_myMC != null)
                {
                    try
                    {
                        // On success, Fault Reset is greyed out and Enable becomes usable, which
                        // matches the non-fault layout of addToolbarIcons. On failure, both
                        // buttons keep their previous state.
                        _myMC.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
                        btnFaultReset.IsEnabled = false;
                        btnEnable.IsEnabled = true;
                    }
                    catch
                    {
                        ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
                    }
                }
            }


        }

        public ICommand ReadValuesCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Reading from the drive overwrites any edits, so confirmation is asked only when edited
        /// and synchronised values differ; otherwise the read starts at once.
        /// </summary>
        public void OnReadValues(object arg)
        {
            if (AreNotSynchedValues())
            {
                if (DisableTooltips != null)
                    DisableTooltips();

                String caption = "Upload from drive";
                String message = "Actual modified values will be lost.\nContinue anyway?";
                UserInteractionWindow w = new UserInteractionWindow(UserWindowType.YesNo, caption, message);
                w.Owner = Application.Current.MainWindow;
                w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // The read continues in OnClosedRead after the window closes. The return right
                // after ShowDialog keeps the direct call below from running the read a second
                // time.
                w.Closed += OnClosedRead;
                w.ShowDialog();
                return;
            }

            // Null event arguments mark a direct call, which OnClosedRead treats as already
            // confirmed.
            OnClosedRead(null, null);
        }
        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // Only a dialog result of true goes ahead. False, or null when the window is closed
            // without a choice, cancels the read.
            if (e != null)
            {
                if (e.DialogResult != true)
                    return;
            }

            // Collects each confirmed read result so that, after the try block, the objects read
            // and any errors are handed on together.
            ObservableCollection<MCObjectIOResult> objList = new ObservableCollection<MCObjectIOResult>();

            try
            {
                // Each parameter is read with a confirmed network read. The result's Value goes
                // through the property setter, which checks it and notifies the view. SyncValue
                // goes straight into _settingsSynch without notification, so the colour is
                // re-announced by hand.
                if (_profileVelocity != null)
                {
                    // ProfileVelocity
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(_profileVelocity);

                    // actualiza el valor 
                    UInt32 u32Valor = _dt.getNumericValueU32(result.Object.Value);
                    Double dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.velocityNativeToUser(dTempVal, VelocityUnits);
                    }
                    ProfileVelocity = dTempVal;

                    // actualiza el valor sync
                    u32Valor = _dt.getNumericValueU32(result.Object.SyncValue);
                    dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.velocityNativeToUser(dTempVal, VelocityUnits);
                    }
                    _settingsSynch.ProfileVelocity = dTempVal;
                    OnPropertyChanged("ProfileVelocityColor");

                    objList.Add(result);
                }

                if (_profileAcceleration != null)
                {
                    // ProfileAcceleration
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(_profileAcceleration);

                    // actualiza el valor 
                    UInt32 u32Valor = _dt.getNumericValueU32(result.Object.Value);
                    Double dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.accelerationNativeToUser(dTempVal, AccelerationUnits);
                    }
                    ProfileAcceleration = dTempVal;

                    // actualiza el valor sync
                    u32Valor = _dt.getNumericValueU32(result.Object.SyncValue);
                    dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.accelerationNativeToUser(dTempVal, AccelerationUnits);
                    }
                    _settingsSynch.ProfileAcceleration = dTempVal;
                    OnPropertyChanged("ProfileAccelerationColor");

                    objList.Add(result);
                }

                if (_profileDeceleration != null)
                {
                    // ProfileDeceleration
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(_profileDeceleration);

                    // actualiza el valor 
                    UInt32 u32Valor = _dt.getNumericValueU32(result.Object.Value);
                    Double dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.accelerationNativeToUser(dTempVal, AccelerationUnits);
                    }
                    ProfileDeceleration = dTempVal;

                    // actualiza el valor sync
                    u32Valor = _dt.getNumericValueU32(result.Object.SyncValue);
                    dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.accelerationNativeToUser(dTempVal, AccelerationUnits);
                    }
                    _settingsSynch.ProfileDeceleration = dTempVal;
                    OnPropertyChanged("ProfileDecelerationColor");

                    objList.Add(result);
                }

                if (_torqueSlope != null)
                {
                    // TorqueSlope
                    MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(_torqueSlope);

                    // actualiza el valor 
                    UInt32 u32Valor = _dt.getNumericValueU32(result.Object.Value);
                    // Torque slope values are read as unsigned 32-bit numbers and converted with
                    // the torque unit, not the slope unit shown next to the field.
                    Double dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.torqueNativeToUser(dTempVal, TorqueUnits);
                    }
                    // Both copies of the torque slope are rounded to whole numbers. For example, a
                    // converted 12.6 becomes 13 in both, so the field shows as in sync when both
                    // sides convert to the same value.
                    TorqueSlope = Math.Round(dTempVal);

                    // actualiza el valor sync
                    u32Valor = _dt.getNumericValueU32(result.Object.SyncValue);
                    dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.torqueNativeToUser(dTempVal, TorqueUnits);
                    }
                    _settingsSynch.TorqueSlope = Math.Round(dTempVal);
                    OnPropertyChanged("TorqueSlopeColor");

                    objList.Add(result);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the reads at the failing parameter; results gathered before
                // it are still handed on below.
                ShowError("Error found", ex.Message);
            }

            // Runs even after an error. Errors found in the collected results are printed, and the
            // objects from those results are passed to setControllerNetworkValues.
            ObservableCollection<MCObject> objects = _myMC.getObjectsfromIOResult(objList);
            ObservableCollection<MCObjectErrorInfo> error = _myMC.getErrorsfromIOResult(objList);
            if (error.Count > 0)
                _myMC.printReadErrors(error);
            _myMC.setControllerNetworkValues(objects);
        }

        /// <summary>
        /// Indica si hay valores modificados que no se han sincronizado con el control de movimiento
        /// </summary>
        /// <returns></returns>
        private Boolean AreNotSynchedValues()
        {
            // Compares all four pairs exactly; a single differing parameter is enough to report
            // unsynchronised values.
            if (_settingsSynch.ProfileVelocity != _settings.ProfileVelocity ||
                _settingsSynch.ProfileAcceleration != _settings.ProfileAcceleration ||
                _settingsSynch.ProfileDeceleration != _settings.ProfileDeceleration ||
                _settingsSynch.TorqueSlope != _settings.TorqueSlope)
                return true;
            return false;
        }

        public ICommand ReviewValuesCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Unlike the review shown when leaving the page, this one lists all four parameters
        /// (CreateSavingValues(false)), with each entry's IsSync flag showing whether it already
        /// matches the drive.
        /// </summary>
        public void OnReviewValues(object arg)
        {
            if (DisableTooltips != null)
                DisableTooltips();

            // Muestra un mensaje de confirmacion con los valores a guardar
            SaveValuesReview review = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);
            _regionManager.Regions["MainRegion"].Context = review;
            Save2DriveReviewWindow w = new Save2DriveReviewWindow();
            w.Header = "Values Review";
            w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            w.Owner = System.Windows.Application.Current.MainWindow;
            w.ResizeMode = System.Windows.ResizeMode.NoResize;
            w.ShowDialog();
        }

        /// <summary>
        /// Comando asociado al botón Save Values de la toolbar
        /// </summary>
        public ICommand SaveValuesCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Guarda los valores indicados en el control de movimiento
        /// </summary>
        /// <param name="arg"></param>
        public void OnSaveValues(object arg)
        {
            // controla undefinedValues
            if (arg == null)
                return;

            // A null argument is ignored. Otherwise the list must hold something convertible to
            // Boolean at index 0 and the ValueInfo collection at index 1, or these casts throw
            // before the try block is reached.
            List<Object> list = (List<Object>)arg;
            Boolean save = Convert.ToBoolean(list.ElementAt(0));
            ObservableCollection<ValueInfo> changedValues = (ObservableCollection<ValueInfo>)list.ElementAt(1);

            ObservableCollection<MCObjectIOResult> objList = new ObservableCollection<MCObjectIOResult>();
            try
            {
                // ProfileVelocity
                ValueInfo infoParameter = changedValues.FirstOrDefault(value => value.Name == "Profile Velocity");
                // A parameter is written only when its entry is found by name, is marked IsActive
                // and its dictionary object exists. A missing or inactive entry leaves that
                // parameter untouched.
                if (infoParameter != null)
                {
                    if (infoParameter.IsActive)
                    {
                        if (_profileVelocity != null)
                        {
                            if (_units != null)
                            {
                                // The value is converted to native units, rounded, checked against
                                // the DataType and stored as text in the object's Value.
                                // Math.Round rounds halves to the even neighbour, so a native 12.5
                                // becomes 12 and 13.5 becomes 14.
                                Double dValue = _myMC.UnitsConverter.velocityUserToNative(ProfileVelocity, VelocityUnits);
                                _profileVelocity.Value = _dt.checkBoundaries(Math.Round(dValue), _profileVelocity.DataType).ToString();
                            }
                            else
                                _profileVelocity.Value = Math.Round(ProfileVelocity).ToString();

                            // The confirmed write returns the object, and its SyncValue, converted
                            // back to user units, becomes the new synchronised value. The field
                            // colour then reflects what the drive holds after the write.
                            MCObjectIOResult res = _myMC.writeMCObjectToNetworkConfirmed(_profileVelocity);
                            UInt32 u32Res = _dt.getNumericValueU32(res.Object.SyncValue);
                            Double dRes = u32Res;
                            if (_units != null)
                            {
                                dRes = _myMC.UnitsConverter.velocityNativeToUser(dRes, VelocityUnits);
                            }
                            _settingsSynch.ProfileVelocity = dRes;
                            OnPropertyChanged("ProfileVelocityColor");
                            objList.Add(res);
                        }
                    }
                }

                // ProfileAcceleration
                infoParameter = changedValues.FirstOrDefault(value => value.Name == "Profile Acceleration");
                if (infoParameter != null)
                {
                    if (infoParameter.IsActive)
                    {
                        if (_profileAcceleration != null)
                        {
                            if (_units != null)
                            {
                                // Acceleration follows the same write sequence, using the
                                // acceleration units for conversion in both directions.
                                Double dValue = _myMC.UnitsConverter.accelerationUserToNative(ProfileAcceleration, AccelerationUnits);
                                _profileAcceleration.Value = _dt.checkBoundaries(Math.Round(dValue), _profileAcceleration.DataType).ToString();
                            }
                            else
                                _profileAcceleration.Value = Math.Round(ProfileAcceleration).ToString();

                            MCObjectIOResult res = _myMC.writeMCObjectToNetworkConfirmed(_profileAcceleration);
                            UInt32 u32Res = _dt.getNumericValueU32(res.Object.SyncValue);
                            Double dRes = u32Res;
                            if (_units != null)
                            {
                                dRes = _myMC.UnitsConverter.accelerationNativeToUser(dRes, AccelerationUnits);
                            }
                            _settingsSynch.ProfileAcceleration = dRes;
                            OnPropertyChanged("ProfileAccelerationColor");
                            objList.Add(res);
                        }
                    }
                }

                // ProfileDeceleration
                infoParameter = changedValues.FirstOrDefault(value => value.Name == "Profile Deceleration");
                if (infoParameter != null)
                {
                    if (infoParameter.IsActive)
                    {
                        if (_profileDeceleration != null)
                        {
                            if (_units != null)
                            {
                                // Deceleration is converted with the acceleration units but
                                // checked against its own object's DataType.
                                Double dValue = _myMC.UnitsConverter.accelerationUserToNative(ProfileDeceleration, AccelerationUnits);
                                _profileDeceleration.Value = _dt.checkBoundaries(Math.Round(dValue), _profileDeceleration.DataType).ToString();
                            }
                            else
                                _profileDeceleration.Value = Math.Round(ProfileDeceleration).ToString();

                            MCObjectIOResult res = _myMC.writeMCObjectToNetworkConfirmed(_profileDeceleration);
                            UInt32 u32Res = _dt.getNumericValueU32(res.Object.SyncValue);
                            Double dRes = u32Res;
                            if (_units != null)
                            {
                                dRes = _myMC.UnitsConverter.accelerationNativeToUser(dRes, AccelerationUnits);
                            }
                            _settingsSynch.ProfileDeceleration = dRes;
                            OnPropertyChanged("ProfileDecelerationColor");
                            objList.Add(res);
                        }
                    }
                }

                // TorqueSlope
                infoParameter = changedValues.FirstOrDefault(value => value.Name == sCTorqueSlopeText);
                if (infoParameter != null)
                {
                    if (infoParameter.IsActive)
                    {
                        if (_torqueSlope != null)
                        {
                            Double dValue = TorqueSlope;
                            if (_units != null)
                            {
                                // Torque slope is converted with the torque unit, and its
                                // synchronised copy is rounded the same way as in GetParameters
                                // and OnClosedRead.
                                dValue = _myMC.UnitsConverter.torqueUserToNative(dValue, TorqueUnits);
                                _torqueSlope.Value = _dt.checkBoundaries(Math.Round(dValue), _torqueSlope.DataType).ToString();
                            }
                            else
                            {
                                _torqueSlope.Value = Math.Round(dValue).ToString();
                            }

                            MCObjectIOResult res = _myMC.writeMCObjectToNetworkConfirmed(_torqueSlope);
                            UInt32 u32Res = _dt.getNumericValueU32(res.Object.SyncValue);
                            Double dRes = u32Res;
                            if (_units != null)
                            {
                                dRes = _myMC.UnitsConverter.torqueNativeToUser(dRes, TorqueUnits);
                            }
                            _settingsSynch.TorqueSlope = Math.Round(dRes);
                            OnPropertyChanged("TorqueSlopeColor");
                            objList.Add(res);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // Write results gathered before any exception are reported as in OnClosedRead, but
            // through printWriteErrors.
            ObservableCollection<MCObject> objects = _myMC.getObjectsfromIOResult(objList);
            ObservableCollection<MCObjectErrorInfo> error = _myMC.getErrorsfromIOResult(objList);
            if (error.Count > 0)
                _myMC.printWriteErrors(error);
            _myMC.setControllerNetworkValues(objects);

            // The commit to permanent memory happens only when requested and only after the
            // writes, so it stores whatever the drive accepted. A commit failure shows its own
            // message instead of the exception text.
            if (save)
            {
                try
                {
                    // Se guardan los parámetros en la memoria permanente del control de movimiento
                    _myMC.CommitParameters();
                }
                catch (Exception)
                {
                    ShowError("Save Values", "Unable to Commit Parameters to Drive");
                }
            }
        }
        #endregion

        #region Metodos privados

        /// <summary>
        /// Recupera los valores iniciales de los parametros de configuracion del General y el software 
        /// </summary>
        private void GetParameters()
        {
            try
            {
                // Reloads this page's state from the controller's ConfigHelper. _units and _motor
                // must be set before any parameter setter runs, because _units chooses the
                // conversion path and TorqueUnits reads _motor.
                _settings = _myMC.ConfigHelper.ProfileSettings;
                _motor = _myMC.ConfigHelper.MotorSettings;
                _units = _myMC.ConfigHelper.UnitsSettings;

                // se recalcula la resolucion en caso de que se haya cambiado el motor o el feedback de posicion anteriormente
                _myMC.UnitsConverter.calculateResolution();

                // se comprueba si hay feedback de velocidad.
                if (!_myMC.ConfigHelper.FeedbacksSettings.IsVelocityFeedBackActive(_myMC))
                {
                    // Without velocity feedback, the velocity units are flagged as not derivable;
                    // the setter also registers that warning in ConfigHelper.
                    VelocityUnitsWarningVisibility = Visibility.Visible;
                }
                else
                {
                    VelocityUnitsWarningVisibility = Visibility.Collapsed;
                }

                // se comprueba si hay feedback de posicion.
                if (!_myMC.ConfigHelper.FeedbacksSettings.IsPositionFeedBackActive(_myMC))
                {
                    // The acceleration units warning follows the position feedback in the same
                    // way.
                    AccelerationUnitsWarningVisibility = Visibility.Visible;
                }
                else
                {
                    AccelerationUnitsWarningVisibility = Visibility.Collapsed;
                }

                // Each entry is looked up by index and sub-index. The four parameter objects are
                // checked for null below before use, and the limit objects are checked in the
                // warning getters.
                _profileVelocity = _myMC.getObjectByIndex("0x6081", "0x00");
                _profileAcceleration = _myMC.getObjectByIndex("0x6083", "0x00");
                _profileDeceleration = _myMC.getObjectByIndex("0x6084", "0x00");
                _torqueSlope = _myMC.getObjectByIndex("0x6087", "0x00");
                _MaxSpeedObject = _myMC.getObjectByIndex("0x6080", "0x00");
                _MaxProfVelocityObject = _myMC.getObjectByIndex("0x607f", "0x00");
                _MaxAccelerationObject = _myMC.getObjectByIndex("0x60c5", "0x00");
                _MaxDecelerationObject = _myMC.getObjectByIndex("0x60c6", "0x00");

                // Every parameter follows the same pattern. Value, converted to user units, goes
                // through the setter, which checks and announces it. SyncValue, converted the same
                // way, goes into _settingsSynch without notification, which UpdateParametersColor
                // covers at the end.
                if (_profileVelocity != null)
                {
                    UInt32 u32Valor = _dt.getNumericValueU32(_profileVelocity.Value);
                    Double dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.velocityNativeToUser(dTempVal, VelocityUnits);
                    }
                    ProfileVelocity = dTempVal;

                    u32Valor = _dt.getNumericValueU32(_profileVelocity.SyncValue);
                    dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.velocityNativeToUser(dTempVal, VelocityUnits);
                    }
                    _settingsSynch.ProfileVelocity = dTempVal;
                }
                if (_profileAcceleration != null)
                {
                    UInt32 u32Valor = _dt.getNumericValueU32(_profileAcceleration.Value);
                    Double dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.accelerationNativeToUser(dTempVal, AccelerationUnits);
                    }
                    ProfileAcceleration = dTempVal;

                    u32Valor = _dt.getNumericValueU32(_profileAcceleration.SyncValue);
                    dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.accelerationNativeToUser(dTempVal, AccelerationUnits);
                    }
                    _settingsSynch.ProfileAcceleration = dTempVal;
                }
                if (_profileDeceleration != null)
                {
                    UInt32 u32Valor = _dt.getNumericValueU32(_profileDeceleration.Value);
                    Double dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.accelerationNativeToUser(dTempVal, AccelerationUnits);
                    }
                    ProfileDeceleration = dTempVal;

                    u32Valor = _dt.getNumericValueU32(_profileDeceleration.SyncValue);
                    dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.accelerationNativeToUser(dTempVal, AccelerationUnits);
                    }
                    _settingsSynch.ProfileDeceleration = dTempVal;
                }
                if (_torqueSlope != null)
                {
                    UInt32 u32Valor = _dt.getNumericValueU32(_torqueSlope.Value);
                    Double dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.torqueNativeToUser(dTempVal, TorqueUnits);
                    }
                    // Torque slope is rounded in both copies, matching OnClosedRead and
                    // OnSaveValues.
                    TorqueSlope = Math.Round(dTempVal);

                    u32Valor = _dt.getNumericValueU32(_torqueSlope.SyncValue);
                    dTempVal = u32Valor;
                    if (_units != null)
                    {
                        dTempVal = _myMC.UnitsConverter.torqueNativeToUser(dTempVal, TorqueUnits);
                    }
                    _settingsSynch.TorqueSlope = Math.Round(dTempVal);
                }

                // Marked initialised only when every step above succeeded.
                _settings.Initialized = true;
            }
            catch (Exception exception)
            {
                ShowError("Error found", exception.Message);
            }

            // Runs even after an error, because the synchronised values were changed without any
            // colour notifications.
            UpdateParametersColor();
        }

        /// <summary>
        /// Salva los parametros de configuracion del General y el software 
        /// </summary>
        private void SaveParameters()
        {
            try
            {
                // Hands the edited profile back to ConfigHelper, then stores each edited value in
                // its dictionary object's Value in native units, rounded and checked as in
                // OnSaveValues. Nothing is sent over the network here; it only prepares the
                // objects' Value that GetParameters reads on the next visit.
                _myMC.ConfigHelper.ProfileSettings = _settings;

                if (_units != null)
                {
                    Double dValue = _myMC.UnitsConverter.velocityUserToNative(ProfileVelocity, VelocityUnits);
                    _profileVelocity.Value = _dt.checkBoundaries(Math.Round(dValue), _profileVelocity.DataType).ToString();
                }
                else
                    _profileVelocity.Value = Math.Round(ProfileVelocity).ToString();
                if (_units != null)
                {
                    Double dValue = _myMC.UnitsConverter.accelerationUserToNative(ProfileAcceleration, AccelerationUnits);
                    _profileAcceleration.Value = _dt.checkBoundaries(Math.Round(dValue), _profileAcceleration.DataType).ToString();
                }
                else
                    _profileAcceleration.Value = Math.Round(ProfileAcceleration).ToString();
                if (_units != null)
                {
                    Double dValue = _myMC.UnitsConverter.accelerationUserToNative(ProfileDeceleration, AccelerationUnits);
                    _profileDeceleration.Value = _dt.checkBoundaries(Math.Round(dValue), _profileDeceleration.DataType).ToString();
                }
                else
                    _profileDeceleration.Value = Math.Round(ProfileDeceleration).ToString();
                // Torque slope is converted with the torque unit when units are loaded; otherwise
                // it is only rounded.
                Double dTempVal = TorqueSlope;
                if (_units != null)
                {
                    dTempVal = _myMC.UnitsConverter.torqueUserToNative(dTempVal, TorqueUnits);
                    _torqueSlope.Value = _dt.checkBoundaries(Math.Round(dTempVal), _torqueSlope.DataType).ToString();
                }
                else
                {
                    dTempVal = TorqueSlope;
                    _torqueSlope.Value = Math.Round(dTempVal).ToString();
                }
            }
            catch (Exception exception)
            {
                ShowError("Error found", exception.Message);
            }
        }

        /// <summary>
        /// Actualiza el color de todos los campos de los parametros de configuracion del General y el software 
        /// </summary>
        private void UpdateParametersColor()
        {
            // Makes the view re-read all four colours after the synchronised values change without
            // notification.
            OnPropertyChanged("ProfileVelocityColor");
            OnPropertyChanged("ProfileAccelerationColor");
            OnPropertyChanged("ProfileDecelerationColor");
            OnPropertyChanged("TorqueSlopeColor");
        }

        /// <summary>
        /// Genera la lista de valores que se guardaran en el MC al pulsar SaveValues
        /// </summary>
        /// <param name="bOnlyChanged"></param>
        /// <returns></returns>
        private ObservableCollection<ValueInfo> CreateSavingValues(Boolean bOnlyChanged)
        {
            // Each ValueInfo carries the name, the synchronised value, the edited value, the unit
            // text and an in-sync flag. The values are formatted with Double.ToString in the
            // current culture. For example, a synchronised velocity of 100 and an edited 120 give
            // an entry with IsSync false.
            ObservableCollection<ValueInfo> result = new ObservableCollection<ValueInfo>();
            result.Add(new ValueInfo("Profile Velocity",
                                     _settingsSynch.ProfileVelocity.ToString(),
                                     _settings.ProfileVelocity.ToString(),
                                     VelocityUnits,
                                     (_settingsSynch.ProfileVelocity == _settings.ProfileVelocity)));
            result.Add(new ValueInfo("Profile Acceleration",
                                     _settingsSynch.ProfileAcceleration.ToString(),
                                     _settings.ProfileAcceleration.ToString(),
                                     AccelerationUnits,
                                     (_settingsSynch.ProfileAcceleration == _settings.ProfileAcceleration)));
            result.Add(new ValueInfo("Profile Deceleration",
                                     _settingsSynch.ProfileDeceleration.ToString(),
                                     _settings.ProfileDeceleration.ToString(),
                                     AccelerationUnits,
                                     (_settingsSynch.ProfileDeceleration == _settings.ProfileDeceleration)));
            // Uses the shared constant name so OnSaveValues finds this entry, and shows the slope
            // unit rather than the plain torque unit.
            result.Add(new ValueInfo(sCTorqueSlopeText,
                                     _settingsSynch.TorqueSlope.ToString(),
                                     _settings.TorqueSlope.ToString(),
                                     TorqueSlopeUnits,
                                     (_settingsSynch.TorqueSlope == _settings.TorqueSlope)));

            // With bOnlyChanged, only entries whose edited and synchronised values differ are
            // kept; if none differ, the returned list is empty.
            if (bOnlyChanged)
            {
                ObservableCollection<ValueInfo> changes = new ObservableCollection<ValueInfo>();
                foreach (ValueInfo info in result)
                {
                    if (!info.IsSync)
                        changes.Add(info);
                }
                result = changes;
            }

            return result;
        }

        /// <summary>
        /// Añade los botones de la toolbar para esta ventana
        /// </summary>
        private void addToolbarIcons()
        {
            ObservableCollection<IToolbarElement> toolbarItems;
            // Toolbar status updates are switched off while items are added and switched back on
            // at every exit, including the early return when the drive state cannot be read.
            Toolbar.Instance.UpdateStatusEnabled = false;

            // esto lo anado porque lo quito en la función removeToolbarIcons() al salir de esta ventana y al intentar entrar otra vez, no hay iconos que añadir
            _upperToolbarItems = Toolbar.Instance.UpperItems;

            if (_upperToolbarItems == null)
            {
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            }
            // A separate copy of the upper items is taken before this page adds anything.
            // removeToolbarIcons puts this copy back, which drops this page's upper buttons.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);
            toolbarItems = _upperToolbarItems;
            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
            {
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();
            }
            // With no controller, no buttons are added and the lower bar is left as it was.
            if (_myMC != null)
            {
                // icono Motion
                ToolbarButton toolButton1 = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null);
                // The four tool buttons are created with a null command.
                toolbarItems.Add(toolButton1);

                // icono Scope
                ToolbarButton toolButton2 = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null);
                toolbarItems.Add(toolButton2);

                // icono Composer
                ToolbarButton toolButton3 = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null);
                toolbarItems.Add(toolButton3);

                // icono Units Converter
                ToolbarButton toolButton4 = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null);
                toolbarItems.Add(toolButton4);

                // separador
                ToolbarSeparator toolbarSeparator1 = new ToolbarSeparator("ToolsSeparator");
                toolbarItems.Add(toolbarSeparator1);

                // boton enable y fault reset
                EStateMachineStatusManaged currentState = EStateMachineStatusManaged.Unknown;
                // If the drive state cannot be read, the method stops here. The tool buttons and
                // the first separator stay, but Enable, Fault Reset and the lower Save and Load
                // buttons are not added.
                try
                {
                    currentState = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                try
                {
                    ToolbarButton toolButton5 = new ToolbarButton("EnableButton", 
                                                                  ResourceTexts.EnableMotorText, 
                                                                  "../Resources/toolbar_enable.png", 
                                                                  ResourceTexts.EnableMotorDescriptionText, 
                                                                  this.ToolbarEnableCommand);
                    ToolbarButton toolButton6 = new ToolbarButton("FaultResetButton",
                                                                  "Fault Reset",
                                                                  "../Resources/toolbar_freset.png",
                                                                  "Execute Fault Reset",
                                                                  this.FaultResetCommand);

                    // When the drive is already operation-enabled, the Enable button is rebuilt
                    // with the Disable text and image so that OnToolbarEnable's text test picks
                    // the disable direction. In Fault only Fault Reset is usable, and in any other
                    // state only Enable is.
                    if (currentState == EStateMachineStatusManaged.OperationEnabled)
                    {
                        toolButton5 = new ToolbarButton("EnableButton",
                                                        ResourceTexts.DisableMotorText,
                                                        "../Resources/toolbar_disable.png",
                                                        ResourceTexts.DisableMotorDescriptionText,
                                                        this.ToolbarEnableCommand);
                        toolButton5.IsEnabled = true;
                        toolButton6.IsEnabled = false;
                    }
                    else if (currentState == EStateMachineStatusManaged.Fault)
                    {
                        toolButton5.IsEnabled = false;
                        toolButton6.IsEnabled = true;
                    }
                    else
                    {
                        toolButton5.IsEnabled = true;
                        toolButton6.IsEnabled = false;
                    }
                    toolbarItems.Add(toolButton5);
                    // separador
                    ToolbarSeparator toolbarSeparator2 = new ToolbarSeparator("EnableSeparator");
                    toolbarItems.Add(toolbarSeparator2);
                    toolbarItems.Add(toolButton6);
                    // separador
                    ToolbarSeparator toolbarSeparator4 = new ToolbarSeparator("FaultResetSeparator");
                    toolbarItems.Add(toolbarSeparator4);
                }
                catch (Exception)
                {
                }

                // boton save value
                ToolbarButton toolButton9 = new ToolbarButton("ProfileSaveButton",
                                                              "Download 'Profiler Parameters' Settings to Drive",
                                                              "../Resources/download.png",
                                                              "Save values to Drive",
                                                              this.ReviewValuesCommand);
                // boton load value
                ToolbarButton toolButton10 = new ToolbarButton("ProfileLoadButton",
                                                                "Upload 'Profiler Parameters' Settings from Drive",
                                                                "../Resources/upload.png",
                                                                "Load values from Drive",
                                                               this.ReadValuesCommand);
                // Load is added before Save. Load runs ReadValuesCommand, and Save opens the
                // review through ReviewValuesCommand rather than writing directly.
                _lowerToolbarItems.Add(toolButton10);
                _lowerToolbarItems.Add(toolButton9);

                // The lower list is assigned back to the toolbar and made visible;
                // removeToolbarIcons clears it and hides it again.
                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// _upperToolbarItems and _lowerToolbarItems refer to the toolbar's own collections when it
        /// has them. _upperToolbarItemsBak is the copy taken before this page added its buttons,
        /// used for restoring.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItems;
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        /// <summary>
        /// Elimina los botones de la toolbar de esta ventana
        /// </summary>
        private void removeToolbarIcons()
        {
            // The live upper collection is cleared before the backup is swapped in, so any other
            // holder of that collection also sees it emptied. The lower collection is cleared in
            // place and then hidden.
            Toolbar.Instance.UpdateStatusEnabled = false;

            // limpia todos los elementos superiores
            Toolbar.Instance.UpperItems.Clear();

            // restaura los elementos superiores con la copia existente
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;

            // limpia todos los elementos inferiores
            if (Toolbar.Instance.LowerItems != null)
                Toolbar.Instance.LowerItems.Clear();
            Toolbar.Instance.IsLowerVisible = false;

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        public void ShowError(String sHeader, String sMessage)
        {
            // Error dialogs are skipped once the connection is lost, so failures during a
            // disconnection produce no message.
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow w = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                w.Owner = Application.Current.MainWindow;
                w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // Modal, so the calling method resumes only after the user closes the error.
                w.ShowDialog();
            }
        }

        #endregion
    }
}
