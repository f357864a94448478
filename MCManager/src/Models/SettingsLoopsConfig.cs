/*
 * Loops configuration as edited on its page: whether torque control is enabled (0x2507/01) and
 * whether velocity modes use position control (0x2507/05), shown as option texts.
 */
using System.Collections.ObjectModel;

namespace MCManager.Models
{
    public class SettingsLoopsConfig
    {
        private const string sCDisabled = "Disabled";
        private const string sCEnabled = "Enabled";

        public SettingsLoopsConfig()
        {
            EnableTorqueValues = new ObservableCollection<string> { sCDisabled, sCEnabled };
            EnableVelocityValues = new ObservableCollection<string> { sCDisabled, sCEnabled };
            IsEnabled = true;
        }

        public string EnableTorqueValue { get; set; }

        public ObservableCollection<string> EnableTorqueValues { get; private set; }

        public string EnableVelocityValue { get; set; }

        public ObservableCollection<string> EnableVelocityValues { get; private set; }

        /// <summary>False while the drive's settings may not be edited.</summary>
        public bool IsEnabled { get; set; }

        /// <summary>Option text of the drive's torque control flag (0 disabled, else enabled).</summary>
        public string getValueFromNativeTorque(byte value)
        {
            return (value == 0) ? sCDisabled : sCEnabled;
        }

        public string getValueFromNativeVelocity(byte value)
        {
            return (value == 0) ? sCDisabled : sCEnabled;
        }

        /// <summary>Drive value ("0"/"1") of an option text.</summary>
        public string getNativeFromValueTorque(string value)
        {
            return (value == sCEnabled) ? "1" : "0";
        }

        public string getNativeFromValueVelocity(string value)
        {
            return (value == sCEnabled) ? "1" : "0";
        }
    }
}
