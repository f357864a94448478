/*
 * Models one chart series as an observable list of plain X/Y points. The ChartPoints setter
 * notifies bindings when the whole list is swapped, and clearPoints empties the current list in
 * place. The points raise no change notifications of their own, so item changes reach bindings
 * only through the collection's add, remove and clear events.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Class that describes a channel (axis) with different trajectory points to be
    /// plotted in a 2D Chart.
    /// </summary>
    public class ColouredChartPointsChannel : ViewModelBase
    {

        private RadObservableCollection<ColouredChartPoint> _chartPoints;

        public ColouredChartPointsChannel()
        {
            _chartPoints = new RadObservableCollection<ColouredChartPoint>();
        }

        #region Accessors

        public RadObservableCollection<ColouredChartPoint> ChartPoints
        {
            get { return _chartPoints; }
            set
            {
                _chartPoints = value;
                base.OnPropertyChanged("ChartPoints");
            }
        }
        #endregion

        /// <summary>
        /// Clears in place instead of assigning a new collection, so anything bound to ChartPoints
        /// keeps the same instance and receives a collection-changed event. A null collection,
        /// which only the setter can produce, is skipped.
        /// </summary>
        public void clearPoints()
        {
            if (_chartPoints != null)
            {
                _chartPoints.Clear();
            }
        }
    }

    /// <summary>
    /// Plain value holder with no change notification; the constructor sets both coordinates.
    /// </summary>
    public class ColouredChartPoint
    {
        /** X-value */
        private double _xValue;
        /** Y-value */
        private double _yValue;

        public ColouredChartPoint(double xValue, double yValue)
        {
            _xValue = xValue;
            _yValue = yValue;
        }

        #region Accessors

        public double XValue
        {
            get { return _xValue; }
            set { _xValue = value; }
        }

        public double YValue
        {
            get { return _yValue; }
            set { _yValue = value; }
        }

        #endregion
    }
}
