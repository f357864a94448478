/*
 * The motor page: phase resistance (0x2701/01, mOhm) and inductance (0x2701/02, 10 uH), rated
 * current (0x6075, mA) and torque (0x6076, mNm), and maximum speed (0x6080, in the velocity user
 * unit). Rated torque = torque constant x rated current: while the values are linked, the one
 * chosen to be calculated follows the other two. The page opens the motor phases check.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MCManager.Models;
using MCSettings.Views;
using Microsoft.Practices.Prism.Commands;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Resistance, inductance, rated current and rated torque are native strings shown unchanged
    /// through ToNumber; only the maximum speed is converted to a user unit. The torque constant is
    /// a plain double kept in the motor settings.
    /// </summary>
    public class MotorSettingsViewModel : SettingsPageViewModel
    {
        /// <summary>
        /// The same display-name constant ties each value registered in CreateValues to its colour
        /// and to its visibility lookup.
        /// </summary>
        private const string sCMotorResistance = "Motor resistance";
        private const string sCMotorInductance = "Motor inductance";
        private const string sCMotorRatedCurrent = "Motor rated current";
        private const string sCMotorRatedTorque = "Motor rated torque";
        private const string sCMaxMotorSpeed = "Max motor speed";

        /// <summary>
        /// Which of rated torque, torque constant and rated current is calculated from the others.
        /// </summary>
        public enum CalculateAutomatically
        {
            None,
            RatedTorque,
            TorqueConstant,
            RatedCurrent
        }

        private SettingsMotor _settings;
        /// <summary>
        /// False by default, so nothing is calculated until the user links the values.
        /// </summary>
        private bool _areParameterValuesRelated;
        /// <summary>
        /// The value currently being calculated. It is None while the values are unlinked, even
        /// though the last choice is remembered separately.
        /// </summary>
        private CalculateAutomatically _parameterCalculatedAutomatically;
        /// <summary>
        /// Backing fields for the equation the view shows; both operator visibilities start
        /// collapsed.
        /// </summary>
        private Visibility _isDivisionOperation;
        private Visibility _isProductOperation;
        private string _leftHandSideText;
        private string _rightHandSideLeftText;
        private string _rightHandSideRightText;
        private string _rightHandSideTopText;
        private string _rightHandSideBottomText;

        public MotorSettingsViewModel()
        {
            // A placeholder with no drive data; CreateValues replaces it with the drive's motor
            // settings.
            _settings = new SettingsMotor(null);
            _parameterCalculatedAutomatically = CalculateAutomatically.None;
            // Rated torque is the default choice, so the first link calculates rated torque from
            // the torque constant and the rated current.
            LastParameterCalculatedAutomatically = CalculateAutomatically.RatedTorque;
            _isDivisionOperation = Visibility.Collapsed;
            _isProductOperation = Visibility.Collapsed;
            CheckMotorCommand = new DelegateCommand<object>(OnCheckMotor);
        }

        #region Properties

        public string HeaderImage
        {
            get { return (string)ResourceNames.ImageConverter.Convert(null, null, ResourceNames.MotorImage, null); }
        }

        public double MotorResistance
        {
            get { return ToNumber(_settings.MotorResistance); }
            // The value is shown and stored raw, in mOhm, as UNSIGNED16.
            set { _settings.MotorResistance = FromNumber(value, DataTypeValue.UNSIGNED16); OnValueEdited("MotorResistance"); }
        }

        public Brush MotorResistanceColor
        {
            get { return ValueColor(sCMotorResistance); }
        }

        public double MotorInductance
        {
            // The value is in units of 10 uH, so a value of 25 means 250 uH.
            get { return ToNumber(_settings.MotorInductance); }
            set { _settings.MotorInductance = FromNumber(value, DataTypeValue.UNSIGNED16); OnValueEdited("MotorInductance"); }
        }

        public Brush MotorInductanceColor
        {
            get { return ValueColor(sCMotorInductance); }
        }

        /// <summary>
        /// Rated current in mA.
        /// </summary>
        public double MotorRatedCurrent
        {
            get { return ToNumber(_settings.MotorRatedCurrent); }
            set
            {
                // The order of these steps matters: the value is stored and notified, the warning
                // refreshed, and only then the related value worked out. Passing RatedCurrent
                // means an edit to the calculated value itself is never overwritten.
                _settings.MotorRatedCurrent = FromNumber(value, DataTypeValue.UNSIGNED32);
                OnValueEdited("MotorRatedCurrent");
                OnPropertyChanged("MotorRatedCurrentWarningVisibility");
                calculateRelatedValue(CalculateAutomatically.RatedCurrent);
            }
        }

        public Brush MotorRatedCurrentColor
        {
            get { return ValueColor(sCMotorRatedCurrent); }
        }

        /// <summary>
        /// Rated torque in mNm.
        /// </summary>
        public double MotorRatedTorque
        {
            get { return ToNumber(_settings.MotorRatedTorque); }
            set
            {
                _settings.MotorRatedTorque = FromNumber(value, DataTypeValue.UNSIGNED32);
                OnValueEdited("MotorRatedTorque");
                calculateRelatedValue(CalculateAutomatically.RatedTorque);
            }
        }

        public Brush MotorRatedTorqueColor
        {
            get { return ValueColor(sCMotorRatedTorque); }
        }

        /// <summary>
        /// Torque constant in mNm/A; the drive has no object for it.
        /// </summary>
        public double TorqueConstant
        {
            get { return _settings.TorqueConstant; }
            set
            {
                // There is no drive object for the torque constant, so it raises a plain property
                // change instead of OnValueEdited.
                _settings.TorqueConstant = value;
                OnPropertyChanged("TorqueConstant");
                calculateRelatedValue(CalculateAutomatically.TorqueConstant);
            }
        }

        public double MaxMotorSpeed
        {
            get { return VelocityToUser(_settings.MaxMotorSpeed); }
            set
            {
                // Stored in native velocity units as UNSIGNED32, the units that the limits page
                // compares its profile velocity against.
                _settings.MaxMotorSpeed = VelocityToNative(value, DataTypeValue.UNSIGNED32);
                OnValueEdited("MaxMotorSpeed");
            }
        }

        public Brush MaxMotorSpeedColor
        {
            get { return ValueColor(sCMaxMotorSpeed); }
        }

        /// <summary>
        /// True while rated torque, torque constant and rated current are kept related: linking
        /// calculates again the value last chosen, unlinking calculates none.
        /// </summary>
        public bool AreParameterValuesRelated
        {
            get { return _areParameterValuesRelated; }
            set
            {
                _areParameterValuesRelated = value;
                // Linking restores the remembered choice; unlinking sets None, and
                // calculateRelatedValue then returns at once because the values are no longer
                // related.
                _parameterCalculatedAutomatically = value ? LastParameterCalculatedAutomatically : CalculateAutomatically.None;
                OnPropertyChanged("AreParameterValuesRelated");
                // Passing None never matches a real choice, so linking recalculates straight away.
                // For example, with a constant of 50 mNm/A and a current of 2000 mA, the rated
                // torque becomes 100 mNm.
                calculateRelatedValue(CalculateAutomatically.None);
            }
        }

        public CalculateAutomatically ParameterCalculatedAutomatically
        {
            get { return _parameterCalculatedAutomatically; }
            set
            {
                _parameterCalculatedAutomatically = value;
                // None is not remembered, so relinking later brings back the last real choice.
                if (value != CalculateAutomatically.None)
                {
                    LastParameterCalculatedAutomatically = value;
                }
                OnPropertyChanged("ParameterCalculatedAutomatically");
                // Recalculates the newly chosen value at once while the values are linked; while
                // unlinked, the guard in calculateRelatedValue stops it.
                calculateRelatedValue(CalculateAutomatically.None);
            }
        }

        /// <summary>
        /// Never None, because it is only set in the constructor and from a value other than None.
        /// </summary>
        public CalculateAutomatically LastParameterCalculatedAutomatically { get; private set; }

        public Visibility IsDivisionOperation
        {
            get { return _isDivisionOperation; }
            set { _isDivisionOperation = value; OnPropertyChanged("IsDivisionOperation"); }
        }

        public Visibility IsProductOperation
        {
            get { return _isProductOperation; }
            set { _isProductOperation = value; OnPropertyChanged("IsProductOperation"); }
        }

        public string LeftHandSideText
        {
            get { return _leftHandSideText; }
            set { _leftHandSideText = value; OnPropertyChanged("LeftHandSideText"); }
        }

        public string RightHandSideLeftText
        {
            get { return _rightHandSideLeftText; }
            set { _rightHandSideLeftText = value; OnPropertyChanged("RightHandSideLeftText"); }
        }

        public string RightHandSideRightText
        {
            get { return _rightHandSideRightText; }
            set { _rightHandSideRightText = value; OnPropertyChanged("RightHandSideRightText"); }
        }

        public string RightHandSideTopText
        {
            get { return _rightHandSideTopText; }
            set { _rightHandSideTopText = value; OnPropertyChanged("RightHandSideTopText"); }
        }

        public string RightHandSideBottomText
        {
            get { return _rightHandSideBottomText; }
            set { _rightHandSideBottomText = value; OnPropertyChanged("RightHandSideBottomText"); }
        }

        public string MotorRatedTorqueText
        {
            get { return "Rated torque"; }
        }

        public string TorqueConstantText
        {
            get { return "Torque constant"; }
        }

        public string MotorRatedCurrentText
        {
            get { return "Rated current"; }
        }

        #endregion

        #region Warnings

        public string MotorRatedCurrentWarningMessage
        {
            get { return "Motor rated current is not set: currents are given in thousandths of it"; }
        }

        public Visibility MotorRatedCurrentWarningVisibility
        {
            // Requires the rated current row to be visible and the current to be zero or less;
            // both conditions must hold.
            get { return ((ValueVisibility(sCMotorRatedCurrent) == Visibility.Visible) && (MotorRatedCurrent <= 0)) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string PeakCurrentWarningMessage
        {
            get { return "The drive has no peak current setting"; }
        }

        /// <summary>
        /// The drive has no peak current, peak time or cycle time objects: nothing to warn about.
        /// </summary>
        public Visibility PeakCurrentWarningVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public string PeakTimeWarningMessage
        {
            get { return "The drive has no peak time setting"; }
        }

        public Visibility PeakTimeWarningVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public string CycleTimeWarningMessage
        {
            get { return "The drive has no cycle time setting"; }
        }

        public Visibility CycleTimeWarningVisibility
        {
            get { return Visibility.Collapsed; }
        }

        #endregion

        #region Commands

        public ICommand CheckMotorCommand { get; private set; }

        /// <summary>
        /// Opens the motor phases check of this drive.
        /// </summary>
        public void OnCheckMotor(object arg)
        {
            // Opens the check window with a null argument.
            ShowCheckWindow<MotorPhasesWindow>(null);
        }

        #endregion

        protected override string PageTitle
        {
            get { return "Motor"; }
        }

        /// <summary>
        /// Runs with a drive attached and uses _myMC without a null check.
        /// </summary>
        protected override void CreateValues()
        {
            _settings = _myMC.ConfigHelper.MotorSettings;
            _myMC.UnitsConverter.calculateResolution();
            // These values are shown in native units, so ToDecimal is their formatter; only the
            // maximum speed goes through VelocityToUser.
            AddValue(sCMotorResistance, "0x2701", "0x01", "mOhm", () => _settings.MotorResistance, v => _settings.MotorResistance = v, ToDecimal);
            AddValue(sCMotorInductance, "0x2701", "0x02", "10 uH", () => _settings.MotorInductance, v => _settings.MotorInductance = v, ToDecimal);
            AddValue(sCMotorRatedCurrent, "0x6075", "0x00", "mA", () => _settings.MotorRatedCurrent, v => _settings.MotorRatedCurrent = v, ToDecimal);
            AddValue(sCMotorRatedTorque, "0x6076", "0x00", "mNm", () => _settings.MotorRatedTorque, v => _settings.MotorRatedTorque = v, ToDecimal);
            AddValue(sCMaxMotorSpeed, "0x6080", "0x00", VelocityUnits, () => _settings.MaxMotorSpeed, v => _settings.MaxMotorSpeed = v, v => VelocityToUser(v).ToString());
        }

        protected override void OnValuesChanged()
        {
            // Derives a missing torque constant from the drive's values: for example, 100 mNm and
            // 2000 mA give 100 × 1000 / 2000 = 50 mNm/A. A nonzero constant is kept as it is, and
            // a zero current leaves the constant at 0, which avoids dividing by zero.
            if ((_settings.TorqueConstant == 0) && (MotorRatedCurrent > 0))
            {
                _settings.TorqueConstant = MotorRatedTorque * 1000.0 / MotorRatedCurrent;
            }
            base.OnValuesChanged();
        }

        /// <summary>
        /// While the values are linked, works out the one chosen to be calculated from the other
        /// two (unless it is the one just edited): torque (mNm) = constant (mNm/A) x current (mA) / 1000.
        /// </summary>
        private void calculateRelatedValue(CalculateAutomatically edited)
        {
            // Returns when the values are unlinked, or when the calculated value is the one just
            // edited, so a typed value is never replaced.
            if (!_areParameterValuesRelated || (_parameterCalculatedAutomatically == edited))
            {
                return;
            }
            switch (_parameterCalculatedAutomatically)
            {
                case CalculateAutomatically.RatedTorque:
                    // For example, 50 mNm/A × 2000 mA / 1000 gives 100 mNm, written as UNSIGNED32.
                    _settings.MotorRatedTorque = FromNumber(TorqueConstant * MotorRatedCurrent / 1000.0, DataTypeValue.UNSIGNED32);
                    OnValueEdited("MotorRatedTorque");
                    break;
                case CalculateAutomatically.TorqueConstant:
                    // With a zero current the constant is left unchanged, which avoids dividing by
                    // zero.
                    if (MotorRatedCurrent > 0)
                    {
                        _settings.TorqueConstant = MotorRatedTorque * 1000.0 / MotorRatedCurrent;
                        OnPropertyChanged("TorqueConstant");
                    }
                    break;
                case CalculateAutomatically.RatedCurrent:
                    // With a zero constant the current is left unchanged. For example, 100 mNm ×
                    // 1000 / 50 mNm/A gives 2000 mA.
                    if (TorqueConstant > 0)
                    {
                        _settings.MotorRatedCurrent = FromNumber(MotorRatedTorque * 1000.0 / TorqueConstant, DataTypeValue.UNSIGNED32);
                        OnValueEdited("MotorRatedCurrent");
                        // The new current may cross zero, so the rated-current warning is
                        // refreshed as well.
                        OnPropertyChanged("MotorRatedCurrentWarningVisibility");
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
