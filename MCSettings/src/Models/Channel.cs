/*
 * Holds one chart series: an observable list of ChartPoint values and the brush it is drawn with.
 * Replacing either property raises a property-change notification through ViewModelBase, so bound
 * chart controls pick up the new object.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using System.Windows.Media;

namespace MCSettings.Models
{
    /// <summary>
    /// Class that describes a channel with different chart points to be plotted in a 2D chart
    /// </summary>
    public class Channel : ViewModelBase
    {
        private Brush _channelBrush;

        private RadObservableCollection<ChartPoint> _chartPoints;

        public Channel()
        {
            // Each new channel is drawn in cornflower blue until ChannelBrush is set.
            _channelBrush = new System.Windows.Media.SolidColorBrush(Colors.CornflowerBlue);

            // Starts with an empty list, so ChartPoints is non-null unless the setter assigns
            // null.
            _chartPoints = new RadObservableCollection<ChartPoint>();

        }

        #region Accessors
        public RadObservableCollection<ChartPoint> ChartPoints
        {
            get { return _chartPoints; }
            set
            {
                _chartPoints = value;
                base.OnPropertyChanged("ChartPoints");
            }
        }

        public Brush ChannelBrush
        {
            get { return _channelBrush; }
            set
            {
                _channelBrush = value;
                base.OnPropertyChanged("ChannelBrush");
            }
        }
        #endregion

    }
}
