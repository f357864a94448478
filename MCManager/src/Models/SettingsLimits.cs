/*
 * System limits as edited on the limits page: maximum current (0x6073) and torque (0x6072) in
 * thousandths of the rated values, software position limits (0x607D), maximum profile velocity
 * (0x607F), acceleration (0x60C5) and deceleration (0x60C6), each the text of its drive object.
 */
namespace MCManager.Models
{
    public class SettingsLimits
    {
        public string MaxCurrent { get; set; }

        public string MinPositionLimit { get; set; }

        public string MaxPositionLimit { get; set; }

        public string MaxTorque { get; set; }

        public string MaxProfileVelocity { get; set; }

        public string MaxAcceleration { get; set; }

        public string MaxDeceleration { get; set; }
    }
}
