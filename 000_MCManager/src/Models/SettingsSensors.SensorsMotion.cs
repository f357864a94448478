/*
 * Rest of the sensor settings: the digital encoder (resolution 0x608F, swap mode 0x2311), the
 * digital halls (polarity 0x2321/01, offset in 60 degree steps 0x2321/03) and the tachometer
 * (resolution 0x6090), as edited on their pages. Each is the text of its drive object.
 */
namespace MCManager.Models
{
    public partial class SettingsSensors
    {
        public string EncoderIncrements { get; set; }

        public string EncoderRevolutions { get; set; }

        public string EncoderSwapMode { get; set; }

        public string HallsPolarity { get; set; }

        public string HallsOffset { get; set; }

        public string TachometerIncrements { get; set; }

        public string TachometerRevolutions { get; set; }
    }
}
