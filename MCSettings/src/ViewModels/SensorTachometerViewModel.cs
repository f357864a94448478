/*
 * The tachometer page: the velocity sensor's resolution (0x6090, increments per second per motor
 * revolutions per second), which the unit conversions use while the tachometer is the velocity
 * feedback.
 */
using System.Windows.Media;
using MCManager.Models;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Both properties convert the strings in _settings to and from double, and each edit is
    /// reported by name through OnValueEdited.
    /// </summary>
    public class SensorTachometerViewModel : SettingsPageViewModel
    {
        private const string sCIncrements = "Encoder increments per second";
        private const string sCRevolutions = "Motor revolutions per second";

        private SettingsSensors _settings;

        public SensorTachometerViewModel()
        {
            // This placeholder gives the getters an object to read until CreateValues swaps in the
            // drive's sensor settings.
            _settings = new SettingsSensors();
        }

        #region Properties

        public string HeaderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, ResourceNames.DCTachometerImage, null); }
        }

        public double Increments
        {
            get { return ToNumber(_settings.TachometerIncrements); }
            set
            {
                // The value is written back as an unsigned 32-bit value string, the form that
                // ToDecimal shows in the review row.
                _settings.TachometerIncrements = FromNumber(value, DataTypeValue.UNSIGNED32);
                OnValueEdited("Increments");
            }
        }

        public Brush IncrementsColor
        {
            get { return ValueColor(sCIncrements); }
        }

        public double Revolutions
        {
            get { return ToNumber(_settings.TachometerRevolutions); }
            set
            {
                _settings.TachometerRevolutions = FromNumber(value, DataTypeValue.UNSIGNED32);
                OnValueEdited("Revolutions");
            }
        }

        public Brush RevolutionsColor
        {
            get { return ValueColor(sCRevolutions); }
        }

        #endregion

        protected override string PageTitle
        {
            get { return "Tachometer"; }
        }

        protected override void CreateValues()
        {
            // After this assignment, the properties and the row lambdas below all read and write
            // the drive's sensor settings. Each lambda reads _settings when it is called.
            _settings = _myMC.ConfigHelper.SensorsSettings;
            AddValue(sCIncrements, "0x6090", "0x01", "counts/s", () => _settings.TachometerIncrements, v => _settings.TachometerIncrements = v, ToDecimal);
            AddValue(sCRevolutions, "0x6090", "0x02", "rev/s", () => _settings.TachometerRevolutions, v => _settings.TachometerRevolutions = v, ToDecimal);
        }
    }
}
