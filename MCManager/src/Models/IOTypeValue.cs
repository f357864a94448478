/*
 * One row of the I/O page: a digital input or output (state, polarity, function) or an analog
 * input or output (value, range, units). The row's colours are brushes the page sets; they are
 * kept as plain objects so the class loads without the WPF presentation assemblies.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace MCManager.Models
{
    /// <summary>
    /// Called when the user changes the state of a digital output.
    /// </summary>
    public delegate void DOUpdateDelegate(uint index, bool state);

    public class IOTypeValue : INotifyPropertyChanged
    {
        /// <summary>
        /// Range and resolution of an analog input, from its 2-bit jumper setting.
        /// </summary>
        public enum AnalogInputTypes
        {
            the0_10v12b,
            the4_20mA12b,
            the0_10v10b,
            the4_20mA10b
        }

        private uint _index;
        private string _name;
        private string _description;
        private string _units;
        private string _valueUnits;
        private string _valueUnitsGauge;
        private uint _value;
        private bool _state;
        private bool _activeHighPolarity;
        private uint _adcBits;
        private int _analogMinValue;
        private int _analogMaxValue;
        private string _selectedDInputMode;
        private string _selectedDOutputMode;
        private ObservableCollection<string> _availableDInputModes;
        private ObservableCollection<string> _availableDOutputModes;
        private object _digitalInputColor;
        private object _digitalOutputColor;
        private object _polarityColor;
        private object _analogOutputColor;

        public event PropertyChangedEventHandler PropertyChanged;

        public IOTypeValue()
        {
            _availableDInputModes = new ObservableCollection<string>();
            _availableDOutputModes = new ObservableCollection<string>();
        }

        /// <summary>
        /// Copy of another row (values, modes and colours; not its output delegate).
        /// </summary>
        public IOTypeValue(IOTypeValue other)
        {
            _index = other._index;
            _name = other._name;
            _description = other._description;
            _units = other._units;
            _valueUnits = other._valueUnits;
            _valueUnitsGauge = other._valueUnitsGauge;
            _value = other._value;
            _state = other._state;
            _activeHighPolarity = other._activeHighPolarity;
            _adcBits = other._adcBits;
            _analogMinValue = other._analogMinValue;
            _analogMaxValue = other._analogMaxValue;
            _selectedDInputMode = other._selectedDInputMode;
            _selectedDOutputMode = other._selectedDOutputMode;
            _availableDInputModes = new ObservableCollection<string>(other._availableDInputModes);
            _availableDOutputModes = new ObservableCollection<string>(other._availableDOutputModes);
            _digitalInputColor = other._digitalInputColor;
            _digitalOutputColor = other._digitalOutputColor;
            _polarityColor = other._polarityColor;
            _analogOutputColor = other._analogOutputColor;
        }

        public uint Index
        {
            get { return _index; }
            set { _index = value; OnPropertyChanged("Index"); }
        }

        /// <summary>Short name, e.g. "GPI3", "HS_GPI1", "GPO2", "AIN1", "AOUT1".</summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>Long name, e.g. "Digital Output 2"; names the row in the review.</summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }

        public string Units
        {
            get { return _units; }
            set { _units = value; OnPropertyChanged("Units"); }
        }

        public string ValueUnits
        {
            get { return _valueUnits; }
            set { _valueUnits = value; OnPropertyChanged("ValueUnits"); }
        }

        public string ValueUnitsGauge
        {
            get { return _valueUnitsGauge; }
            set { _valueUnitsGauge = value; OnPropertyChanged("ValueUnitsGauge"); }
        }

        public uint Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }

        /// <summary>
        /// State of a digital input or output; a change is passed to DOUpdateDelegate.
        /// </summary>
        public bool State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
                if (DOUpdateDelegate != null)
                {
                    DOUpdateDelegate(_index, value);
                }
            }
        }

        /// <summary>Set when the output's state is changed by the user; null for none.</summary>
        public DOUpdateDelegate DOUpdateDelegate { get; set; }

        public bool ActiveHighPolarity
        {
            get { return _activeHighPolarity; }
            set
            {
                _activeHighPolarity = value;
                OnPropertyChanged("ActiveHighPolarity");
                OnPropertyChanged("ActiveLowPolarity");
            }
        }

        /// <summary>The opposite of ActiveHighPolarity.</summary>
        public bool ActiveLowPolarity
        {
            get { return !_activeHighPolarity; }
            set { ActiveHighPolarity = !value; }
        }

        public uint ADCBits
        {
            get { return _adcBits; }
            set { _adcBits = value; OnPropertyChanged("ADCBits"); }
        }

        public int AnalogMinValue
        {
            get { return _analogMinValue; }
            set { _analogMinValue = value; OnPropertyChanged("AnalogMinValue"); }
        }

        public int AnalogMaxValue
        {
            get { return _analogMaxValue; }
            set { _analogMaxValue = value; OnPropertyChanged("AnalogMaxValue"); }
        }

        /// <summary>Function of a digital input, e.g. "None", "Home Switch".</summary>
        public string SelectedDInputMode
        {
            get { return _selectedDInputMode; }
            set { _selectedDInputMode = value; OnPropertyChanged("SelectedDInputMode"); }
        }

        /// <summary>Function of a digital output, e.g. "None", "Brake".</summary>
        public string SelectedDOutputMode
        {
            get { return _selectedDOutputMode; }
            set { _selectedDOutputMode = value; OnPropertyChanged("SelectedDOutputMode"); }
        }

        public ObservableCollection<string> AvailableDInputModes
        {
            get { return _availableDInputModes; }
            set { _availableDInputModes = value; OnPropertyChanged("AvailableDInputModes"); }
        }

        public ObservableCollection<string> AvailableDOutputModes
        {
            get { return _availableDOutputModes; }
            set { _availableDOutputModes = value; OnPropertyChanged("AvailableDOutputModes"); }
        }

        public Brush DigitalInputColor
        {
            get { return (Brush)_digitalInputColor; }
            set { _digitalInputColor = value; OnPropertyChanged("DigitalInputColor"); }
        }

        public Brush DigitalOutputColor
        {
            get { return (Brush)_digitalOutputColor; }
            set { _digitalOutputColor = value; OnPropertyChanged("DigitalOutputColor"); }
        }

        public Brush PolarityColor
        {
            get { return (Brush)_polarityColor; }
            set { _polarityColor = value; OnPropertyChanged("PolarityColor"); }
        }

        public Brush AnalogOutputColor
        {
            get { return (Brush)_analogOutputColor; }
            set { _analogOutputColor = value; OnPropertyChanged("AnalogOutputColor"); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
