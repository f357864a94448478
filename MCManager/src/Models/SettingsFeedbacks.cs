/*
 * Feedback settings as edited on the feedbacks page: the position sensor (0x2310/03) and the
 * velocity sensor (0x2310/02). The units of position and velocity can be worked out only from an
 * active sensor.
 */
using System;
using System.Collections.Generic;
using COMMNETAPI;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    public class SettingsFeedbacks
    {
        private const string sCPositionSensorIndex = "0x2310";
        private const string sCPositionSensorSubindex = "0x03";
        private const string sCVelocitySensorIndex = "0x2310";
        private const string sCVelocitySensorSubindex = "0x02";

        public SettingsFeedbacks(MotionController mc)
        {
            PositionSensor = PositionFeedbacks.TYPE_FEEDBACK_NONE;
            VelocitySensor = VelocityFeedbacks.TYPE_FEEDBACK_NONE;
            PositionSensorValues = new List<PositionFeedbacks>();
            VelocitySensorValues = new List<VelocityFeedbacks>();
            if (mc != null)
            {
                createAvailableValues(mc);
            }
        }

        public PositionFeedbacks PositionSensor { get; set; }

        public IEnumerable<PositionFeedbacks> PositionSensorValues { get; private set; }

        public VelocityFeedbacks VelocitySensor { get; set; }

        public IEnumerable<VelocityFeedbacks> VelocitySensorValues { get; private set; }

        /// <summary>
        /// Fills the sensor lists with the sensors the drive reports, and None.
        /// </summary>
        public void createAvailableValues(MotionController mc)
        {
            PositionSensorValues = getSupportedPositionFeedbacks(mc);

            List<VelocityFeedbacks> velocitySensors = new List<VelocityFeedbacks>();
            List<EFeedbacksManaged> supported = getSupportedFeedbacks(mc);
            if ((supported == null) || supported.Contains(EFeedbacksManaged.Tachometer))
            {
                velocitySensors.Add(VelocityFeedbacks.Tachometer);
            }
            velocitySensors.Add(VelocityFeedbacks.TYPE_FEEDBACK_DERIVATIVE);
            velocitySensors.Add(VelocityFeedbacks.TYPE_FEEDBACK_NONE);
            VelocitySensorValues = velocitySensors;
        }

        public PositionFeedbacks getPositionSensorFromValue(string value)
        {
            return (PositionFeedbacks)new DataTransformer().getNumericValueU8(value);
        }

        public VelocityFeedbacks getVelocitySensorFromValue(string value)
        {
            return (VelocityFeedbacks)new DataTransformer().getNumericValueU8(value);
        }

        public string getValueFromPositionSensor(PositionFeedbacks sensor)
        {
            return ((byte)sensor).ToString();
        }

        public string getValueFromVelocitySensor(VelocityFeedbacks sensor)
        {
            return ((byte)sensor).ToString();
        }

        /// <summary>
        /// True when the drive has a position sensor: the one in its object when it has it, else
        /// the one set here.
        /// </summary>
        public bool IsPositionFeedBackActive(MotionController mc)
        {
            return getPositionSensor(mc) != PositionFeedbacks.TYPE_FEEDBACK_NONE;
        }

        /// <summary>
        /// True when the drive measures velocity: a tachometer, or the derivative of an active
        /// position sensor.
        /// </summary>
        public bool IsVelocityFeedBackActive(MotionController mc)
        {
            switch (getVelocitySensor(mc))
            {
                case VelocityFeedbacks.Tachometer:
                    return true;
                case VelocityFeedbacks.TYPE_FEEDBACK_DERIVATIVE:
                    return IsPositionFeedBackActive(mc);
                default:
                    return false;
            }
        }

        internal PositionFeedbacks getPositionSensor(MotionController mc)
        {
            MCObject sensor = (mc != null) ? mc.getObjectByIndex(sCPositionSensorIndex, sCPositionSensorSubindex) : null;
            return (sensor != null) ? getPositionSensorFromValue(sensor.Value) : PositionSensor;
        }

        internal VelocityFeedbacks getVelocitySensor(MotionController mc)
        {
            MCObject sensor = (mc != null) ? mc.getObjectByIndex(sCVelocitySensorIndex, sCVelocitySensorSubindex) : null;
            return (sensor != null) ? getVelocitySensorFromValue(sensor.Value) : VelocitySensor;
        }

        /// <summary>
        /// The position sensors the drive reports (every sensor when it reports none), and None.
        /// </summary>
        internal static List<PositionFeedbacks> getSupportedPositionFeedbacks(MotionController mc)
        {
            List<PositionFeedbacks> sensors = new List<PositionFeedbacks>();
            List<EFeedbacksManaged> supported = getSupportedFeedbacks(mc);
            foreach (PositionFeedbacks sensor in Enum.GetValues(typeof(PositionFeedbacks)))
            {
                if ((sensor == PositionFeedbacks.TYPE_FEEDBACK_NONE) || (supported == null) || supported.Contains((EFeedbacksManaged)(byte)sensor))
                {
                    sensors.Add(sensor);
                }
            }
            return sensors;
        }

        private static List<EFeedbacksManaged> getSupportedFeedbacks(MotionController mc)
        {
            cCOMMNETAPIDriveCapabilities capabilities = (mc != null) ? mc.getDriveCapabilities() : null;
            return (capabilities != null) ? capabilities.SupportedFeedbacks : null;
        }
    }
}
