/*
 * Holds three digital hall values and an active flag as bindable properties. Every setter stores
 * the value and then raises a change notification with the property's name, so a bound view
 * refreshes; the constructor takes the three hall values and always starts inactive.
 */
using Telerik.Windows.Controls;

namespace MCSettings.Models
{
    public class DigitalHallsState : ViewModelBase
    {
        bool _isActive;
        byte _digitalHall1;
        byte _digitalHall2;
        byte _digitalHall3;


        /// <summary>
        /// Fields are set directly, so construction raises no change notifications.
        /// </summary>
        public DigitalHallsState(byte hall1, byte hall2, byte hall3)
        {
            _isActive = false;
            _digitalHall1 = hall1;
            _digitalHall2 = hall2;
            _digitalHall3 = hall3;
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        public byte DigitalHall1
        {
            get { return _digitalHall1; }
            set
            {
                _digitalHall1 = value;
                OnPropertyChanged("DigitalHall1");
            }
        }

        public byte DigitalHall2
        {
            get { return _digitalHall2; }
            set
            {
                _digitalHall2 = value;
                OnPropertyChanged("DigitalHall2");
            }
        }

        public byte DigitalHall3
        {
            get { return _digitalHall3; }
            set
            {
                _digitalHall3 = value;
                OnPropertyChanged("DigitalHall3");
            }
        }

    }
}
