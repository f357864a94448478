/*
 * Velocity loop gains and filter as edited on the velocity loop page (0x2501), held as text.
 */
namespace MCManager.Models
{
    public class SettingsVelocityLoop
    {
        public string ProportionalGain { get; set; }

        public string IntegralGain { get; set; }

        public string DerivativeGain { get; set; }

        public string IntegralAWGain { get; set; }

        public string AccelerationFFGain { get; set; }

        public string IntegralLimit { get; set; }

        public bool IsFilterEnabled { get; set; }

        public string CutOffFrequency { get; set; }
    }
}
