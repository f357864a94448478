/*
 * Commutation settings as edited on the commutation page: the commutation sensor (0x2305/01),
 * the initial angle determination method (0x2305/02) and the forced alignment (0x2306) and known
 * rotor position values.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    public class SettingsCommutation
    {
        /// <summary>Initial angle determination methods, indexed by their drive value.</summary>
        private static readonly string[] _initialAngleMethods =
        {
            "Digital halls transition method",
            "Non incremental sensor used",
            "Forced alignment method",
            "Initial rotor position known"
        };

        public SettingsCommutation(MotionController mc)
        {
            CommutationSensor = PositionFeedbacks.TYPE_FEEDBACK_NONE;
            CommutationSensorValues = new List<PositionFeedbacks>();
            InitialAngleDeterminationValues = new ObservableCollection<string>();
            IsEnabled = true;
            if (mc != null)
            {
                createAvailableValues(mc);
            }
        }

        public PositionFeedbacks CommutationSensor { get; set; }

        public IEnumerable<PositionFeedbacks> CommutationSensorValues { get; private set; }

        public string InitialAngleDetermination { get; set; }

        public ObservableCollection<string> InitialAngleDeterminationValues { get; set; }

        /// <summary>Forced alignment time, as text.</summary>
        public string ProcessTime { get; set; }

        /// <summary>Forced alignment current, in mA.</summary>
        public double ProcessCurrent { get; set; }

        /// <summary>Forced alignment tolerance, as text.</summary>
        public string ProcessTolerance { get; set; }

        public double InitialRotorAngle { get; set; }

        /// <summary>False while the drive's settings may not be edited.</summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Fills the sensor list with the position sensors the drive reports (and None), and the
        /// method list with every initial angle determination method.
        /// </summary>
        public void createAvailableValues(MotionController mc)
        {
            CommutationSensorValues = SettingsFeedbacks.getSupportedPositionFeedbacks(mc);
            InitialAngleDeterminationValues = new ObservableCollection<string>(_initialAngleMethods);
        }

        /// <summary>Sensor of a drive value (decimal or "0x.." text).</summary>
        public PositionFeedbacks getCommutationSensorByValue(string value)
        {
            return (PositionFeedbacks)new DataTransformer().getNumericValueU8(value);
        }

        public string getValueByCommutationSensor(PositionFeedbacks sensor)
        {
            return ((byte)sensor).ToString();
        }

        /// <summary>Method text of a drive value; null for a value that names no method.</summary>
        public string getInitialAngleFromValue(byte value)
        {
            return (value < _initialAngleMethods.Length) ? _initialAngleMethods[value] : null;
        }

        /// <summary>Drive value of a method text.</summary>
        public string getValueFromInitialAngle(string method)
        {
            int index = System.Array.IndexOf(_initialAngleMethods, method);
            if (index < 0)
            {
                throw new System.ArgumentException("Unknown initial angle determination method: " + method);
            }
            return index.ToString();
        }
    }
}
