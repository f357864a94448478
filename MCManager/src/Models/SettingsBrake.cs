/*
 * Brake settings as edited on the brake and actuator pages: delays and release time (ms, as
 * text), voltage mode and duty cycle (%), and whether the motor has a brake (0x2a05/01).
 */
using System.Collections.ObjectModel;

namespace MCManager.Models
{
    public class SettingsBrake
    {
        /// <summary>Texts of the brake availability, indexed by the drive value.</summary>
        private const string sCNotAvailable = "No";
        private const string sCAvailable = "Yes";

        public SettingsBrake()
        {
            BrakeModeValues = new ObservableCollection<string> { "Constant voltage", "Variable voltage" };
            AvailableValues = new ObservableCollection<string> { sCNotAvailable, sCAvailable };
        }

        public string DelayBefore { get; set; }

        public string DelayAfter { get; set; }

        public double DutyCycle { get; set; }

        public string FullReleaseBrakeTime { get; set; }

        /// <summary>"Constant voltage" or "Variable voltage".</summary>
        public string BrakeMode { get; set; }

        public ObservableCollection<string> BrakeModeValues { get; set; }

        /// <summary>Whether the motor has a brake: one of AvailableValues.</summary>
        public string IsAvailable { get; set; }

        public ObservableCollection<string> AvailableValues { get; private set; }

        /// <summary>True when IsAvailable says the motor has a brake.</summary>
        internal bool HasBrake
        {
            get { return IsAvailable == sCAvailable; }
        }

        /// <summary>Drive value ("0"/"1") of an availability text.</summary>
        public string getValueFromAvailableBrake(string value)
        {
            return (value == sCAvailable) ? "1" : "0";
        }

        /// <summary>Availability text of a drive value (decimal or "0x.." text); 0 is "No".</summary>
        public string getAvailableBrakeFromValue(string value)
        {
            return (new DataTransformer().getNumericValueU8(value) == 0) ? sCNotAvailable : sCAvailable;
        }
    }
}
