/*
 * One curve of the Motion window's trajectory preview: its name, whether it is shown, the vertical
 * axis it is drawn against, its brush and its points. The points are filled and cleared by the
 * Motion window's view model.
 */
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Data;

namespace MCTools.Models
{
    public class TrajectoryChannel : ViewModelBase
    {
        private string _name;
        private bool _visible;
        private LinearAxis _channelAxis;
        private Brush _channelBrush;
        private RadObservableCollection<TrajectoryChartPoint> _chartPoints;

        public TrajectoryChannel(string name, bool visible, LinearAxis channel_axis, Brush channel_brush)
        {
            _name = name;
            _visible = visible;
            _channelAxis = channel_axis;
            _channelBrush = channel_brush;

            _chartPoints = new RadObservableCollection<TrajectoryChartPoint>();
        }

        #region Accessors
        public string Name
        {
            get { return _name; }
        }

        public bool IsVisible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public LinearAxis ChannelAxis
        {
            get { return _channelAxis; }
            set
            {
                _channelAxis = value;
                OnPropertyChanged("ChannelAxis");
            }
        }

        public Brush ChannelBrush
        {
            get { return _channelBrush; }
        }

        public RadObservableCollection<TrajectoryChartPoint> ChartPoints
        {
            get { return _chartPoints; }
        }
        #endregion

        public void clearPoints()
        {
            _chartPoints.Clear();
        }
    }
}
