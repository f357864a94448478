/*
 * Profile values as edited on the profile page, in the user units of the units settings.
 */
namespace MCManager.Models
{
    public class SettingsProfile
    {
        public double ProfileVelocity { get; set; }

        public double ProfileAcceleration { get; set; }

        public double ProfileDeceleration { get; set; }

        public double TorqueSlope { get; set; }

        /// <summary>True once the page has loaded the values from the drive.</summary>
        public bool Initialized { get; set; }
    }
}
