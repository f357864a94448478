/*
 * The digital encoder page: the encoder's resolution (0x608F, increments per motor revolutions)
 * and its swap mode (0x2311), and the encoder check. When the check is applied, its proposed swap
 * mode becomes the page's edited swap mode, to be downloaded like any edit.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MCManager.Models;
using MCSettings.Models;
using MCSettings.Views;
using Microsoft.Practices.Prism.Commands;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// The page edits the strings held in _settings: numeric properties convert them to and from
    /// double with ToNumber and FromNumber, and every setter reports its property name through
    /// OnValueEdited.
    /// </summary>
    public class SensorDigitalEncoderViewModel : SettingsPageViewModel
    {
        /// <summary>
        /// These labels name the review rows that CreateValues adds and are the keys that
        /// ValueColor and ValueVisibility look up; the last two are also the swap mode's display
        /// texts.
        /// </summary>
        private const string sCEncoderIncrements = "Encoder increments";
        private const string sCMotorRevolutions = "Motor revolutions";
        private const string sCSwapMode = "Swap mode";
        private const string sCStandard = "Standard";
        private const string sCInverted = "Inverted";

        private SettingsSensors _settings;

        public SensorDigitalEncoderViewModel()
        {
            // Gives the getters an object to read until CreateValues replaces it with the drive's
            // sensor settings.
            _settings = new SettingsSensors();
            // The list offers exactly the two texts that getSwapModeString returns, so the bound
            // selection always matches an entry.
            SwapModeValues = new ObservableCollection<string> { sCStandard, sCInverted };
            CheckEncoderCommand = new DelegateCommand<object>(OnCheckEncoder);
        }

        #region Properties

        public string HeaderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, ResourceNames.EncoderDigitalImage, null); }
        }

        public double EncoderIncrements
        {
            get { return ToNumber(_settings.EncoderIncrements); }
            set
            {
                // The double is written back as an unsigned 32-bit value string, the form the
                // row's getter and ToDecimal read again.
                _settings.EncoderIncrements = FromNumber(value, DataTypeValue.UNSIGNED32);
                OnValueEdited("EncoderIncrements");
            }
        }

        public Brush EncoderIncrementsColor
        {
            get { return ValueColor(sCEncoderIncrements); }
        }

        public double MotorRevolutions
        {
            get { return ToNumber(_settings.EncoderRevolutions); }
            set
            {
                _settings.EncoderRevolutions = FromNumber(value, DataTypeValue.UNSIGNED32);
                OnValueEdited("MotorRevolutions");
            }
        }

        public Brush MotorRevolutionsColor
        {
            get { return ValueColor(sCMotorRevolutions); }
        }

        public string SwapMode
        {
            get { return getSwapModeString(_settings.EncoderSwapMode); }
            set
            {
                // Only the exact text "Inverted" stores "1"; any other text, null included, stores
                // "0", so it reads back as Standard.
                _settings.EncoderSwapMode = (value == sCInverted) ? "1" : "0";
                OnValueEdited("SwapMode");
            }
        }

        public ObservableCollection<string> SwapModeValues { get; private set; }

        public Brush SwapModeColor
        {
            get { return ValueColor(sCSwapMode); }
        }

        public Visibility SwapModeVisibility
        {
            get { return ValueVisibility(sCSwapMode); }
        }

        #endregion

        #region Commands

        public ICommand CheckEncoderCommand { get; private set; }

        /// <summary>
        /// Runs the encoder check; an applied result sets the proposed swap mode.
        /// </summary>
        public void OnCheckEncoder(object arg)
        {
            // Only the first result is used. A suggestion that is not one of the two offered texts
            // is ignored and leaves the swap mode unchanged.
            ObservableCollection<WizardResults> results = ShowCheckWindow<CheckDigitalEncoderWindow>("DigEncoderWizardResult");
            WizardResults swapMode = (results != null) ? results.FirstOrDefault() : null;
            if ((swapMode != null) && SwapModeValues.Contains(swapMode.SuggestedValue))
            {
                // Going through the setter stores "0" or "1" and marks the value as edited, the
                // same as a choice made by hand.
                SwapMode = swapMode.SuggestedValue;
            }
        }

        #endregion

        protected override string PageTitle
        {
            get { return "Digital Encoder"; }
        }

        protected override void CreateValues()
        {
            // From here on, the properties and the row lambdas use the drive's sensor settings
            // instead of the placeholder.
            _settings = _myMC.ConfigHelper.SensorsSettings;
            // Each row takes a label, object index, subindex, unit, getter, setter and display
            // formatter. The lambdas read _settings when they are called, not when the row is
            // added.
            AddValue(sCEncoderIncrements, "0x608F", "0x01", "counts", () => _settings.EncoderIncrements, v => _settings.EncoderIncrements = v, ToDecimal);
            AddValue(sCMotorRevolutions, "0x608F", "0x02", "rev", () => _settings.EncoderRevolutions, v => _settings.EncoderRevolutions = v, ToDecimal);
            AddValue(sCSwapMode, "0x2311", "0x00", "-", () => _settings.EncoderSwapMode, v => _settings.EncoderSwapMode = v, getSwapModeString);
        }

        private string getSwapModeString(string value)
        {
            // Null or empty text reads as Standard. A value whose unsigned 8-bit number is 1 reads
            // as Inverted, and every other number reads as Standard: "1" gives Inverted, "2" gives
            // Standard.
            return (!string.IsNullOrEmpty(value) && (_dt.getNumericValueU8(value) == 1)) ? sCInverted : sCStandard;
        }
    }
}
