/*
 * The sin/cos encoder page: the offsets (0x2341/01 sine, /02 cosine) and gains (0x2342/01,
 * /02) the drive corrects the encoder's signals with, shown as percentages of their 16-bit range
 * as the calibration shows them; as on the analog halls page, 32767 is no offset and 65535 a gain
 * of one. The page draws the trajectory the corrected signals take over one turn, and opens the
 * calibration, whose applied results become the page's edited values.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using MCManager.Models;
using MCSettings.Models;
using MCSettings.Views;
using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Data;

namespace MCSettings.ViewModels
{
    public class SensorSinCosViewModel : SettingsPageViewModel
    {
        private const string sCSinusOffset = "Sinus offset";
        private const string sCCosinusOffset = "Cosinus offset";
        private const string sCSinusGain = "Sinus gain";
        private const string sCCosinusGain = "Cosinus gain";
        private const double FULL_SCALE = 65535.0;
        private const double ZERO_OFFSET = 32767.0;
        private const int TRAJECTORY_POINTS = 100;

        private SettingsSensors _settings;

        public SensorSinCosViewModel()
        {
            _settings = new SettingsSensors();
            TrajectoryChartValues = new RadObservableCollection<SinCosChartValue>();
            CreateTrajectoryCommand = new DelegateCommand<object>(OnCreateTrajectory);
            CalibrateSinCosCommand = new DelegateCommand<object>(OnCalibrateSinCos);
        }

        #region Properties

        public string HeaderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, ResourceNames.EncoderAnalogImage, null); }
        }

        public double SinusOffset
        {
            get { return toPercentage(_settings.LinearHall1Offset); }
            set { _settings.LinearHall1Offset = fromPercentage(value); OnValueEdited("SinusOffset"); }
        }

        public Brush SinusOffsetColor
        {
            get { return ValueColor(sCSinusOffset); }
        }

        public double CosinusOffset
        {
            get { return toPercentage(_settings.LinearHall2Offset); }
            set { _settings.LinearHall2Offset = fromPercentage(value); OnValueEdited("CosinusOffset"); }
        }

        public Brush CosinusOffsetColor
        {
            get { return ValueColor(sCCosinusOffset); }
        }

        public double SinusGain
        {
            get { return toPercentage(_settings.LinearGain1); }
            set { _settings.LinearGain1 = fromPercentage(value); OnValueEdited("SinusGain"); }
        }

        public Brush SinusGainColor
        {
            get { return ValueColor(sCSinusGain); }
        }

        public double CosinusGain
        {
            get { return toPercentage(_settings.LinearGain2); }
            set { _settings.LinearGain2 = fromPercentage(value); OnValueEdited("CosinusGain"); }
        }

        public Brush CosinusGainColor
        {
            get { return ValueColor(sCCosinusGain); }
        }

        /// <summary>
        /// Sine against cosine of an ideal unit signal corrected with the page's offsets and gains.
        /// </summary>
        public RadObservableCollection<SinCosChartValue> TrajectoryChartValues { get; private set; }

        #endregion

        #region Commands

        public ICommand CreateTrajectoryCommand { get; private set; }

        public void OnCreateTrajectory(object arg)
        {
            double sinGain = ToNumber(_settings.LinearGain1) / FULL_SCALE;
            double cosGain = ToNumber(_settings.LinearGain2) / FULL_SCALE;
            double sinOffset = (ToNumber(_settings.LinearHall1Offset) - ZERO_OFFSET) / ZERO_OFFSET;
            double cosOffset = (ToNumber(_settings.LinearHall2Offset) - ZERO_OFFSET) / ZERO_OFFSET;

            TrajectoryChartValues.Clear();
            for (int i = 0; i <= TRAJECTORY_POINTS; i++)
            {
                double angle = 2 * Math.PI * i / TRAJECTORY_POINTS;
                TrajectoryChartValues.Add(new SinCosChartValue(sinOffset + sinGain * Math.Sin(angle), cosOffset + cosGain * Math.Cos(angle)));
            }
            OnPropertyChanged("TrajectoryChartValues");
        }

        public ICommand CalibrateSinCosCommand { get; private set; }

        /// <summary>
        /// Runs the calibration; applied results (sine, cosine, sine gain, cosine gain, in
        /// percent) become the edited values.
        /// </summary>
        public void OnCalibrateSinCos(object arg)
        {
            ObservableCollection<WizardResults> results = ShowCheckWindow<CalibrateSinCosWindow>("AutoCalibrateSinCosWizardResults");
            if ((results != null) && (results.Count == 4))
            {
                _settings.LinearHall1Offset = fromPercentage(ToNumber(results[0].SuggestedValue));
                _settings.LinearHall2Offset = fromPercentage(ToNumber(results[1].SuggestedValue));
                _settings.LinearGain1 = fromPercentage(ToNumber(results[2].SuggestedValue));
                _settings.LinearGain2 = fromPercentage(ToNumber(results[3].SuggestedValue));
                OnValuesChanged();
            }
        }

        #endregion

        protected override string PageTitle
        {
            get { return "SinCos Encoder"; }
        }

        protected override void CreateValues()
        {
            _settings = _myMC.ConfigHelper.SensorsSettings;
            AddValue(sCSinusOffset, "0x2341", "0x01", "%", () => _settings.LinearHall1Offset, v => _settings.LinearHall1Offset = v, v => Math.Round(toPercentage(v), 1).ToString());
            AddValue(sCCosinusOffset, "0x2341", "0x02", "%", () => _settings.LinearHall2Offset, v => _settings.LinearHall2Offset = v, v => Math.Round(toPercentage(v), 1).ToString());
            AddValue(sCSinusGain, "0x2342", "0x01", "%", () => _settings.LinearGain1, v => _settings.LinearGain1 = v, v => Math.Round(toPercentage(v), 1).ToString());
            AddValue(sCCosinusGain, "0x2342", "0x02", "%", () => _settings.LinearGain2, v => _settings.LinearGain2 = v, v => Math.Round(toPercentage(v), 1).ToString());
        }

        protected override void OnValuesChanged()
        {
            base.OnValuesChanged();
            OnCreateTrajectory(null);
        }

        /// <summary>
        /// Percentage of the 16-bit range (the review rows show it with one decimal, as the
        /// calibration gives it).
        /// </summary>
        private double toPercentage(string value)
        {
            return ToNumber(value) * 100.0 / FULL_SCALE;
        }

        private string fromPercentage(double percentage)
        {
            return FromNumber(percentage * FULL_SCALE / 100.0, DataTypeValue.UNSIGNED16);
        }
    }
}
