/*
 * Builds a fixed pair of linear chart axes, a green-yellow one on the left and a cornflower-blue
 * one on the right, and exposes them as primary and secondary. The list is filled once in the
 * constructor and never changed afterwards.
 */
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Linq;

using Telerik.Windows.Controls.ChartView;
using Telerik.Charting;

namespace MCTools.Models
{
    public class TrajectoryAxis
    {
        private ObservableCollection<LinearAxis> _axisList;

        #region constructor

        public TrajectoryAxis() 
        {
            createAxisList();
        }

        #endregion

        #region properties

        public LinearAxis PrimaryAxis
        {
            // Index 0 is the left axis and index 1 is the right one; both exist as soon as the
            // constructor has run, so neither getter can go out of range.
            get { return _axisList.ElementAt(0); }
        }

        public LinearAxis SecondaryAxis
        {
            get { return _axisList.ElementAt(1); }
        }
        #endregion

        #region private methods

        private void createAxisList()
        {
            _axisList = new ObservableCollection<LinearAxis>();

            LinearAxis primaryAxis = new LinearAxis 
            {
                HorizontalLocation = AxisHorizontalLocation.Left,
                ElementBrush = new SolidColorBrush(Colors.GreenYellow)
            };
            _axisList.Add(primaryAxis);

            LinearAxis secondaryAxis = new LinearAxis
            {
                HorizontalLocation = AxisHorizontalLocation.Right,
                ElementBrush = new SolidColorBrush(Colors.CornflowerBlue)
            };
            _axisList.Add(secondaryAxis);

        }

        #endregion
    }
}
