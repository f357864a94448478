/*
 * Models one register plotted on the scope. It holds the device object, its register type, value
 * and time units, a color with a matching brush, visibility, enable and delete flags, and a
 * collection of chart points. Each channel is assigned to one of four fixed charts, "Chart1" to
 * "Chart4"; changing that choice runs an injected command with ChartDelegates.UpdateChannels. The
 * copy constructor shares the source's reference-type state instead of duplicating it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using MCManager.Models;

namespace MCTools.Models
{
    public class ScopeRegisterChannel : ViewModelBase, IScopeChannel
    {
        private RadObservableCollection<ScopeChartPoint> _chartPoints;
        private System.Windows.Media.Color _color;
        private System.Windows.Media.SolidColorBrush _brush;
        private bool _isHidden;
        private MCObject _object;
        private RegisterType _regType;
        private string _sUnits;
        private string _sTimeUnits;
        private bool _bIsChannelEnabled;
        private bool _deleteEnabled;
        private ICommand _callChartViewDelegateCommand;
        private string _sSelectedChart;
        private ObservableCollection<string> _availableCharts;

        /// <summary>
        /// Creates a visible, enabled, deletable channel with a GreenYellow color, no chart command
        /// and "Chart1" selected.
        /// </summary>
        public ScopeRegisterChannel(MCObject mc_obj, RegisterType reg_type, string sUnits, string sTimeUnits)
        {
            _color = System.Windows.Media.Colors.GreenYellow; // Default value
            _brush = new SolidColorBrush(_color);
            _isHidden = false;
            _object = mc_obj;
            _regType = reg_type;
            _sUnits = sUnits;
            _sTimeUnits = sTimeUnits;
            _bIsChannelEnabled = true;
            _deleteEnabled = true;
            _callChartViewDelegateCommand = null;

            this.CreateAvailableCharts();
        }

        /// <summary>
        /// Same as the first constructor, except that the caller chooses the color.
        /// </summary>
        public ScopeRegisterChannel(MCObject mc_obj, System.Windows.Media.Color channel_color, RegisterType reg_type, string sUnits, string sTimeUnits)
        {
            _color = channel_color;
            _brush = new SolidColorBrush(_color);
            _isHidden = false;
            _object = mc_obj;
            _regType = reg_type;
            _sUnits = sUnits;
            _sTimeUnits = sTimeUnits;
            _bIsChannelEnabled = true;
            _deleteEnabled = true;
            _callChartViewDelegateCommand = null;

            this.CreateAvailableCharts();
        }


        /// <summary>
        /// Copies field by field, so the brush, chart point collection, command and device object
        /// are shared with the source. A Color change on either channel recolors the shared brush
        /// for both, and points added to one appear in the other. If the source has not created its
        /// points yet, each channel later creates its own.
        /// </summary>
        public ScopeRegisterChannel(ScopeRegisterChannel channel)
        {
            _color = channel._color;
            _brush = channel._brush;
            _isHidden = channel._isHidden;
            _object = channel._object;
            _regType = channel._regType;
            _sUnits = channel._sUnits;
            _sTimeUnits = channel._sTimeUnits;
            _chartPoints = channel._chartPoints;
            _bIsChannelEnabled = channel._bIsChannelEnabled;
            _deleteEnabled = channel._deleteEnabled;
            _callChartViewDelegateCommand = channel._callChartViewDelegateCommand;

            // CreateAvailableCharts resets the selection to "Chart1", so the source's selection
            // has to be copied after it.
            this.CreateAvailableCharts();

            _sSelectedChart = channel._sSelectedChart;
        }

        public string DisplayName
        {
            get
            {
                // Empty when no object is attached.
                if (_object == null)
                {
                    return string.Empty;
                }

                return _object.Name;
            }
        }

        public string ChannelType
        {
            get
            {
                // The same constant for every register channel.
                return @"_REGISTER_";
            }
        }

        public bool ChannelEnabled
        {
            get
            {
                return _bIsChannelEnabled;
            }
            set
            {
                _bIsChannelEnabled = value;
                this.OnPropertyChanged("ChannelEnabled");
            }
        }

        public RegisterType Type
        {
            get
            {
                return _regType;
            }
        }

        public string Units
        {
            get
            {
                return _sUnits;
            }
            set
            {
                _sUnits = value;
                OnPropertyChanged("Units");
            }
        }

        public string TimeUnits
        {
            get
            {
                return _sTimeUnits;
            }
            set
            {
                _sTimeUnits = value;
                OnPropertyChanged("TimeUnits");
            }
        }

        public ICommand CallChartViewDelegateCommand
        {
            get
            {
                return _callChartViewDelegateCommand;
            }
            set
            {
                _callChartViewDelegateCommand = value;
                OnPropertyChanged("CallChartViewDelegateCommand");
            }
        }

        public string SelectedChart
        {
            get
            {
                return _sSelectedChart;
            }
            set
            {
                _sSelectedChart = value;
                OnPropertyChanged("SelectedChart");

                // Updating Charts
                if (_callChartViewDelegateCommand != null)
                {
                    // The command runs only when one has been injected. Constructors set the
                    // selection directly through CreateAvailableCharts, so it never fires during
                    // construction.
                    _callChartViewDelegateCommand.Execute(ChartDelegates.UpdateChannels);
                }
            }
        }

        public ObservableCollection<string> AvailableCharts
        {
            get
            {
                return _availableCharts;
            }
            set
            {
                _availableCharts = value;
                OnPropertyChanged("AvailableCharts");
            }
        }

        public RadObservableCollection<ScopeChartPoint> ChartPoints
        {
            get
            {
                // Created on first read when none is set, so reading never returns null; assigning
                // null puts it back into that state.
                if (_chartPoints == null)
                {
                    _chartPoints = new RadObservableCollection<ScopeChartPoint>();
                }
                return _chartPoints;
            }
            set
            {
                _chartPoints = value;
                OnPropertyChanged("ChartPoints");
            }
        }

        public System.Windows.Media.SolidColorBrush ChannelBrush
        {
            get
            {
                return _brush;
            }
        }

        public System.Windows.Media.Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                // Changes the existing brush in place rather than replacing it, so bindings to
                // ChannelBrush see the new color without a ChannelBrush notification.
                _brush.Color = value;
                OnPropertyChanged("Color");
            }
        }

        public bool IsHidden
        {
            get
            {
                return _isHidden;
            }
            set
            {
                _isHidden = value;
                OnPropertyChanged("IsHidden");
                OnPropertyChanged("Visible"); // IMPORTANT - modify visibility from Chart
            }
        }

        /// <summary>
        /// Visibility Converted to Visibility enum
        /// </summary>
        public System.Windows.Visibility Visible
        {
            get
            {
                // Derived from _isHidden alone, which is why the IsHidden setter also raises a
                // notification for Visible.
                if (_isHidden == true)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public string DeleteImage
        {
            get
            {
                // Relative image path for the delete action, exposed for binding.
                return @"../Resources/remove.png";
            }
        }

        public bool DeleteEnabled
        {
            get
            {
                return _deleteEnabled;
            }
            set
            {
                _deleteEnabled = value;
                OnPropertyChanged("DeleteEnabled");
            }
        }

        public MCObject Object
        {
            get
            {
                return _object;
            }
            set
            {
                _object = value;
                OnPropertyChanged("Object");
            }
        }

        // Charts Methods
        private void CreateAvailableCharts()
        {
            // Always four entries, "Chart1" to "Chart4"; the call replaces any earlier collection.
            _availableCharts = new ObservableCollection<string>();
            for (int i = 0; i < 4; i++)
            {
                _availableCharts.Add("Chart" + (i + 1).ToString());
            }

            // First default Chart
            _sSelectedChart = _availableCharts.ElementAt<string>(0);
            // The field is set directly, so the selection notification is raised by hand and the
            // chart command is not run.
            OnPropertyChanged("SelectedChart");
        }

    }
}
