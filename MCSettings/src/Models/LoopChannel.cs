/*
 * Holds one chart channel: a brush, a visibility flag and an observable list of LoopChartPoint
 * items that a chart can bind to. The seeded constructor fills the list with random sample points,
 * while the brush-only constructor leaves it empty for callers to fill. The brush and point-list
 * setters raise change notifications, and the visibility flag is set only in the constructors,
 * always to true.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace MCSettings.Models
{
    public class LoopChannel : ViewModelBase
    {
        private Brush _channelBrush;
        private bool _visible;
        private ObservableCollection<LoopChartPoint> _points;

        public LoopChannel(int seed, Brush channel_brush)
        {
            this._visible = true;
            this._channelBrush = channel_brush;
            this._points = new ObservableCollection<LoopChartPoint>();
            // Seeding from the current millisecond means two channels built within the same
            // millisecond get the same random sequence.
            Random rnd = new Random(DateTime.Now.Millisecond);
            // Adds 99 points with times 1 through 99; each value is seed times a random integer
            // from 1 to 9, so seed 5 gives values among 5, 10, up to 45.
            for (int i = 1; i < 100; i++)
            {
                _points.Add(new LoopChartPoint(i, (double)seed * rnd.Next(1, 10)));
                
            }
        }


        public LoopChannel(Brush channel_brush)
        {
            this._visible = true;
            this._channelBrush = channel_brush;
            this._points = new ObservableCollection<LoopChartPoint>();
        }
        #region Properties
        /// <summary>
        /// Maps the flag to Visible or Collapsed so XAML can bind Visibility directly; Collapsed
        /// also removes the channel from layout.
        /// </summary>
        public System.Windows.Visibility Visible
        {
            get
            {
                if (_visible)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Brush ChannelBrush
        {
            get
            {
                return this._channelBrush;
            }
            set
            {
                this._channelBrush = value;
                OnPropertyChanged("ChannelBrush");
            }
        }

        public ObservableCollection<LoopChartPoint> ChartPoints
        {
            get
            {
                return _points;
            }
            // Replacing the whole collection raises ChartPoints so bindings switch to the new
            // list; adds and removes inside the list are reported by the collection itself.
            set
            {
                _points = value;
                OnPropertyChanged("ChartPoints");
            }
        }
        #endregion
    }
}
