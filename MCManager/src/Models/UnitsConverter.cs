/*
 * Converts a drive's values between its native units and the user units of its units settings.
 * Native units: position in counts of the position sensor, velocity in counts/s of the velocity
 * sensor, acceleration in counts/s² of the position sensor, torque (or force) in thousandths of
 * the motor's rated torque, current in thousandths of its rated current.
 * A revolution is the sensor's resolution in counts (0x608F position, 0x6090 velocity encoder
 * resolution: counts over revolutions); a velocity estimated from the position uses the position
 * resolution. On linear motors a revolution moves the load by the feed constant (0x6092, in µm).
 * When the sensor is inactive there is no resolution, and values stay in counts.
 */
using System;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    public class UnitsConverter
    {
        private const string sCPositionEncoderResolutionIndex = "0x608F";
        private const string sCVelocityEncoderResolutionIndex = "0x6090";
        private const string sCFeedConstantIndex = "0x6092";
        private const string sCMotorRatedCurrentIndex = "0x6075";
        private const string sCMotorRatedTorqueIndex = "0x6076";

        private readonly MotionController _mc;
        private readonly DataTransformer _dt = new DataTransformer();

        /// <summary>Counts per revolution of the position and of the velocity sensor (0 = none).</summary>
        private double _positionResolution;
        private double _velocityResolution;
        /// <summary>Load travel per revolution, in µm.</summary>
        private double _feedConstant;
        /// <summary>Motor rated current (mA) and rated torque (mNm, or mN on linear motors).</summary>
        private double _ratedCurrent;
        private double _ratedTorque;

        public UnitsConverter(MotionController mc)
        {
            _mc = mc;
        }

        /// <summary>
        /// Works out the counts per revolution of the position and velocity sensors from the
        /// feedback settings and the sensors' resolution objects, and reads the feed constant and
        /// the motor's rated current and torque the conversions scale with.
        /// </summary>
        public void calculateResolution()
        {
            SettingsFeedbacks feedbacks = _mc.ConfigHelper.FeedbacksSettings;

            _positionResolution = feedbacks.IsPositionFeedBackActive(_mc) ? getRatio(sCPositionEncoderResolutionIndex) : 0;
            switch (feedbacks.getVelocitySensor(_mc))
            {
                case VelocityFeedbacks.Tachometer:
                    _velocityResolution = getRatio(sCVelocityEncoderResolutionIndex);
                    break;
                case VelocityFeedbacks.TYPE_FEEDBACK_DERIVATIVE:
                    _velocityResolution = _positionResolution;
                    break;
                default:
                    _velocityResolution = 0;
                    break;
            }

            _feedConstant = getRatio(sCFeedConstantIndex);
            _ratedCurrent = getValue(sCMotorRatedCurrentIndex, "0x00");
            _ratedTorque = getValue(sCMotorRatedTorqueIndex, "0x00");
        }

        /// <summary>
        /// Reads again the values the conversions use, after a settings change.
        /// </summary>
        public void updateParameterValues()
        {
            calculateResolution();
        }

        public double positionNativeToUser(double value, string units)
        {
            return value * getDistanceFactor(units, _positionResolution, "");
        }

        public double positionUserToNative(double value, string units)
        {
            return value / getDistanceFactor(units, _positionResolution, "");
        }

        public double velocityNativeToUser(double value, string units)
        {
            return value * getDistanceFactor(units, _velocityResolution, "/s");
        }

        public double velocityUserToNative(double value, string units)
        {
            return value / getDistanceFactor(units, _velocityResolution, "/s");
        }

        public double accelerationNativeToUser(double value, string units)
        {
            return value * getDistanceFactor(units, _positionResolution, "/s2");
        }

        public double accelerationUserToNative(double value, string units)
        {
            return value / getDistanceFactor(units, _positionResolution, "/s2");
        }

        /// <summary>Thousandths of rated torque to N·m, mN·m, N or mN (also their "/s" forms).</summary>
        public double torqueNativeToUser(double value, string units)
        {
            return value * getTorqueFactor(units);
        }

        public double torqueUserToNative(double value, string units)
        {
            return value / getTorqueFactor(units);
        }

        /// <summary>Thousandths of rated current to mA (unchanged while the rated current is unknown).</summary>
        public double currentRatedToValue(double value)
        {
            return (_ratedCurrent > 0) ? value * _ratedCurrent / 1000.0 : value;
        }

        /// <summary>mA to thousandths of rated current (unchanged while the rated current is unknown).</summary>
        public double currentValueToRated(double value)
        {
            return (_ratedCurrent > 0) ? value * 1000.0 / _ratedCurrent : value;
        }

        /// <summary>
        /// User units per count for a position unit, or for a velocity or acceleration unit whose
        /// time part is the suffix ("/s", "/s2"); 1 for counts, unknown units and no resolution.
        /// </summary>
        private double getDistanceFactor(string units, double resolution, string timeSuffix)
        {
            if ((units == null) || (resolution <= 0))
            {
                return 1;
            }
            if ((timeSuffix == "/s") && (units == "rpm"))
            {
                return 60.0 / resolution;
            }
            string distance = units.EndsWith(timeSuffix, StringComparison.Ordinal) ? units.Substring(0, units.Length - timeSuffix.Length) : units;
            switch (distance)
            {
                case "rad":
                    return 2.0 * Math.PI / resolution;
                case "º":
                    return 360.0 / resolution;
                case "mm":
                    return (_feedConstant > 0) ? (_feedConstant / 1000.0) / resolution : 1;
                case "um":
                    return (_feedConstant > 0) ? _feedConstant / resolution : 1;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// User units per thousandth of rated torque; 1 for unknown units or rated torque.
        /// </summary>
        private double getTorqueFactor(string units)
        {
            if (_ratedTorque <= 0)
            {
                return 1;
            }
            string torque = ((units != null) && units.EndsWith("/s", StringComparison.Ordinal)) ? units.Substring(0, units.Length - 2) : units;
            switch (torque)
            {
                case "Nm":
                case "N":
                    return _ratedTorque / 1000000.0;
                case "mNm":
                case "mN":
                    return _ratedTorque / 1000.0;
                default:
                    return 1;
            }
        }

        /// <summary>Subindex 1 over subindex 2 of a ratio object; 0 when absent or undefined.</summary>
        private double getRatio(string index)
        {
            double denominator = getValue(index, "0x02");
            return (denominator != 0) ? getValue(index, "0x01") / denominator : 0;
        }

        private double getValue(string index, string subindex)
        {
            MCObject obj = _mc.getObjectByIndex(index, subindex);
            return (obj != null) ? _dt.getNumericValueDouble(obj.Value) : 0;
        }
    }
}
