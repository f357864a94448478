/*
 * Rest of the motor settings, as edited on the motor page: phase inductance (0x2701/02), rated
 * current (0x6075, mA), rated torque (0x6076, mNm) and maximum speed (0x6080, velocity counts/s),
 * each the text of its drive object, and the torque constant worked out from them (mNm/A).
 */
namespace MCManager.Models
{
    public partial class SettingsMotor
    {
        public string MotorInductance { get; set; }

        public string MotorRatedCurrent { get; set; }

        public string MotorRatedTorque { get; set; }

        public string MaxMotorSpeed { get; set; }

        public double TorqueConstant { get; set; }
    }
}
