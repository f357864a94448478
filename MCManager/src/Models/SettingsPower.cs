/*
 * Power stage settings as edited on the power page: motor enable source, current range, bus
 * voltage and temperature limits (in V and ºC), regeneration and its resistor.
 */
using System.Collections.ObjectModel;

namespace MCManager.Models
{
    public class SettingsPower
    {
        public SettingsPower()
        {
            RegenerativeResistorTypeValues = new ObservableCollection<string> { "Onboard", "External Shunt" };
        }

        public bool MotorEnableAutomatic { get; set; }

        public bool MotorEnableGPDI1 { get; set; }

        /// <summary>Drive value of the selected current range ("0x0".."0x2").</summary>
        public string CurrentRange { get; set; }

        public double BusActualVoltage { get; set; }

        public double BusOverVoltage { get; set; }

        public double BusUnderVoltage { get; set; }

        public double ActualTemperature { get; set; }

        public double OverTemperatureWarning { get; set; }

        public double UnderTemperatureWarning { get; set; }

        public bool RegenerationEnabled { get; set; }

        public string RegenerativeResistorType { get; set; }

        public ObservableCollection<string> RegenerativeResistorTypeValues { get; set; }
    }
}
