/*
 * A chart sample pairing a time with a value. Each property setter stores the number and raises a
 * change notification through the Telerik ViewModelBase, so a bound chart updates when a point is
 * edited.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace MCSettings.Models
{
    public class ChartPoint : ViewModelBase
    {
        private double _dTime;
        private double _dValue;

        /// <summary>
        /// Writes the fields directly, so creating a point raises no change notifications.
        /// </summary>
        public ChartPoint(double dTime, double dValue)
        {
            this._dTime = dTime;
            this._dValue = dValue;
        }
        #region Properties
        public double Time
        {
            get
            {
                return _dTime;
            }
            set
            {
                _dTime = value;
                OnPropertyChanged("Time");
            }
        }

        public double Value
        {
            get
            {
                return _dValue;
            }
            set
            {
                _dValue = value;
                OnPropertyChanged("Value");
            }
        }
        #endregion
    }
}
