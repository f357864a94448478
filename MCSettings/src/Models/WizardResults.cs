/*
 * Holds one row of the check grid: a parameter name with its actual and suggested values, all as
 * text. Each setter raises a change notice named after its property, so bound cells refresh, while
 * the constructors set the fields directly and raise none.
 */
namespace MCSettings.Models
{
	using Telerik.Windows.Controls;

    public class WizardResults : ViewModelBase
    {
        #region Properties

        private string _parameterName;
        public string ParameterName
        {
            get { return _parameterName; }
            set
            {
                _parameterName = value;
                // The string must match the property name exactly, or bound cells will not see the
                // change.
                OnPropertyChanged("ParameterName");
            }
        }

        private string _actualValue;
        public string ActualValue
        {
            get { return _actualValue; }
            set
            {
                _actualValue = value;
                OnPropertyChanged("ActualValue");
            }
        }

        private string _suggestedValue;
        public string SuggestedValue
        {
            get { return _suggestedValue; }
            set
            {
                _suggestedValue = value;
                OnPropertyChanged("SuggestedValue");
            }
        }
        #endregion

        /// <summary>
        /// The two-value form leaves the name empty rather than null, so a bound name cell shows
        /// blank.
        /// </summary>
        public WizardResults(string actualValue, string suggestedValue)
        {
            _actualValue = actualValue;
            _suggestedValue = suggestedValue;
            _parameterName = string.Empty;  
        }

        /// <summary>
        /// The name is stored as given, so a null passed here stays null.
        /// </summary>
        public WizardResults(string actualValue, string suggestedValue, string parameterName)
        {
            _actualValue = actualValue;
            _suggestedValue = suggestedValue;
            _parameterName = parameterName;
        }
    }
}
