/*
 * Current loop gains as edited on the current loop page (0x2503/01-03), held as text.
 */
namespace MCManager.Models
{
    public class SettingsCurrentLoop
    {
        public string ProportionalGain { get; set; }

        public string IntegralGain { get; set; }

        public string ConstantScaling { get; set; }
    }
}
