/*
 * Holds an optional sine and cosine pair for a chart value, and each setter raises a change
 * notification with its property name so bound views update.
 */
using System.Windows;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls;

namespace MCSettings.Models
{
    public class SinCosChartValue : ViewModelBase
    {
        private double? _sinus;
        private double? _cosinus;

        /// <summary>
        /// The parameterless form leaves both values null until they are set.
        /// </summary>
        public SinCosChartValue() { _sinus = null; _cosinus = null; }
        public SinCosChartValue(double sinus, double cosinus) { _sinus = sinus; _cosinus = cosinus; }

        public double? Sinus
        {
            get { return _sinus; }
            set { _sinus = value; OnPropertyChanged("Sinus"); }
        }

        public double? Cosinus
        {
            get { return _cosinus; }
            set { _cosinus = value; OnPropertyChanged("Cosinus"); }
        }
    }
}
