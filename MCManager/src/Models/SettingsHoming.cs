/*
 * Homing values as edited in the Motion window: the method label ("[code] text"), the torque
 * limit and timeout as text, and speeds, acceleration and offset in user units.
 */
using System.Collections.ObjectModel;

namespace MCManager.Models
{
    public class SettingsHoming
    {
        private readonly ObservableCollection<string> _homingMethodValues;

        public SettingsHoming()
        {
            // The labels of the homing methods 0x6098 takes, as the Motion window converts them.
            _homingMethodValues = new ObservableCollection<string>
            {
                "[-8] Positive following error",
                "[-7] Negative following error",
                "[-6] Negative following error and index pulse",
                "[-5] Negative following error and index pulse",
                "[-4] Positive mechanical limit",
                "[-3] Negative mechanical limit",
                "[-2] Positive mechanical limit and index pulse",
                "[-1] Negative mechanical limit and index pulse",
                "[1] Negative limit switch and index pulse",
                "[2] Positive limit switch and index pulse",
                "[3] Positive home switch and index pulse",
                "[4] Positive home switch and index pulse",
                "[5] Negative home switch and index pulse",
                "[6] Negative home switch and index pulse",
                "[17] Negative limit switch",
                "[18] Positive limit switch",
                "[19] Positive home switch",
                "[20] Positive home switch",
                "[21] Negative home switch",
                "[22] Negative home switch",
                "[33] Negative index pulse",
                "[34] Positive index pulse",
                "[35] Current position"
            };
        }

        public string HomingMethod { get; set; }

        public ObservableCollection<string> HomingMethodValues
        {
            get { return _homingMethodValues; }
        }

        public string TorqueLimit { get; set; }

        public double SpeedSwitchSearch { get; set; }

        public double SpeedIndexSearch { get; set; }

        public double HomingAcceleration { get; set; }

        public double HomingOffset { get; set; }

        public string HomingTimeout { get; set; }

        /// <summary>True once the Motion window has loaded the values from the drive.</summary>
        public bool Initialized { get; set; }
    }
}
