/*
 * Holds the editable state behind the motion setup window and exposes it to WPF bindings as
 * properties that raise change notification. Control-loop gains are stored as text next to a
 * last-synchronized copy, and a matching brush property tells whether the two differ. Numeric
 * motion, test-move and homing values go from user units to native units through
 * _myMC.UnitsConverter, pass through _dt.checkBoundaries, and come back to user units; when _units
 * is null they are treated as native and only bounds-checked. Warning visibility getters read the
 * drive's limit objects again on every read and compare against the current value. Paired
 * radio-style flags are kept opposite to each other, and each setter raises change for every
 * property whose getter reads the field it changed.
 */
using MCManager;
using MCManager.Models;
using MCManager.Models.Enums;
using MCTools.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using COMMNETAPI;
namespace MCTools.ViewModels
{
    public partial class MotionWindowViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        //Brush properties
        public Brush PositionIntegralLimitColor
        {
            // Compares the edited text with the last synchronized text by ordinal string equality
            // and returns _modified when they differ, _base otherwise. No number parsing happens,
            // so "1.0" against a synchronized "1" still shows as modified. Every ...Color property
            // below uses this same rule.
            get
            {
                if (_sPositionIntegralLimit != _sPositionIntegralLimitSynched)
                {
                    return _modified;
                }
                else
                    return _base;
            }
        }

        /// <summary>
        /// Keeps the gain as the exact text the user entered, so the colour comparison sees
        /// formatting differences as well as value changes.
        /// </summary>
        public string VelocityProportionalGain
        {
            get
            {
                return _sVelocityProportionalGain;
            }
            set
            {
                _sVelocityProportionalGain = value;
                // Both notifications are needed: the brush property has no setter of its own.
                // Without the second call the highlight would keep its old colour until something
                // else refreshed it.
                OnPropertyChanged("VelocityProportionalGain");
                OnPropertyChanged("VelocityProportionalGainColor");
            }
        }
        /// <summary>
        /// Returns to the base brush only when the text is set back to exactly the synchronized
        /// string.
        /// </summary>
        public Brush VelocityProportionalGainColor
        {
            get
            {
                if (_sVelocityProportionalGain != _sVelocityProportionalGainSynched)
                {
                    return _modified;
                }
                else
                    return _base;
            }
        }

        /// <summary>
        /// Follows the same text-plus-colour pattern as the proportional gain.
        /// </summary>
        public string VelocityIntegralGain
        {
            get
            {
                return _sVelocityIntegralGain;
            }
            set
            {
                _sVelocityIntegralGain = value;
                OnPropertyChanged("VelocityIntegralGain");
                OnPropertyChanged("VelocityIntegralGainColor");
            }
        }
        public Brush VelocityIntegralGainColor
        {
            get
            {
                // Compares against _sVelocityIntegralGainSynched, so the highlight shows a pending
                // edit until that synchronized copy is updated to match.
                if (_sVelocityIntegralGain != _sVelocityIntegralGainSynched)
                {
                    return _modified;
                }
                else
                    return _base;
            }
        }

        /// <summary>
        /// Derivative gain text; raises its own name and its Color twin so the highlight tracks
        /// every committed edit.
        /// </summary>
        public string VelocityDerivativeGain
        {
            get
            {
                return _sVelocityDerivativeGain;
            }
            set
            {
                _sVelocityDerivativeGain = value;
                OnPropertyChanged("VelocityDerivativeGain");
                OnPropertyChanged("VelocityDerivativeGainColor");
            }
        }
        public Brush VelocityDerivativeGainColor
        {
            get
            {
                if (_sVelocityDerivativeGain != _sVelocityDerivativeGainSynched)
                {
                    return _modified;
                }
                else
                    return _base;
            }
        }

        /// <summary>
        /// Text for the anti-windup integral gain, again paired with a colour property for the
        /// modified highlight.
        /// </summary>
        public string VelocityIntegralAWGain
        {
            get
            {
                return _sVelocityIntegralAWGain;
            }
            set
            {
                _sVelocityIntegralAWGain = value;
                OnPropertyChanged("VelocityIntegralAWGain");
                OnPropertyChanged("VelocityIntegralAWGainColor");
            }
        }
        public Brush VelocityIntegralAWGainColor
        {
            get
            {
                if (_sVelocityIntegralAWGain != _sVelocityIntegralAWGainSynched)
                {
                    return _modified;
                }
                else
                    return _base;
            }
        }

        /// <summary>
        /// Acceleration feed-forward gain text, following the same pattern.
        /// </summary>
        public string VelocityAccelerationFFGain
        {
            get
            {
                return _sVelocityAccelerationFFGain;
            }
            set
            {
                _sVelocityAccelerationFFGain = value;
                OnPropertyChanged("VelocityAccelerationFFGain");
                OnPropertyChanged("VelocityAccelerationFFGainColor");
            }
        }
        public Brush VelocityAccelerationFFGainColor
        {
            get
            {
                if (_sVelocityAccelerationFFGain != _sVelocityAccelerationFFGainSynched)
                {
                    return _modified;
                }
                else
                    return _base;
            }
        }

        /// <summary>
        /// Velocity integral limit text, highlighted against its synchronized copy like the gains
        /// above.
        /// </summary>
        public string VelocityIntegralLimit
        {
            get
            {
                return _sVelocityIntegralLimit;
            }
            set
            {
                _sVelocityIntegralLimit = value;
                OnPropertyChanged("VelocityIntegralLimit");
                OnPropertyChanged("VelocityIntegralLimitColor");
            }
        }
        public Brush VelocityIntegralLimitColor
        {
            get
            {
                if (_sVelocityIntegralLimit != _sVelocityIntegralLimitSynched)
                {
                    return _modified;
                }
                else
                    return _base;
            }
        }

        //Velocity Low Pass Filter:
        public string VelocityCutOffFrequency
        {
            // Cut-off frequency is kept as text and highlighted against its synchronized copy like
            // the gains.
            get
            {
                return _sVelocityCutOffFrequency;
            }
            set
            {
                _sVelocityCutOffFrequency = value;
                OnPropertyChanged("VelocityCutOffFrequency");
                OnPropertyChanged("VelocityCutOffFrequencyColor");
            }
        }
        public Brush VelocityCutOffFrequencyColor
        {
            get
            {
                if (_sVelocityCutOffFrequency != _sVelocityCutOffFrequencySynched)
                {
                    return _modified;
                }
                else
                    return _base;
            }
        }

        /// <summary>
        /// Unlike the neighbouring text fields, this flag has no synchronized copy and no colour
        /// property, so toggling it never shows the modified highlight.
        /// </summary>
        public bool VelocityFilterEnabled
        {
            get
            {
                return _bVelocityFilterEnabled;
            }
            set
            {
                _bVelocityFilterEnabled = value;
                OnPropertyChanged("VelocityFilterEnabled");
            }
        }

        /// <summary>
        /// Torque loop gains use the same text and synchronized-copy scheme as the velocity loop.
        /// </summary>
        public string TorqueProportionalGain
        {
            get
            {
                return _sTorqueProportionalGain;
            }
            set
            {
                _sTorqueProportionalGain = value;
                OnPropertyChanged("TorqueProportionalGain");
                OnPropertyChanged("TorqueProportionalGainColor");
            }
        }
        public Brush TorqueProportionalGainColor
        {
            get
            {
                if (_sTorqueProportionalGain != _sTorqueProportionalGainSynched)
                {
                    return _modified;
                }
                else
                    return _base;
            }
        }

        /// <summary>
        /// Torque integral gain text; its Color twin compares against _sTorqueIntegralGainSynched.
        /// </summary>
        public string TorqueIntegralGain
        {
            get
            {
                return _sTorqueIntegralGain;
            }
            set
            {
                _sTorqueIntegralGain = value;
                OnPropertyChanged("TorqueIntegralGain");
                OnPropertyChanged("TorqueIntegralGainColor");
            }
        }
        public Brush TorqueIntegralGainColor
        {
            get
            {
                if (_sTorqueIntegralGain != _sTorqueIntegralGainSynched)
                {
                    return _modified;
                }
                else
                    return _base;
            }
        }

        /// <summary>
        /// Torque constant scaling text, also paired with a colour property.
        /// </summary>
        public string TorqueConstantScaling
        {
            get
            {
                return _sTorqueConstantScaling;
            }
            set
            {
                _sTorqueConstantScaling = value;
                OnPropertyChanged("TorqueConstantScaling");
                OnPropertyChanged("TorqueConstantScalingColor");
            }
        }
        public Brush TorqueConstantScalingColor
        {
            get
            {
                if (_sTorqueConstantScaling != _sTorqueConstantScalingSynched)
                {
                    return _modified;
                }
                else
                    return _base;
            }
        }

        // Get Set Properties:
        public double ProfileVelocity
        {
            // Holds the profile velocity in user units when _units is set, otherwise in native
            // units.
            get
            {
                return _dProfileVelocity;
            }
            set
            {
                // The typed value v is converted with n = velocityUserToNative(v), passed through
                // b = checkBoundaries(n, mcObj_profileVelocity.DataType), and stored as
                // velocityNativeToUser(b). The stored figure is whatever survives this round trip,
                // so it can differ from what was typed, and the raised change lets the editor show
                // the stored figure.
                if (_units != null)
                {
                    double localValue = value;
                    double nativeValue = _myMC.UnitsConverter.velocityUserToNative(localValue, VelocityUnits);
                    localValue = _dt.checkBoundaries(nativeValue, mcObj_profileVelocity.DataType);
                    _dProfileVelocity = _myMC.UnitsConverter.velocityNativeToUser(localValue, VelocityUnits);
                }
                else
                {
                    // Without a units object the entered value is already native, so only the
                    // bounds check for the drive object's data type applies.
                    double nativevalue = value;
                    _dProfileVelocity = _dt.checkBoundaries(nativevalue, mcObj_profileVelocity.DataType);
                }

                OnPropertyChanged("ProfileVelocity");
                // The warning getter reads ProfileVelocity, so it has to be told to re-evaluate
                // after each change.
                OnPropertyChanged("ProfileVelocityWarningVisibility");
            }
        }

        public Visibility ProfileVelocityWarningVisibility
        {
            get
            {
                // The getter also writes _dMaxVelocityLimit as a side effect, so that field always
                // holds the limit from the most recent read.
                try
                {
                    // If _MaxSpeedObject is null, _dMaxVelocityLimit keeps whatever it held from
                    // an earlier read, or zero if it was never set.
                    if (_MaxSpeedObject != null)
                    {
                        uint nativeValue = _dt.getNumericValueU32(_MaxSpeedObject.Value);
                        if (_units != null)
                        {
                            _dMaxVelocityLimit = _myMC.UnitsConverter.velocityNativeToUser((double)nativeValue, VelocityUnits);
                        }
                        else
                        {
                            _dMaxVelocityLimit = nativeValue;
                        }
                    }

                    // The effective limit is the smaller magnitude of the maximum speed and the
                    // maximum profile velocity. Example: max speed 3000 and max profile velocity
                    // 2000 give a limit of 2000, so a profile velocity of 2500 shows the warning.
                    if (_MaxProfVelocityObject != null)
                    {
                        uint nativeValue = _dt.getNumericValueU32(_MaxProfVelocityObject.Value);
                        if (_units != null)
                        {
                            double userValue = _myMC.UnitsConverter.velocityNativeToUser((double)nativeValue, VelocityUnits);
                            if (Math.Abs(userValue) < Math.Abs(_dMaxVelocityLimit))
                                _dMaxVelocityLimit = userValue;
                        }
                        else
                        {
                            if (Math.Abs(nativeValue) < Math.Abs(_dMaxVelocityLimit))
                                _dMaxVelocityLimit = nativeValue;
                        }
                    }


                    // Magnitudes are compared, so direction does not matter: -2500 against a limit
                    // of 2000 is also out of limits. A value exactly equal to the limit stays
                    // hidden.
                    if (Math.Abs(ProfileVelocity) > Math.Abs(_dMaxVelocityLimit))
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Hidden;
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading or converting the limit objects shows the warning
                    // instead of hiding it.
                    return Visibility.Visible;
                }
            }
        }

        public string ProfileVelocityWarningMessage
        {
            get
            {
                // The text is the same whichever of the two velocity limits was exceeded.
                return "Velocity is out of limits. Check System Limits setting.";
            }
        }

        /// <summary>
        /// Same user-to-native-and-back path as ProfileVelocity, using the acceleration converter
        /// and mcObj_profileAcceleration's data type.
        /// </summary>
        public double ProfileAcceleration
        {
            get
            {
                return _dProfileAcceleration;
            }
            set
            {
                if (_units != null)
                {
                    double localValue = value;
                    double nativeValue = _myMC.UnitsConverter.accelerationUserToNative(localValue, AccelerationUnits);
                    localValue = _dt.checkBoundaries(nativeValue, mcObj_profileAcceleration.DataType);
                    _dProfileAcceleration = _myMC.UnitsConverter.accelerationNativeToUser(localValue, AccelerationUnits);
                }
                else
                {
                    double nativevalue = value;
                    _dProfileAcceleration = _dt.checkBoundaries(nativevalue, mcObj_profileAcceleration.DataType);
                }

                OnPropertyChanged("ProfileAcceleration");
                OnPropertyChanged("ProfileAccelerationWarningVisibility");
            }
        }

        /// <summary>
        /// Only one limit object applies here, unlike velocity, which also considers a
        /// profile-specific maximum.
        /// </summary>
        public Visibility ProfileAccelerationWarningVisibility
        {
            get
            {
                try
                {
                    if (_MaxAccelerationObject != null)
                    {
                        uint nativeValue = _dt.getNumericValueU32(_MaxAccelerationObject.Value);
                        if (_units != null)
                        {
                            _dMaxAccelerationLimit = _myMC.UnitsConverter.accelerationNativeToUser((double)nativeValue, AccelerationUnits);
                        }
                        else
                        {
                            _dMaxAccelerationLimit = nativeValue;
                        }
                    }
                    // Compared in the same units as ProfileAcceleration, because the limit was
                    // converted with the same AccelerationUnits just above.
                    if (Math.Abs(ProfileAcceleration) > Math.Abs(_dMaxAccelerationLimit))
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Hidden;
                    }
                }
                catch (Exception)
                {
                    // A failed read of the limit makes the warning visible.
                    return Visibility.Visible;
                }
            }
        }

        public string ProfileAccelerationWarningMessage
        {
            get
            {
                return "Acceleration is out of limits. Check System Limits setting.";
            }
        }

        /// <summary>
        /// Deceleration shares the acceleration units but is bounds-checked against its own drive
        /// object, mcObj_profileDeceleration.
        /// </summary>
        public double ProfileDeceleration
        {
            get
            {
                return _dProfileDeceleration;
            }
            set
            {
                if (_units != null)
                {
                    double localValue = value;
                    double nativeValue = _myMC.UnitsConverter.accelerationUserToNative(localValue, AccelerationUnits);
                    localValue = _dt.checkBoundaries(nativeValue, mcObj_profileDeceleration.DataType);
                    _dProfileDeceleration = _myMC.UnitsConverter.accelerationNativeToUser(localValue, AccelerationUnits);
                }
                else
                {
                    double nativevalue = value;
                    _dProfileDeceleration = _dt.checkBoundaries(nativevalue, mcObj_profileDeceleration.DataType);
                }

                OnPropertyChanged("ProfileDeceleration");
                OnPropertyChanged("ProfileDecelerationWarningVisibility");
            }
        }

        /// <summary>
        /// Checked only against _MaxDecelerationObject, independently of the acceleration limit.
        /// </summary>
        public Visibility ProfileDecelerationWarningVisibility
        {
            get
            {
                try
                {
                    if (_MaxDecelerationObject != null)
                    {
                        uint nativeValue = _dt.getNumericValueU32(_MaxDecelerationObject.Value);

                        if (_units != null)
                        {
                            _dMaxDecelerationLimit = _myMC.UnitsConverter.accelerationNativeToUser((double)nativeValue, AccelerationUnits);
                        }
                        else
                        {
                            _dMaxDecelerationLimit = nativeValue;
                        }
                    }
                    if (Math.Abs(ProfileDeceleration) > Math.Abs(_dMaxDecelerationLimit))
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Hidden;
                    }
                }
                catch (Exception)
                {
                    return Visibility.Visible;
                }
            }
        }

        public string ProfileDecelerationWarningMessage
        {
            get
            {
                return "Deceleration is out of limits. Check System Limits setting.";
            }
        }

        /// <summary>
        /// Converted with the torque converter. No warning property depends on it, so only its own
        /// name is raised.
        /// </summary>
        public double TorqueSlope
        {
            get
            {
                return _dTorqueSlope;
            }
            set
            {
                if (_units != null)
                {
                    double localValue = value;
                    double nativeValue = _myMC.UnitsConverter.torqueUserToNative(localValue, TorqueUnits);
                    localValue = _dt.checkBoundaries(nativeValue, mcObj_torqueSlope.DataType);
                    _dTorqueSlope = _myMC.UnitsConverter.torqueNativeToUser(localValue, TorqueUnits);
                }
                else
                {
                    double nativevalue = value;
                    _dTorqueSlope = _dt.checkBoundaries(nativevalue, mcObj_torqueSlope.DataType);
                }

                OnPropertyChanged("TorqueSlope");

            }
        }

        /// <summary>
        /// Picks the label from the configured motor type: DCSM and the linear types get "Force
        /// slope:", and every other value, including ones not listed, falls back to "Torque
        /// slope:".
        /// </summary>
        public string TorqueSlopeText
        {
            get
            {
                switch (_myMC.ConfigHelper.MotorSettings.MotorType)
                {
                    case (MCManager.Models.Enums.MotorTypes.DCBrushed):
                    case (MCManager.Models.Enums.MotorTypes.RotaryBrushlessAC):
                    case (MCManager.Models.Enums.MotorTypes.SquirrelCageInduction):
                    case (MCManager.Models.Enums.MotorTypes.Stepper):
                    case (MCManager.Models.Enums.MotorTypes.RotaryBrushlessDC):
                        return "Torque slope:";
                    case (MCManager.Models.Enums.MotorTypes.LinearBrushlessDC):
                    case (MCManager.Models.Enums.MotorTypes.LinearDCBrushed):
                    case (MCManager.Models.Enums.MotorTypes.LinearBrushlessAC):
                    case (MCManager.Models.Enums.MotorTypes.LinearVoiceCoil):
                        return "Force slope:";
                    default:
                        return "Torque slope:";
                }
            }
        }

        /// <summary>
        /// Bounds-checked against the signed 64-bit range in native units rather than a drive
        /// object's own type. No warning reads it, so only its own name is raised.
        /// </summary>
        public double InitialPosition
        {
            get
            {
                return _dInitialPosition;
            }
            set
            {
                if (_units != null)
                {
                    double localValue = value;
                    double nativeValue = _myMC.UnitsConverter.positionUserToNative(localValue, PositionUnits);
                    localValue = _dt.checkBoundaries(nativeValue, DataTypeValue.INTEGER64);
                    _dInitialPosition = _myMC.UnitsConverter.positionNativeToUser(localValue, PositionUnits);
                }
                else
                {
                    double nativevalue = value;
                    _dInitialPosition = _dt.checkBoundaries(nativevalue, DataTypeValue.INTEGER64);
                }

                OnPropertyChanged("InitialPosition");
            }
        }

        /// <summary>
        /// Same int64 bounds as InitialPosition, but it also refreshes the position warning, which
        /// reads this value.
        /// </summary>
        public double TargetPosition
        {
            get
            {
                return _dTargetPosition;
            }
            set
            {
                if (_units != null)
                {
                    double localValue = value;
                    double nativeValue = _myMC.UnitsConverter.positionUserToNative(localValue, PositionUnits);
                    localValue = _dt.checkBoundaries(nativeValue, DataTypeValue.INTEGER64);
                    _dTargetPosition = _myMC.UnitsConverter.positionNativeToUser(localValue, PositionUnits);
                }
                else
                {
                    double nativevalue = value;
                    _dTargetPosition = _dt.checkBoundaries(nativevalue, DataTypeValue.INTEGER64);
                }

                OnPropertyChanged("TargetPosition");
                OnPropertyChanged("TargetPositionWarningVisibility");
            }
        }


        /// <summary>
        /// Reads the software position limits as signed 32-bit native values and converts them to
        /// user units when _units is set. When a limit object is null, the cached
        /// _dMinPositionLimit or _dMaxPositionLimit from an earlier read is used.
        /// </summary>
        public Visibility TargetPositionWarningVisibility
        {
            get
            {
                try
                {
                    if (_MaxPositionObject != null)
                    {
                        int userValue = _dt.getNumericValue32(_MaxPositionObject.Value);
                        if (_units != null)
                        {
                            _dMaxPositionLimit = _myMC.UnitsConverter.positionNativeToUser((double)userValue, PositionUnits);
                        }
                        else
                        {
                            _dMaxPositionLimit = userValue;
                        }

                    }
                    if (_MinPositionObject != null)
                    {
                        int userValue = _dt.getNumericValue32(_MinPositionObject.Value);
                        if (_units != null)
                        {
                            _dMinPositionLimit = _myMC.UnitsConverter.positionNativeToUser((double)userValue, PositionUnits);
                        }
                        else
                        {
                            _dMinPositionLimit = userValue;
                        }
                    }

                    double targetPositionInAbsolute = TargetPosition;
                    // In relative mode the target is an offset, so it is turned into an absolute
                    // position by adding _dActualPosition. Example: actual 1000, relative target
                    // 500 and max limit 1200 give an absolute 1500, and the warning shows.
                    if (_isRelativePosition)
                    {
                        targetPositionInAbsolute = _dActualPosition + _dTargetPosition;
                    }

                    // Only positions strictly outside the range warn; a target exactly on a limit
                    // stays hidden.
                    if (targetPositionInAbsolute < _dMinPositionLimit || targetPositionInAbsolute > _dMaxPositionLimit)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Hidden;
                    }

                }
                catch (Exception)
                {
                    // A failed read of either limit object makes the warning visible.
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Bounds-checked against the int64 range in native units. No velocity warning is tied to
        /// the test target.
        /// </summary>
        public double TargetVelocity
        {
            get
            {
                return _dTargetVelocity;

            }
            set
            {
                if (_units != null)
                {
                    double localValue = value;
                    double nativeValue = _myMC.UnitsConverter.velocityUserToNative(localValue, VelocityUnits);

                    localValue = _dt.checkBoundaries(nativeValue, DataTypeValue.INTEGER64);
                    _dTargetVelocity = _myMC.UnitsConverter.velocityNativeToUser(localValue, VelocityUnits);
                }
                else
                {
                    double nativevalue = value;
                    _dTargetVelocity = _dt.checkBoundaries(nativevalue, DataTypeValue.INTEGER64);
                }

                OnPropertyChanged("TargetVelocity");

            }
        }


        /// <summary>
        /// Bounds-checked against the signed 32-bit range in native torque units.
        /// </summary>
        public double TargetTorque
        {
            get
            {
                return _dTargetTorque;
            }
            set
            {
                if (_units != null)
                {
                    double localValue = value;
                    double nativeValue = _myMC.UnitsConverter.torqueUserToNative(localValue, TorqueUnits);
                    localValue = _dt.checkBoundaries(nativeValue, DataTypeValue.INTEGER32);
                    _dTargetTorque = _myMC.UnitsConverter.torqueNativeToUser(localValue, TorqueUnits);
                }
                else
                {
                    double nativevalue = value;
                    _dTargetTorque = _dt.checkBoundaries(nativevalue, DataTypeValue.INTEGER32);
                }

                OnPropertyChanged("TargetTorque");
            }
        }

        public string TargetTorqueText
        {
            get
            {
                // Uses the same motor-type mapping as TorqueSlopeText, so the two labels always
                // agree on "torque" versus "force".
                switch (_myMC.ConfigHelper.MotorSettings.MotorType)
                {
                    case (MCManager.Models.Enums.MotorTypes.DCBrushed):
                    case (MCManager.Models.Enums.MotorTypes.RotaryBrushlessAC):
                    case (MCManager.Models.Enums.MotorTypes.SquirrelCageInduction):
                    case (MCManager.Models.Enums.MotorTypes.Stepper):
                    case (MCManager.Models.Enums.MotorTypes.RotaryBrushlessDC):
                        return "Target torque:";
                    case (MCManager.Models.Enums.MotorTypes.LinearBrushlessDC):
                    case (MCManager.Models.Enums.MotorTypes.LinearDCBrushed):
                    case (MCManager.Models.Enums.MotorTypes.LinearBrushlessAC):
                    case (MCManager.Models.Enums.MotorTypes.LinearVoiceCoil):
                        return "Target force:";
                    default:
                        return "Target torque:";
                }
            }

        }

        /// <summary>
        /// Together with IsCustomPosInitial this forms a pair that is always opposite. Each setter
        /// writes both fields and raises both names, so both bound radio buttons refresh.
        /// </summary>
        public bool IsCurrentPosInitial
        {
            get
            {
                return _bIsCurrentPosInitial;
            }
            set
            {
                _bIsCurrentPosInitial = value;

                if (value == true)
                    _bIsCustomPosInitial = false;
                else
                    _bIsCustomPosInitial = true;

                OnPropertyChanged("IsCurrentPosInitial");
                OnPropertyChanged("IsCustomPosInitial");

            }
        }

        /// <summary>
        /// Setting this to false makes IsCurrentPosInitial true, and the other way round.
        /// </summary>
        public bool IsCustomPosInitial
        {
            get
            {
                return _bIsCustomPosInitial;
            }
            set
            {
                _bIsCustomPosInitial = value;

                if (value == true)
                    _bIsCurrentPosInitial = false;
                else
                    _bIsCurrentPosInitial = true;

                OnPropertyChanged("IsCustomPosInitial");
                OnPropertyChanged("IsCurrentPosInitial");

            }
        }

        /// <summary>
        /// Switches TargetPositionWarningVisibility between absolute and relative interpretation.
        /// This setter raises that warning so it re-evaluates for the new mode.
        /// </summary>
        public bool IsRelativePosition
        {
            get
            {
                return _isRelativePosition;
            }
            set
            {
                _isRelativePosition = value;

                if (value == true)
                    _isAbsolutePosition = false;
                else
                    _isAbsolutePosition = true;

                OnPropertyChanged("IsRelativePosition");
                OnPropertyChanged("IsAbsolutePosition");
                OnPropertyChanged("TargetPositionWarningVisibility");

            }
        }

        /// <summary>
        /// Mirror of IsRelativePosition; one of the two is always true.
        /// </summary>
        public bool IsAbsolutePosition
        {
            get
            {
                return _isAbsolutePosition;
            }
            set
            {
                _isAbsolutePosition = value;

                if (value == true)
                    _isRelativePosition = false;
                else
                    _isRelativePosition = true;

                OnPropertyChanged("IsAbsolutePosition");
                OnPropertyChanged("IsRelativePosition");
                OnPropertyChanged("TargetPositionWarningVisibility");

            }
        }

        public bool IsBackAndForward
        {
            get
            {
                return _isBackAndForward;
            }
            set
            {
                // Turning back-and-forth on only enables the cyclic option without selecting it.
                // Turning it off also clears IsCyclic, so a cyclic selection never stays active
                // without back-and-forth.
                if (value == true)
                {
                    CyclicEnabled = true;
                }
                else
                {
                    IsCyclic = false;
                    CyclicEnabled = false;
                }

                // The field is stored after the cyclic properties have changed, so their
                // notifications fire before this one.
                _isBackAndForward = value;
                OnPropertyChanged("IsBackAndForward");
            }
        }

        /// <summary>
        /// Plain flag; apart from direct binding, it is only cleared by IsBackAndForward being set
        /// to false.
        /// </summary>
        public bool IsCyclic
        {
            get
            {
                return _isCyclic;
            }
            set
            {
                _isCyclic = value;
                OnPropertyChanged("IsCyclic");
            }
        }

        /// <summary>
        /// Controls whether the cyclic option can be used; IsBackAndForward drives it.
        /// </summary>
        public bool CyclicEnabled
        {
            get
            {
                return _cyclicEnabled;
            }
            set
            {
                _cyclicEnabled = value;
                OnPropertyChanged("CyclicEnabled");
            }
        }

        /// <summary>
        /// Pairs with WaitTime so exactly one wait condition is selected at any time.
        /// </summary>
        public bool WaitTargetReached
        {
            get
            {
                return _bWaitTargetReached;
            }
            set
            {
                _bWaitTargetReached = value;

                if (value == true)
                    _bWaitTime = false;
                else
                    _bWaitTime = true;

                OnPropertyChanged("WaitTargetReached");
                OnPropertyChanged("WaitTime");

            }
        }

        /// <summary>
        /// Setting this to true clears WaitTargetReached, and the other way round.
        /// </summary>
        public bool WaitTime
        {
            get
            {
                return _bWaitTime;
            }
            set
            {
                _bWaitTime = value;

                if (value == true)
                    _bWaitTargetReached = false;
                else
                    _bWaitTargetReached = true;

                OnPropertyChanged("WaitTime");
                OnPropertyChanged("WaitTargetReached");

            }
        }

        /// <summary>
        /// Stored as given, with no range check or unit conversion.
        /// </summary>
        public int TargetTime
        {
            get
            {
                return _i32TargetTime;
            }
            set
            {
                _i32TargetTime = value;
                OnPropertyChanged("TargetTime");
            }
        }

        /// <summary>
        /// Stored as given, with no range check; SleepCycles behaves the same.
        /// </summary>
        public int SleepGoBack
        {
            get
            {
                return _sleepGoBack;
            }
            set
            {
                _sleepGoBack = value;
                OnPropertyChanged("SleepGoBack");
            }
        }

        public int SleepCycles
        {
            get
            {
                return _sleepCycles;
            }
            set
            {
                _sleepCycles = value;
                OnPropertyChanged("SleepCycles");
            }
        }

        /// <summary>
        /// Replacing the whole collection raises change; changes to items inside it are announced
        /// by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<string> OscillationModeValues
        {
            get
            {
                return _oscillationModeValues;
            }
            set
            {
                _oscillationModeValues = value;
                OnPropertyChanged("OscillationModeValues");
            }
        }

        /// <summary>
        /// Stored as given and not checked against OscillationModeValues.
        /// </summary>
        public string OscillationMode
        {
            get
            {
                return _oscillationMode;
            }
            set
            {
                _oscillationMode = value;
                OnPropertyChanged("OscillationMode");
            }
        }

        public double OscillationAmplitude
        {
            get
            {
                return _oscillationAmplitude;
            }
            set
            {
                if (_units != null)
                {
                    double localValue = value;
                    double nativeValue = _myMC.UnitsConverter.positionUserToNative(localValue, PositionUnits);
                    // The amplitude is a position converted to native units but bounds-checked
                    // against the unsigned 16-bit range, which is narrower than the int64 range
                    // used for target positions.
                    localValue = _dt.checkBoundaries(nativeValue, DataTypeValue.UNSIGNED16);
                    _oscillationAmplitude = _myMC.UnitsConverter.positionNativeToUser(localValue, PositionUnits);
                }
                else
                {
                    double nativevalue = value;
                    _oscillationAmplitude = _dt.checkBoundaries(nativevalue, DataTypeValue.UNSIGNED16);
                }

                OnPropertyChanged("OscillationAmplitude");
            }
        }

        /// <summary>
        /// A byte, so the type itself limits it to 0..255.
        /// </summary>
        public byte OscillationFrequency
        {
            get
            {
                return _oscillationFrequency;
            }
            set
            {
                _oscillationFrequency = value;
                OnPropertyChanged("OscillationFrequency");
            }
        }


        /// <summary>
        /// These bounds equal the full byte range, so any value the byte property can hold is
        /// accepted.
        /// </summary>
        public byte MaxOscillationFrequency
        {
            get
            {
                return 0xFF;
            }
        }

        public byte MinOscillationFrequency
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Raw signed 16-bit voltage command; the percentage view is derived from it, so both names
        /// are raised.
        /// </summary>
        public short TargetVoltage
        {
            get
            {
                return _i16TargetVoltage;
            }
            set
            {
                _i16TargetVoltage = value;
                OnPropertyChanged("TargetVoltage");
                OnPropertyChanged("TargetVoltagePercentage");
            }
        }

        public double TargetVoltagePercentage
        {
            get
            {
                // Full scale is Int16.MaxValue, rounded to two decimals. Example: 16384 gives 100
                // * 16384 / 32767 = 50.0015, shown as 50. Int16.MinValue gives -100.003.
                return Math.Round(100.0 * (double)TargetVoltage / Int16.MaxValue,2);
            }
            set
            {
                // Goes through TargetVoltage so both notifications fire. Example: 50 gives
                // 16383.5, which Math.Round rounds to even, giving 16384. Inputs must stay within
                // about -100..100 for the product to fit in a short.
                TargetVoltage = (short)Math.Round(value * Int16.MaxValue / 100.0, 0);
            }
        }

        /// <summary>
        /// An auto-property with no change notification, so bound controls pick up a new value only
        /// when they re-read it for some other reason.
        /// </summary>
        public double RealAppliedVoltageValue { get; set; }

        /// <summary>
        /// Stored as given with change notification; no unit conversion or bounds check.
        /// </summary>
        public ushort TargetFrequency
        {
            get { return _u16TargetFrequency; }
            set
            {
                _u16TargetFrequency = value;
                OnPropertyChanged("TargetFrequency");
            }
        }

        public Visibility UseMacrosVisibility
        {
            get
            {
                // Always returns Collapsed.
                Visibility visibility = Visibility.Collapsed;

                return visibility;
            }
        }

        public Visibility TorqueDemandLowPassFilterVisibility
        {
            get
            {
                // Shown only when both the cutoff_freq and enable_filter objects are present.
                if (cutoff_freq == null || enable_filter == null)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public Visibility UseFeedbackForCommutateVisibility
        {
            get
            {
                Visibility visibility;
                // Visible in exactly the case where the UseFeedbackForCommutate getter keeps the
                // user's own choice: brushless motor, commutation sensor configured, and both
                // OpenLoopVector and OpenLoopScalar supported.
                if (_isBrushlessMotorType && _isCommutationSensorConfigured && _supportedOperationModes.Contains(EDriveModesManaged.OpenLoopVector) && _supportedOperationModes.Contains(EDriveModesManaged.OpenLoopScalar))
                {
                    visibility = Visibility.Visible;
                }
                else
                {
                    visibility = Visibility.Collapsed;
                }
                return visibility;
            }
        }

        public bool UseFeedbackForCommutate
        {
            get
            {
                bool flag;

                // The three conditions reduce to: OpenLoopVector is supported and the motor is not
                // brushless, or it is brushless without OpenLoopScalar. In that case open-loop
                // vector use is forced on. Example: a non-brushless motor supporting
                // OpenLoopVector always reads true, whatever was set.
                if ((!_isBrushlessMotorType && (_supportedOperationModes.Contains(EDriveModesManaged.OpenLoopVector) && !_supportedOperationModes.Contains(EDriveModesManaged.OpenLoopScalar))) ||
                    (!_isBrushlessMotorType && (_supportedOperationModes.Contains(EDriveModesManaged.OpenLoopVector) && _supportedOperationModes.Contains(EDriveModesManaged.OpenLoopScalar))) ||
                    (_isBrushlessMotorType && _supportedOperationModes.Contains(EDriveModesManaged.OpenLoopVector) && !_supportedOperationModes.Contains(EDriveModesManaged.OpenLoopScalar)))
                {
                    flag = true;
                    _useOpenLoopVector = true;

                }
                else if (_isBrushlessMotorType && _isCommutationSensorConfigured && _supportedOperationModes.Contains(EDriveModesManaged.OpenLoopVector) && _supportedOperationModes.Contains(EDriveModesManaged.OpenLoopScalar))
                {
                    //Do nothing
                    flag = _useOpenLoopVector;
                }
                else
                {
                    // Any other combination forces the flag off. The getter writes
                    // _useOpenLoopVector, so reading the property can overwrite a value that was
                    // set earlier.
                    flag = false;
                    _useOpenLoopVector = false;
                }

                return flag;
            }
            set
            {

                // The stored value only counts when the getter's user-choice case applies; in the
                // other cases the next read replaces it.
                _useOpenLoopVector = value;
                OnPropertyChanged("UseFeedbackForCommutate");
                OnPropertyChanged("IsTargetFrequencyEnabled");
            }
        }

        public Visibility TargetFrequencyVisibility
        {
            get
            {
                // Both conditions require a brushless motor with OpenLoopScalar, and together they
                // cover OpenLoopVector both supported and unsupported. So this is visible exactly
                // when the motor is brushless and OpenLoopScalar is supported.
                if ((_isBrushlessMotorType &&
                _supportedOperationModes.Contains(EDriveModesManaged.OpenLoopVector) &&
                _supportedOperationModes.Contains(EDriveModesManaged.OpenLoopScalar)) ||
                (_isBrushlessMotorType &&
                !_supportedOperationModes.Contains(EDriveModesManaged.OpenLoopVector) &&
                _supportedOperationModes.Contains(EDriveModesManaged.OpenLoopScalar)))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool IsTargetFrequencyEnabled
        {
            get
            {
                // When the motion configuration section is shown, the frequency input is enabled
                // only while feedback is not used for commutation. Otherwise it is always enabled.
                if (MotionConfigurationSectionVisibility == Visibility.Visible)
                {
                    return !UseFeedbackForCommutate; 
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Plain stored string with change notification.
        /// </summary>
        public string HomingImage
        {
            get
            {
                return _homingImage;
            }
            set
            {
                _homingImage = value;
                OnPropertyChanged("HomingImage");
            }
        }

        public string HomingMethod
        {
            get
            {
                // Stored in the shared _homing object, not in a field of this class.
                return _homing.HomingMethod;
            }
            set
            {
                _homing.HomingMethod = value;
                // The new method is passed to setHomingImageAndFieldVisibility before this
                // property's own change is raised.
                setHomingImageAndFieldVisibility(value);
                OnPropertyChanged("HomingMethod");
            }


        }

        public ObservableCollection<string> HomingMethodValues
        {
            get
            {
                // Taken directly from _homing, so the list belongs to that object.
                return _homing.HomingMethodValues;
            }
        }

        public string TorqueLimit
        {
            get
            {
                return _homing.TorqueLimit;
            }
            set
            {
                // Needs _motor_rated_torque to be set and non-zero, because the entered value is
                // divided by it.
                uint nativeValueRatedTorque = _dt.getNumericValueU32(_motor_rated_torque.Value);
                // The value is expressed in thousandths of rated torque, bounds-checked in that
                // form, and converted back. Example: rated 2000 and input "500" give 500 * 1000 /
                // 2000 = 250, which, if returned unchanged, gives 250 / 1000 * 2000 = 500, stored
                // as "500".
                double nativevalue = _dt.getNumericValueDouble(value) * 1000 / nativeValueRatedTorque;

                double localValue = _dt.checkBoundaries(nativevalue, _torque_limit.DataType);
                _homing.TorqueLimit = (((localValue) / 1000) * nativeValueRatedTorque).ToString();
                OnPropertyChanged("TorqueLimit");
                OnPropertyChanged("TorqueLimitColor");
            }
        }

        public double SpeedSwitchSearch
        {
            get
            {
                return _homing.SpeedSwitchSearch;
            }
            set
            {
                // With no drive object for this field the value is discarded. Change is still
                // raised, so the binding re-reads and shows the value that is already stored.
                if (_speed_switch_search != null)
                {
                    if (_units != null)
                    {
                        double localValue = value;
                        double nativeValue = _myMC.UnitsConverter.velocityUserToNative(localValue, VelocityUnits);

                        localValue = _dt.checkBoundaries(nativeValue, _speed_switch_search.DataType);
                        _homing.SpeedSwitchSearch = _myMC.UnitsConverter.velocityNativeToUser(localValue, VelocityUnits);
                    }
                    else
                    {
                        double nativevalue = value;
                        _homing.SpeedSwitchSearch = _dt.checkBoundaries(nativevalue, _speed_switch_search.DataType);
                    }
                }

                OnPropertyChanged("SpeedSwitchSearch");
            }
        }

        /// <summary>
        /// Same guarded round trip as SpeedSwitchSearch, checked against the data type of
        /// _speed_index_search.
        /// </summary>
        public double SpeedIndexSearch
        {
            get
            {
                return _homing.SpeedIndexSearch;
            }
            set
            {
                if (_speed_index_search != null)
                {
                    if (_units != null)
                    {
                        double localValue = value;
                        double nativeValue = _myMC.UnitsConverter.velocityUserToNative(localValue, VelocityUnits);
                        localValue = _dt.checkBoundaries(nativeValue, _speed_index_search.DataType);
                        _homing.SpeedIndexSearch = _myMC.UnitsConverter.velocityNativeToUser(localValue, VelocityUnits);
                    }
                    else
                    {
                        double nativevalue = value;
                        _homing.SpeedIndexSearch = _dt.checkBoundaries(nativevalue, _speed_index_search.DataType);
                    }
                }

                OnPropertyChanged("SpeedIndexSearch");
            }
        }

        /// <summary>
        /// Uses the acceleration converter and the data type of _homing_acceleration. An input is
        /// ignored when that object is null.
        /// </summary>
        public double HomingAcceleration
        {
            get
            {
                return _homing.HomingAcceleration;
            }
            set
            {
                if (_homing_acceleration != null)
                {
                    if (_units != null)
                    {
                        double localValue = value;
                        double nativeValue = _myMC.UnitsConverter.accelerationUserToNative(localValue, AccelerationUnits);
                        localValue = _dt.checkBoundaries(nativeValue, _homing_acceleration.DataType);
                        _homing.HomingAcceleration = _myMC.UnitsConverter.accelerationNativeToUser(localValue, AccelerationUnits);
                    }
                    else
                    {
                        double nativevalue = value;
                        _homing.HomingAcceleration = _dt.checkBoundaries(nativevalue, _homing_acceleration.DataType);
                    }
                }

                OnPropertyChanged("HomingAcceleration");
            }
        }

        public double HomingOffset
        {
            get
            {
                return _homing.HomingOffset;
            }
            set
            {
                // A position value, so it uses the position converter and is checked against the
                // data type of _home_offset.
                if (_home_offset != null)
                {
                    if (_units != null)
                    {
                        double localValue = value;
                        double nativeValue = _myMC.UnitsConverter.positionUserToNative(localValue, PositionUnits);
                        localValue = _dt.checkBoundaries(nativeValue, _home_offset.DataType);
                        _homing.HomingOffset = _myMC.UnitsConverter.positionNativeToUser(localValue, PositionUnits);
                    }
                    else
                    {
                        double nativevalue = value;
                        _homing.HomingOffset = _dt.checkBoundaries(nativevalue, _home_offset.DataType);
                    }
                }

                OnPropertyChanged("HomingOffset");
            }
        }

        /// <summary>
        /// Stored as text in _homing with no conversion or bounds check.
        /// </summary>
        public string HomingTimeout
        {
            get
            {
                return _homing.HomingTimeout;
            }
            set
            {
                _homing.HomingTimeout = value;
                OnPropertyChanged("HomingTimeout");
            }
        }

        //Visibility properties:
        public Visibility MethodSpecificVisibility
        {
            // Plain stored visibility with notification; no logic in this class derives it.
            get
            {
                return _methodSpecificVisibility;
            }
            set
            {
                _methodSpecificVisibility = value;
                OnPropertyChanged("MethodSpecificVisibility");
            }
        }

        /// <summary>
        /// Plain stored visibility for the homing torque limit field.
        /// </summary>
        public Visibility TorqueLimitVisibility
        {
            get
            {
                return _torqueLimitVisibility;
            }
            set
            {
                _torqueLimitVisibility = value;
                OnPropertyChanged("TorqueLimitVisibility");
            }
        }

        /// <summary>
        /// Plain stored visibility for the switch-search speed field.
        /// </summary>
        public Visibility SpeedSwitchSearchVisibility
        {
            get
            {
                return _speedSwitchSearchVisibility;
            }
            set
            {
                _speedSwitchSearchVisibility = value;
                OnPropertyChanged("SpeedSwitchSearchVisibility");
            }
        }

    }
}
