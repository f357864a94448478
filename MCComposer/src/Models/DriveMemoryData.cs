/*
 * Holds one category label and a numeric value as a bindable pair; each setter stores the new
 * value and then raises a change notification through the Telerik ViewModelBase so bound controls
 * refresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace MCComposer.Models
{
    public class DriveMemoryData : Telerik.Windows.Controls.ViewModelBase
    {
        #region members
        private string _sCategory; 
        private double _dValue;
        #endregion

        #region constructor
        /// <summary>
        /// The constructor assigns the fields directly, so no change notification is raised for the
        /// initial values.
        /// </summary>
        public DriveMemoryData(string sCategory, double dValue)
        {
            _sCategory = sCategory;
            _dValue = dValue;
        }
        #endregion

        #region properties
        public string Category
        {
            get
            {
                return _sCategory;
            }
            set
            {
                _sCategory = value;
                OnPropertyChanged("Category");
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
