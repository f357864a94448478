/*
 * The Units Converter window's model: a value of the drive in its native units (counts, counts/s,
 * counts/s², thousandths of the rated torque) and the same value in a user unit of the chosen
 * quantity, converted with the drive's UnitsConverter; editing either side updates the other.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MCManager.Models;

namespace MCManager.ViewModels
{
    public class UnitsConverterViewModel : INotifyPropertyChanged
    {
        private const string Position = "Position";
        private const string Velocity = "Velocity";
        private const string Acceleration = "Acceleration";
        private const string Torque = "Torque";

        private readonly UnitsConverter _converter;
        private readonly Dictionary<string, ObservableCollection<string>> _units;
        private string _sQuantity;
        private string _sSelectedUnits;
        private double _dNativeValue;
        private double _dUserValue;

        public UnitsConverterViewModel(MotionController mc)
        {
            _converter = mc.UnitsConverter;
            // Reads the sensor resolutions, feed constant and rated torque and current from the
            // drive before any conversion; while these are 0 every factor is 1, and values pass
            // through unchanged.
            _converter.calculateResolution();

            SettingsUnits units = mc.ConfigHelper.UnitsSettings;
            // Torque merges rotary torque and linear force units into one list; the converter
            // gives Nm and N the same factor, and mNm and mN the same factor.
            _units = new Dictionary<string, ObservableCollection<string>>
            {
                { Position, units.PositionUnitValues },
                { Velocity, units.VelocityUnitValues },
                { Acceleration, units.AccelerationUnitValues },
                { Torque, new ObservableCollection<string>(units.RotaryTorqueUnitValues.Concat(units.LinearForceUnitValues)) }
            };
            Quantities = new ObservableCollection<string>(_units.Keys);
            // Runs the Quantity setter, which picks the first position unit and converts the
            // native value, still 0, so both sides start at 0.
            Quantity = Position;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<string> Quantities { get; private set; }

        /// <summary>
        /// The chosen quantity; its first unit is chosen with it.
        /// </summary>
        public string Quantity
        {
            get { return _sQuantity; }
            set
            {
                _sQuantity = value;
                OnPropertyChanged("Quantity");
                OnPropertyChanged("Units");
                // Units[0] is read here, so each quantity's unit list must have at least one
                // entry.
                SelectedUnits = Units[0];
            }
        }

        public ObservableCollection<string> Units
        {
            get { return _units[_sQuantity]; }
        }

        /// <summary>
        /// The user unit; the native value is shown again in it.
        /// </summary>
        public string SelectedUnits
        {
            get { return _sSelectedUnits; }
            set
            {
                _sSelectedUnits = value;
                OnPropertyChanged("SelectedUnits");
                // Keeps the native value and recomputes only the user side in the new unit. For
                // example, 4096 counts at a resolution of 4096 shows 360 in "º", then about 6.283
                // after switching to "rad".
                NativeValue = _dNativeValue;
            }
        }

        public double NativeValue
        {
            get { return _dNativeValue; }
            set
            {
                _dNativeValue = value;
                // Each setter writes both backing fields directly rather than the other property,
                // so an edit never loops back through the other setter, and both bindings are
                // notified.
                _dUserValue = toUser(value);
                OnPropertyChanged("NativeValue");
                OnPropertyChanged("UserValue");
            }
        }

        public double UserValue
        {
            get { return _dUserValue; }
            set
            {
                _dUserValue = value;
                _dNativeValue = toNative(value);
                OnPropertyChanged("UserValue");
                OnPropertyChanged("NativeValue");
            }
        }

        /// <summary>
        /// Position is the default branch, so any unmatched quantity converts as a position. For
        /// example, with a rated torque of 2000 mNm, 500 thousandths in "Nm" gives 500 × 2000 /
        /// 1,000,000 = 1.
        /// </summary>
        private double toUser(double value)
        {
            switch (_sQuantity)
            {
                // With "rpm" the factor is 60 / resolution: 4096 counts/s at 4096 counts per
                // revolution gives 60.
                case Velocity: return _converter.velocityNativeToUser(value, _sSelectedUnits);
                case Acceleration: return _converter.accelerationNativeToUser(value, _sSelectedUnits);
                case Torque: return _converter.torqueNativeToUser(value, _sSelectedUnits);
                default: return _converter.positionNativeToUser(value, _sSelectedUnits);
            }
        }

        private double toNative(double value)
        {
            switch (_sQuantity)
            {
                case Velocity: return _converter.velocityUserToNative(value, _sSelectedUnits);
                case Acceleration: return _converter.accelerationUserToNative(value, _sSelectedUnits);
                case Torque: return _converter.torqueUserToNative(value, _sSelectedUnits);
                default: return _converter.positionUserToNative(value, _sSelectedUnits);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate first, so a handler removed between the null check and the call
            // cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
