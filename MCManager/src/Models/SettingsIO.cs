/*
 * I/O settings as edited on the I/O page: the digital and analog inputs and outputs, the function
 * each input or output is mapped to ("GPIn"/"HS_GPIn"/"GPOn" or "None") and the automatic analog
 * output (source register, destination output, value of full scale).
 */
using System.Collections.ObjectModel;

namespace MCManager.Models
{
    public class SettingsIO
    {
        public SettingsIO()
        {
            DigitalInputs = new ObservableCollection<IOTypeValue>();
            DigitalOutputs = new ObservableCollection<IOTypeValue>();
            AnalogInputs = new ObservableCollection<IOTypeValue>();
            AnalogOutputs = new ObservableCollection<IOTypeValue>();
            // Unmapped until read: the page compares a function the drive leaves unmapped with "None".
            PositiveSwitch = NegativeSwitch = HomeSwitch = EnableSignal = FaultReset = "None";
            Brake = Health = InternalGenerator = InternalLimit = TargetReached = "None";
            SourceRegister = "";
            SourceRegisterValues = new ObservableCollection<string>();
            DestinationOutputValues = new ObservableCollection<string>();
        }

        /// <summary>True when a change of a digital output is written to the drive at once.</summary>
        public bool AutoUpdateDOs { get; set; }

        public ObservableCollection<IOTypeValue> DigitalInputs { get; set; }

        public ObservableCollection<IOTypeValue> DigitalOutputs { get; set; }

        public ObservableCollection<IOTypeValue> AnalogInputs { get; set; }

        public ObservableCollection<IOTypeValue> AnalogOutputs { get; set; }

        // Inputs mapped to each input function.
        public string PositiveSwitch { get; set; }

        public string NegativeSwitch { get; set; }

        public string HomeSwitch { get; set; }

        public string EnableSignal { get; set; }

        public string FaultReset { get; set; }

        // Outputs mapped to each output function.
        public string Brake { get; set; }

        public string Health { get; set; }

        public string InternalGenerator { get; set; }

        public string InternalLimit { get; set; }

        public string TargetReached { get; set; }

        public bool IsBrakeActive { get; set; }

        public bool IsHealthActive { get; set; }

        public bool AutomaticAOutputEnabled { get; set; }

        /// <summary>Register shown on the automatic output: "0xIIII 0xSS name".</summary>
        public string SourceRegister { get; set; }

        public ObservableCollection<string> SourceRegisterValues { get; set; }

        /// <summary>Analog output of the automatic output: "AOUTn" or "-".</summary>
        public string DestinationOutput { get; set; }

        public ObservableCollection<string> DestinationOutputValues { get; set; }

        /// <summary>Register value shown as the output's full scale.</summary>
        public uint MaxRepresentedValue { get; set; }
    }
}
