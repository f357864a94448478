/*
 * The system limits page: maximum current (0x6073) and torque (0x6072), software position limits
 * (0x607D), maximum profile velocity (0x607F), acceleration (0x60C5) and deceleration (0x60C6).
 * The drive holds them in native units (thousandths of the rated current and torque, counts);
 * the page shows them in the drive's user units and warns where a limit can't be given in them
 * or exceeds the motor's maximum speed.
 */
using System.Windows;
using System.Windows.Media;
using MCManager.Models;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Each limit is held in _settings as a string in the drive's native unit, and every property
    /// converts it on the way in and out. With a drive attached the conversion goes through its
    /// UnitsConverter; without one the value passes through unchanged, so the page then shows raw
    /// native numbers.
    /// </summary>
    public class LimitsSettingsViewModel : SettingsPageViewModel
    {
        /// <summary>
        /// The same display-name constant is passed to AddValue, ValueColor and warning, which ties
        /// one registered value to its colour and its warning entry, so a name has to stay the same
        /// in all three places.
        /// </summary>
        private const string sCMaxCurrent = "Max current";
        private const string sCMinPositionLimit = "Min position limit";
        private const string sCMaxPositionLimit = "Max position limit";
        private const string sCMaxTorque = "Max torque";
        private const string sCMaxProfVelocity = "Max profile velocity";
        private const string sCMaxAcceleration = "Max acceleration";
        private const string sCMaxDeceleration = "Max deceleration";
        /// <summary>
        /// Passed to AddWarning as the page a warning belongs to.
        /// </summary>
        private const string sCPage = "LimitsSettings";

        /// <summary>
        /// Starts as an empty SettingsLimits so bindings read before CreateValues have an object to
        /// read; CreateValues replaces it with the object from ConfigHelper.LimitsSettings, and
        /// setters then write into that object.
        /// </summary>
        private SettingsLimits _settings;

        public LimitsSettingsViewModel()
        {
            _settings = new SettingsLimits();
        }

        #region Properties

        public string HeaderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, ResourceNames.LimitsImage, null); }
        }

        /// <summary>
        /// Maximum current in mA.
        /// </summary>
        public double MaxCurrent
        {
            // The drive stores thousandths of the rated current, so a stored 1500 means 1.5 times
            // the rated current; currentRatedToValue turns that into the mA shown here.
            get { return (_myMC != null) ? _myMC.UnitsConverter.currentRatedToValue(ToNumber(_settings.MaxCurrent)) : ToNumber(_settings.MaxCurrent); }
            set
            {
                // Converted back to thousandths of rated current and written as UNSIGNED16, the
                // size of 0x6073.
                _settings.MaxCurrent = FromNumber((_myMC != null) ? _myMC.UnitsConverter.currentValueToRated(value) : value, DataTypeValue.UNSIGNED16);
                OnValueEdited("MaxCurrent");
            }
        }

        public Brush MaxCurrentColor
        {
            get { return ValueColor(sCMaxCurrent); }
        }

        public double MinPositionLimit
        {
            get { return PositionToUser(_settings.MinPositionLimit); }
            // Position limits are written as INTEGER32 because they can be negative; the other
            // limits on this page are unsigned.
            set { _settings.MinPositionLimit = PositionToNative(value, DataTypeValue.INTEGER32); OnValueEdited("MinPositionLimit"); }
        }

        public Brush MinPositionLimitColor
        {
            get { return ValueColor(sCMinPositionLimit); }
        }

        public double MaxPositionLimit
        {
            get { return PositionToUser(_settings.MaxPositionLimit); }
            set { _settings.MaxPositionLimit = PositionToNative(value, DataTypeValue.INTEGER32); OnValueEdited("MaxPositionLimit"); }
        }

        public Brush MaxPositionLimitColor
        {
            get { return ValueColor(sCMaxPositionLimit); }
        }

        public double MaxTorque
        {
            // The user unit comes from TorqueUnits, so a linear motor shows a force and a rotary
            // motor shows a torque.
            get { return (_myMC != null) ? _myMC.UnitsConverter.torqueNativeToUser(ToNumber(_settings.MaxTorque), TorqueUnits) : ToNumber(_settings.MaxTorque); }
            set
            {
                _settings.MaxTorque = FromNumber((_myMC != null) ? _myMC.UnitsConverter.torqueUserToNative(value, TorqueUnits) : value, DataTypeValue.UNSIGNED16);
                OnValueEdited("MaxTorque");
            }
        }

        public Brush MaxTorqueColor
        {
            get { return ValueColor(sCMaxTorque); }
        }

        public double MaxProfVelocity
        {
            get { return VelocityToUser(_settings.MaxProfileVelocity); }
            set
            {
                // Written as UNSIGNED32 in native velocity units, the same units the warning check
                // compares against 0x6080.
                _settings.MaxProfileVelocity = VelocityToNative(value, DataTypeValue.UNSIGNED32);
                OnValueEdited("MaxProfVelocity");
                // The warning depends on this value, so it is notified here; its getter then runs
                // again and also adds or removes the drive's warning entry.
                OnPropertyChanged("MaxProfVelocityWarningVisible");
            }
        }

        public Brush MaxProfVelocityColor
        {
            get { return ValueColor(sCMaxProfVelocity); }
        }

        public double MaxAcceleration
        {
            get { return accelerationToUser(_settings.MaxAcceleration); }
            set { _settings.MaxAcceleration = accelerationToNative(value); OnValueEdited("MaxAcceleration"); }
        }

        public Brush MaxAccelerationColor
        {
            get { return ValueColor(sCMaxAcceleration); }
        }

        public double MaxDeceleration
        {
            get { return accelerationToUser(_settings.MaxDeceleration); }
            set { _settings.MaxDeceleration = accelerationToNative(value); OnValueEdited("MaxDeceleration"); }
        }

        public Brush MaxDecelerationColor
        {
            get { return ValueColor(sCMaxDeceleration); }
        }

        public string AccelerationUnits
        {
            // Without a drive this is empty, and acceleration values are then shown without a unit
            // label.
            get { return (_myMC != null) ? _myMC.ConfigHelper.UnitsSettings.AccelerationUnit : ""; }
        }

        public string TorqueUnits
        {
            get
            {
                if (_myMC == null)
                {
                    return "";
                }
                // Reads the motor type from the drive's motor settings and picks the linear force
                // unit for a linear motor, otherwise the rotary torque unit.
                SettingsMotor motor = _myMC.ConfigHelper.MotorSettings;
                return motor.isLinear(motor.MotorType) ? _myMC.ConfigHelper.UnitsSettings.LinearForceUnit : _myMC.ConfigHelper.UnitsSettings.RotaryTorqueUnit;
            }
        }

        #endregion

        #region Warnings

        public string MaxCurrentWarningMessage
        {
            get { return "Motor rated current is not set: the maximum current is in thousandths of it"; }
        }

        /// <summary>
        /// Visible while the motor's rated current (0x6075) is not set.
        /// </summary>
        public Visibility MaxCurrentWarningVisible
        {
            // Shown only when 0x6075 exists with a value of zero or less; a missing object counts
            // as set. Each read of this getter also updates the drive's warnings list through
            // warning.
            get { return warning(sCMaxCurrent, MaxCurrentWarningMessage, !isMotorValueSet("0x6075")); }
        }

        public string MaxTorqueWarningMessage
        {
            get { return "Motor rated torque is not set: the maximum torque is in thousandths of it"; }
        }

        /// <summary>
        /// Visible while the motor's rated torque (0x6076) is not set.
        /// </summary>
        public Visibility MaxTorqueWarningVisible
        {
            get { return warning(sCMaxTorque, MaxTorqueWarningMessage, !isMotorValueSet("0x6076")); }
        }

        public string MaxProfVelocityWarningMessage
        {
            get { return "Max profile velocity exceeds the max motor speed"; }
        }

        /// <summary>
        /// Visible when the maximum profile velocity exceeds the motor's maximum speed (0x6080).
        /// </summary>
        public Visibility MaxProfVelocityWarningVisible
        {
            get
            {
                // Without a drive, or when 0x6080 isn't found, maxSpeed is null and no warning is
                // shown.
                MCObject maxSpeed = (_myMC != null) ? _myMC.getObjectByIndex("0x6080", "0x00") : null;
                // Both values are native velocity numbers, so they are compared without
                // conversion. A max speed of zero counts as unset. For example, a max speed of
                // 3000 with a profile velocity of 3500 shows the warning, while a max speed of 0
                // never does.
                bool exceeds = (maxSpeed != null) && (ToNumber(maxSpeed.Value) > 0) && (ToNumber(_settings.MaxProfileVelocity) > ToNumber(maxSpeed.Value));
                return warning(sCMaxProfVelocity, MaxProfVelocityWarningMessage, exceeds);
            }
        }

        public string AccelerationUnitsWarningMessage
        {
            get { return "Acceleration units cannot be estimated from Feedback"; }
        }

        /// <summary>
        /// Follows the base page's position-units warning, so this warning shows exactly when that
        /// one does.
        /// </summary>
        public Visibility AccelerationUnitsWarningVisibility
        {
            get { return PositionUnitsWarningVisibility; }
        }

        #endregion

        protected override string PageTitle
        {
            get { return "System Limits"; }
        }

        /// <summary>
        /// Uses _myMC without a null check, so it must only run with a drive attached.
        /// </summary>
        protected override void CreateValues()
        {
            _settings = _myMC.ConfigHelper.LimitsSettings;
            // Runs before any value is registered, because the formatters below convert through
            // this same UnitsConverter. The unit labels passed to AddValue are read once, at
            // registration.
            _myMC.UnitsConverter.calculateResolution();
            // Each call passes the display name, object index, subindex, unit label, a getter and
            // a setter on _settings, and a formatter that turns a raw native string into user-unit
            // text.
            AddValue(sCMaxCurrent, "0x6073", "0x00", "mA", () => _settings.MaxCurrent, v => _settings.MaxCurrent = v, v => _myMC.UnitsConverter.currentRatedToValue(ToNumber(v)).ToString());
            // Subindices 1 and 2 of 0x607D hold the minimum and maximum position limits.
            AddValue(sCMinPositionLimit, "0x607D", "0x01", PositionUnits, () => _settings.MinPositionLimit, v => _settings.MinPositionLimit = v, v => PositionToUser(v).ToString());
            AddValue(sCMaxPositionLimit, "0x607D", "0x02", PositionUnits, () => _settings.MaxPositionLimit, v => _settings.MaxPositionLimit = v, v => PositionToUser(v).ToString());
            AddValue(sCMaxTorque, "0x6072", "0x00", TorqueUnits, () => _settings.MaxTorque, v => _settings.MaxTorque = v, v => _myMC.UnitsConverter.torqueNativeToUser(ToNumber(v), TorqueUnits).ToString());
            AddValue(sCMaxProfVelocity, "0x607F", "0x00", VelocityUnits, () => _settings.MaxProfileVelocity, v => _settings.MaxProfileVelocity = v, v => VelocityToUser(v).ToString());
            AddValue(sCMaxAcceleration, "0x60C5", "0x00", AccelerationUnits, () => _settings.MaxAcceleration, v => _settings.MaxAcceleration = v, v => accelerationToUser(v).ToString());
            AddValue(sCMaxDeceleration, "0x60C6", "0x00", AccelerationUnits, () => _settings.MaxDeceleration, v => _settings.MaxDeceleration = v, v => accelerationToUser(v).ToString());
        }

        private double accelerationToUser(string value)
        {
            return (_myMC != null) ? _myMC.UnitsConverter.accelerationNativeToUser(ToNumber(value), AccelerationUnits) : ToNumber(value);
        }

        private string accelerationToNative(double value)
        {
            // Both 0x60C5 and 0x60C6 are written as UNSIGNED32.
            return FromNumber((_myMC != null) ? _myMC.UnitsConverter.accelerationUserToNative(value, AccelerationUnits) : value, DataTypeValue.UNSIGNED32);
        }

        private bool isMotorValueSet(string index)
        {
            MCObject obj = (_myMC != null) ? _myMC.getObjectByIndex(index, "0x00") : null;
            // Returns true when the object is missing or positive, so only an existing object
            // holding zero or less counts as unset. Without a drive this returns true, and the
            // rated-value warnings stay hidden.
            return (obj == null) || (ToNumber(obj.Value) > 0);
        }

        /// <summary>
        /// The warning's visibility; the drive's warnings list follows it.
        /// </summary>
        private Visibility warning(string name, string message, bool visible)
        {
            // Without a drive, only the visibility is returned and nothing is recorded. With one,
            // every read of a warning getter adds or removes the entry, so the list changes only
            // when a binding reads the getter again.
            if (_myMC != null)
            {
                if (visible)
                {
                    _myMC.ConfigHelper.AddWarning(name, message, sCPage);
                }
                else
                {
                    _myMC.ConfigHelper.RemoveWarning(name, message);
                }
            }
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
