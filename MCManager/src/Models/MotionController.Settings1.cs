/*
 * Members of the drive model that the loops and power settings pages call, and which settings
 * pages apply to the drive's present settings (the pages the tree shows).
 */
using MCManager.Models.Enums;

namespace MCManager.Models
{
    public partial class MotionController
    {
        /// <summary>
        /// A setting that decides which settings pages apply changed: shows the drive's pages
        /// that apply in the tree and tells the tree's listeners.
        /// </summary>
        public void setTreeNodesVisibility()
        {
            Tree.Instance.showDrivePages(this);
            SettingsUpdatedDelegate settingsUpdated = Tree.Instance.SettingsUpdatedDelegate;
            if (settingsUpdated != null)
            {
                settingsUpdated();
            }
        }

        /// <summary>
        /// Whether the page (view name) applies to the drive's settings: the brake page to a motor
        /// with a brake, the commutation page to motors that are not brushed DC, a sensor page to
        /// the position, velocity or commutation sensor chosen (digital halls also to the halls
        /// transition method), the current loop unless torque control is disabled, the velocity
        /// loop unless velocity modes use position control. Every other page applies.
        /// </summary>
        internal bool isSettingsPageUsed(string page)
        {
            ConfigHelper config = ConfigHelper;
            MotorTypes motorType = config.MotorSettings.MotorType;
            bool commutated = (motorType != MotorTypes.DCBrushed) && (motorType != MotorTypes.LinearDCBrushed);
            switch (page)
            {
                case "BrakeSettings":
                    return config.BrakeSettings.HasBrake;
                case "CommutationSettings":
                    return commutated;
                case "SensorDigitalEncoder":
                    return usesSensor(PositionFeedbacks.DigitalEncoder, commutated);
                case "SensorDigitalHalls":
                    return usesSensor(PositionFeedbacks.HALLSM, commutated)
                        || (commutated && (config.CommutationSettings.InitialAngleDetermination == "Digital halls transition method"));
                case "SensorAnalogHalls":
                    return usesSensor(PositionFeedbacks.AnalogHalls, commutated);
                case "SensorAnalogSignalView":
                    return usesSensor(PositionFeedbacks.AnalogSignal, commutated);
                case "SensorSinCos":
                    return usesSensor(PositionFeedbacks.SinCos, commutated);
                case "SensorTachometer":
                    return config.FeedbacksSettings.VelocitySensor == VelocityFeedbacks.Tachometer;
                case "CurrentLoop":
                    return (config.LoopsConfigSettings.EnableTorqueValue == null) || (config.LoopsConfigSettings.getNativeFromValueTorque(config.LoopsConfigSettings.EnableTorqueValue) == "1");
                case "VelocityLoop":
                    return config.LoopsConfigSettings.getNativeFromValueVelocity(config.LoopsConfigSettings.EnableVelocityValue) == "0";
                default:
                    return true;
            }
        }

        /// <summary>
        /// True when the sensor is the position sensor, or the commutation sensor of a motor
        /// that is commutated.
        /// </summary>
        private bool usesSensor(PositionFeedbacks sensor, bool commutated)
        {
            return (ConfigHelper.FeedbacksSettings.PositionSensor == sensor)
                || (commutated && (ConfigHelper.CommutationSettings.CommutationSensor == sensor));
        }
    }
}
