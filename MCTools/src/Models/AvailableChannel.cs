/*
 * Describes one controller register that can be chosen as a scope channel, wrapping an MCObject
 * with its display colour, units, register kind and target chart. Property setters raise change
 * notifications through ViewModelBase so bound grid rows refresh. Each instance owns its own list
 * of four chart names, built in the constructor, with the first chart selected by default.
 */
using System;
using System.Linq;
using MCManager.Models;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace MCTools.Models
{
    public class AvailableChannel : ViewModelBase
    {
        #region Properties

        private bool _selected;
        private MCObject _object;
        /// <summary>
        /// Empty string means there is no parent register, and Name tests exactly that to decide
        /// whether to add a prefix.
        /// </summary>
        private string _sParentRegisterName = String.Empty;
        private Color _color;
        private RegisterType _regType;
        private string _sUnits;
        private string _sTimeUnits;
        private string _sSelectedChart;
        private ObservableCollection<string> _availableCharts;

        #endregion

        #region Constructors

        public AvailableChannel(MCObject obj, string parentRegisterName, RegisterType reg_type, string sUnits, string sTimeUnits, Color channelColor)
        {
            _selected = false;
            _object = obj;
            _regType = reg_type;
            _sUnits = sUnits;
            _sTimeUnits = sTimeUnits;
            _color = channelColor;
            _sParentRegisterName = parentRegisterName;
            // Runs in the constructor so SelectedChart and AvailableCharts are never null when
            // first bound.
            CreateAvailableCharts();
        }

        #endregion

        #region Methods

        private void CreateAvailableCharts()
        {
            _availableCharts = new ObservableCollection<string>();
            // Produces "Chart1" through "Chart4"; adding one to i makes the names start at 1.
            for (int i = 0; i < 4; i++)
            {
                _availableCharts.Add("Chart" + (i+1).ToString());
            }
            _sSelectedChart = _availableCharts.ElementAt<string>(0);
            // Raised by hand because the backing field is set directly, bypassing the
            // SelectedChart setter.
            OnPropertyChanged("SelectedChart");
        }

        #endregion

        #region Public interface

        public bool IsSelected
        {
            get { return _selected; }
            set { _selected = value; OnPropertyChanged("IsSelected"); }
        }

        public string Index
        {
            // Index, SubIndex and Name read through to the wrapped object, so a null obj given to
            // the constructor makes these getters throw.
            get { return _object.Index; }
        }

        public string SubIndex
        {
            get { return _object.SubIndex; }
        }

        public string Name
        {
            get
            {
                // For example, parent "Axis1" and object name "Pos" yield "Axis1 - Pos"; with no
                // parent only "Pos" is returned.
                if (_sParentRegisterName != String.Empty)
                {
                    return (_sParentRegisterName + " - " + _object.Name);
                }
                else
                {
                    return _object.Name;
                }
            }
        }

        public string ParentRegisterName
        {
            // Write-only and raises no notification, so a bound Name does not refresh when this
            // changes.
            set { _sParentRegisterName = value; }
        }

        public MCObject MCObj
        {
            get { return _object; }
        }

        public RegisterType RegType
        {
            get { return _regType; }
        }

        public Color ChannelColor
        {
            get { return _color; }
            set { _color = value; OnPropertyChanged("ChannelColor"); }
        }

        public string Units
        {
            get { return _sUnits; }
            set { _sUnits = value; OnPropertyChanged("Units"); }
        }

        public string TimeUnits
        {
            get { return _sTimeUnits; }
            set { _sTimeUnits = value; OnPropertyChanged("TimeUnits"); }
        }

        public string SelectedChart
        {
            get { return _sSelectedChart; }
            set { _sSelectedChart = value; OnPropertyChanged("SelectedChart"); }
        }

        public ObservableCollection<string> AvailableCharts
        {
            get { return _availableCharts; }
            set { _availableCharts = value; OnPropertyChanged("AvailableCharts");  }
        }

        #endregion
    }
}
