/*
 * Keeps three memory counts (used, free and reserved) as bindable 16-bit unsigned values that
 * start at zero. Each setter writes its field and then raises a change notification named after
 * the property, so bound views update after every assignment, even when the value is unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MCComposer.Models
{
    public class MemoryInfo : Telerik.Windows.Controls.ViewModelBase
    {
        #region members
        /// <summary>
        /// A ushort limits each count to 0 through 65535, so a wider value has to be narrowed by
        /// the caller before it can be assigned.
        /// </summary>
        private ushort _u16UsedMemory;
        private ushort _u16FreeMemory;
        private ushort _u16ReservedMemory;
        #endregion

        #region constructor
        public MemoryInfo()
        {
            _u16UsedMemory = 0;
            _u16FreeMemory = 0;
            _u16ReservedMemory = 0;
        }
        #endregion

        #region properties
        public ushort UsedMemory
        {
            set
            {
                _u16UsedMemory = value;
                OnPropertyChanged("UsedMemory");
            }
            get
            {
                return _u16UsedMemory;
            }
        }
        public ushort FreeMemory
        {
            set
            {
                _u16FreeMemory = value;
                OnPropertyChanged("FreeMemory");
            }
            get
            {
                return _u16FreeMemory;
            }
        }
        public ushort ReservedMemory
        {
            set
            {
                _u16ReservedMemory = value;
                OnPropertyChanged("ReservedMemory");
            }
            get
            {
                return _u16ReservedMemory;
            }
        }
        #endregion
    }
}
