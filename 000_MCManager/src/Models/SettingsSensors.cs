/*
 * Analog halls calibration (0x2341 offsets, 0x2342 gains) as edited on the analog halls page.
 */
namespace MCManager.Models
{
    public partial class SettingsSensors
    {
        public string LinearHall1Offset { get; set; }

        public string LinearHall2Offset { get; set; }

        public string LinearHall3Offset { get; set; }

        public string LinearGain1 { get; set; }

        public string LinearGain2 { get; set; }

        public string LinearGain3 { get; set; }
    }
}
