/*
 * Holds one chart point as two doubles and, through the Telerik ViewModelBase, raises a
 * property-change notification named after whichever coordinate is set.
 */
using Telerik.Windows.Controls;

namespace MCSettings.Models
{
    public class LoopChartPoint : ViewModelBase
    {
        private double _xValue;
        private double _yValue;

        /// <summary>
        /// Writes the fields directly, so no notification is raised for the starting values.
        /// </summary>
        public LoopChartPoint(double x_value, double y_value)
        {
            _xValue = x_value;
            _yValue = y_value;
        }

        public double XValue
        {
            get
            {
                return _xValue;
            }
            set
            {
                _xValue = value;
                // Raises on every set, including when the value is unchanged.
                this.OnPropertyChanged("XValue");
            }
        }

        public double YValue
        {
            get
            {
                return _yValue;
            }
            set
            {
                _yValue = value;
                this.OnPropertyChanged("YValue");
            }
        }
    }
}
