/*
 * Sensor settings as edited on the sensor pages: the analog halls calibration (0x2341 offsets,
 * 0x2342 gains; the sin/cos page edits the first two of each), the digital encoder (resolution
 * 0x608F, swap mode 0x2311), the digital halls (polarity 0x2321/01, offset in 60 degree steps
 * 0x2321/03) and the tachometer (resolution 0x6090). Each is the text of its drive object.
 */
namespace MCManager.Models
{
    public class SettingsSensors
    {
        public string LinearHall1Offset { get; set; }

        public string LinearHall2Offset { get; set; }

        public string LinearHall3Offset { get; set; }

        public string LinearGain1 { get; set; }

        public string LinearGain2 { get; set; }

        public string LinearGain3 { get; set; }

        public string EncoderIncrements { get; set; }

        public string EncoderRevolutions { get; set; }

        public string EncoderSwapMode { get; set; }

        public string HallsPolarity { get; set; }

        public string HallsOffset { get; set; }

        public string TachometerIncrements { get; set; }

        public string TachometerRevolutions { get; set; }
    }
}
