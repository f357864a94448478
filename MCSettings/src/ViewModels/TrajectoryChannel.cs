using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using System.Windows.Media;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Class that describes a channel (axis) with different trajectory points to be
    /// plotted in a 2D Chart.
    /// The observable collection of chart points can be sent directly, so
    /// the creation of such list (and their update every sample time) is dealt
    /// outside the class itself.
    /// </summary>
    public class TrajectoryChannel : ViewModelBase
    {
        private string _name;
        private bool _visible;
        private Brush _channelBrush;

        private RadObservableCollection<TrajectoryChartPoint> _chartPoints;

        public TrajectoryChannel(string name, bool visible, Brush channel_brush)
        {
            _name = name;
            _visible = visible;
            _channelBrush = channel_brush;

            _chartPoints = new RadObservableCollection<TrajectoryChartPoint>();

        }

        #region Accessors
        public Brush ChannelBrush
        {
            get { return _channelBrush; }
            set
            {
                _channelBrush = value;
                base.OnPropertyChanged("ChannelBrush");
            }
        }

        public RadObservableCollection<TrajectoryChartPoint> ChartPoints
        {
            get { return _chartPoints; }
            set
            {
                _chartPoints = value;
                base.OnPropertyChanged("ChartPoints");
            }
        }
        #endregion

        public void clearPoints()
        {
            if (_chartPoints != null)
            {
                _chartPoints.Clear();
            }
        }

    }

    public class TrajectoryChartPoint
    {
        /** X-values */
        private double _time;
        /** Y-values */
        private double _value;

        
        public TrajectoryChartPoint(double time, double value)
        {
            _time = time;
            _value = value;
        }

        #region Accessors

        public double Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public double Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion
    }
}
