/*
 * Holds one chart point as up to three nullable values, Alpha, Beta and Gamma, where null marks a
 * value the point does not carry. The constructors set none, two or all three of them. Each
 * property setter raises a change notification through the Telerik ViewModelBase, so bindings pick
 * up a replaced value.
 */
using Telerik.Windows.Controls;

namespace MCSettings.Models
{
    /// <summary>
    /// Creates an object to indicate an item in the chart.
    /// </summary>
    public class AnalogChartValue : ViewModelBase
    {
        // Constructor
        public AnalogChartValue()
        {
            // A point made this way carries no values until its properties are set.
            _alpha = null;
            _beta = null;
            _gamma = null;
        }

        public AnalogChartValue(double alpha, double beta)
        {
            _alpha = alpha;
            _beta = beta;
            // A two-value point leaves Gamma null.
            _gamma = null;
        }

        public AnalogChartValue(double alpha, double beta, double gamma)
        {
            _alpha = alpha;
            _beta = beta;
            _gamma = gamma;
        }

        // Private members for the properties
        private double? _alpha;
        private double? _beta;
        private double? _gamma;

        // Properties
        public double? Alpha
        {
            get { return _alpha; }
            set
            {
                _alpha = value;
                OnPropertyChanged("Alpha");
            }
        }
        public double? Beta
        {
            get { return _beta; }
            set
            {
                _beta = value;
                OnPropertyChanged("Beta");
            }
        }
        public double? Gamma
        {
            get { return _gamma; }
            set
            {
                _gamma = value;
                OnPropertyChanged("Gamma");
            }
        }
    }
}
