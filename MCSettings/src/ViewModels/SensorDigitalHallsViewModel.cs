/*
 * The digital halls page: the halls' polarity (0x2321/01, 0 inverted, 1 standard) and offset
 * (0x2321/03, in 60 degree steps), the sequence of hall states they give over one electrical turn,
 * and the halls check. When the check is applied, its proposed polarity and offset become the
 * page's edited values, to be downloaded like any edit.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using MCManager.Models;
using MCSettings.Models;
using MCSettings.Views;
using Microsoft.Practices.Prism.Commands;

namespace MCSettings.ViewModels
{
    public class SensorDigitalHallsViewModel : SettingsPageViewModel
    {
        private const string sCPolarity = "Digital halls polarity";
        private const string sCOffset = "Digital halls offset";
        private const string sCPolarityInverted = "Inverted";
        private const string sCPolarityStandard = "Standard";
        private const int OFFSET_STEP_DEGREES = 60;

        /// <summary>
        /// Halls 1, 2 and 3 of the six valid states, in the order a standard sensor gives them
        /// over one electrical turn (one state every 60 degrees).
        /// </summary>
        private static readonly byte[,] StandardSequence = { { 1, 0, 1 }, { 1, 0, 0 }, { 1, 1, 0 }, { 0, 1, 0 }, { 0, 1, 1 }, { 0, 0, 1 } };

        private SettingsSensors _settings;

        public SensorDigitalHallsViewModel()
        {
            _settings = new SettingsSensors();
            PolarityValues = new ObservableCollection<string> { sCPolarityInverted, sCPolarityStandard };
            HallsStates = new ObservableCollection<DigitalHallsState>();
            CheckDigitalHallsCommand = new DelegateCommand<object>(OnCheckDigitalHalls);
        }

        #region Properties

        public string HeaderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, ResourceNames.HallsDigitalImage, null); }
        }

        public string Polarity
        {
            get { return getPolarityString(_settings.HallsPolarity); }
            set
            {
                _settings.HallsPolarity = (value == sCPolarityInverted) ? "0" : "1";
                OnValueEdited("Polarity");
                updateHallsStates();
            }
        }

        public ObservableCollection<string> PolarityValues { get; private set; }

        public Brush PolarityColor
        {
            get { return ValueColor(sCPolarity); }
        }

        /// <summary>
        /// Offset in degrees, a multiple of 60.
        /// </summary>
        public double Offset
        {
            get { return ToNumber(_settings.HallsOffset) * OFFSET_STEP_DEGREES; }
            set
            {
                _settings.HallsOffset = FromNumber(value / OFFSET_STEP_DEGREES, DataTypeValue.UNSIGNED16);
                OnValueEdited("Offset");
                updateHallsStates();
            }
        }

        public Brush OffsetColor
        {
            get { return ValueColor(sCOffset); }
        }

        /// <summary>
        /// The hall states over one electrical turn from the offset's angle on.
        /// </summary>
        public ObservableCollection<DigitalHallsState> HallsStates { get; private set; }

        #endregion

        #region Commands

        public ICommand CheckDigitalHallsCommand { get; private set; }

        /// <summary>
        /// Runs the halls check; an applied result sets the proposed polarity and offset.
        /// </summary>
        public void OnCheckDigitalHalls(object arg)
        {
            ObservableCollection<WizardResults> results = ShowCheckWindow<CheckDigitalHallsWindow>("DigHallsWizardResult");
            if ((results != null) && (results.Count == 2))
            {
                if (PolarityValues.Contains(results[0].SuggestedValue))
                {
                    Polarity = results[0].SuggestedValue;
                }
                Offset = ToNumber(results[1].SuggestedValue.TrimEnd('º'));
            }
        }

        #endregion

        protected override string PageTitle
        {
            get { return "Digital Halls"; }
        }

        protected override void CreateValues()
        {
            _settings = _myMC.ConfigHelper.SensorsSettings;
            AddValue(sCPolarity, "0x2321", "0x01", "-", () => _settings.HallsPolarity, v => _settings.HallsPolarity = v, getPolarityString);
            AddValue(sCOffset, "0x2321", "0x03", "º", () => _settings.HallsOffset, v => _settings.HallsOffset = v, v => (ToNumber(v) * OFFSET_STEP_DEGREES).ToString());
        }

        protected override void OnValuesChanged()
        {
            base.OnValuesChanged();
            updateHallsStates();
        }

        private string getPolarityString(string value)
        {
            return (string.IsNullOrEmpty(value) || (_dt.getNumericValueU8(value) != 0)) ? sCPolarityStandard : sCPolarityInverted;
        }

        /// <summary>
        /// Six states from the offset's step on; inverted halls give each hall's opposite level.
        /// </summary>
        private void updateHallsStates()
        {
            byte inverted = (byte)((Polarity == sCPolarityInverted) ? 1 : 0);
            int offset = (int)(ToNumber(_settings.HallsOffset) % 6);
            HallsStates.Clear();
            for (int i = 0; i < 6; i++)
            {
                int state = (offset + i) % 6;
                HallsStates.Add(new DigitalHallsState((byte)(StandardSequence[state, 0] ^ inverted), (byte)(StandardSequence[state, 1] ^ inverted), (byte)(StandardSequence[state, 2] ^ inverted)));
            }
        }
    }
}
