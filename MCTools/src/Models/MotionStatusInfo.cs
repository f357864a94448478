/*
 * Describes one motion status bit for display: its number as text, a description, whether it is
 * active, and whether that state counts as achieved, a warning or an error. Every setter raises
 * PropertyChanged under its property's name, even when the value is unchanged. The constructor
 * writes the fields directly and so raises nothing.
 */
using Telerik.Windows.Controls;

namespace MCTools.Models
{
    public class MotionStatusInfo : ViewModelBase
    {
        #region Constructors
        public MotionStatusInfo(string bit_number,
                                string description,
                                bool active,
                                MotionStatusInfoMeaning meaning)
        {
            this._bitNumber = bit_number;
            this._description = description;
            this._active = active;
            this._meaning = meaning;
        }
        #endregion

        #region Properties
        public string BitNumber
        {
            get { return _bitNumber; }
            set
            {
                _bitNumber = value;
                OnPropertyChanged("BitNumber");
            }
        }
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        /// <summary>
        /// Exposed as IsActive, so bindings use that name rather than the constructor's active
        /// parameter.
        /// </summary>
        public bool IsActive
        {
            get { return _active; }
            set
            {
                _active = value;
                OnPropertyChanged("IsActive");
            }
        }
        public MotionStatusInfoMeaning InfoMeaning
        {
            get { return _meaning; }
            set
            {
                _meaning = value;
                OnPropertyChanged("InfoMeaning");
            }
        }
        #endregion

        #region Attributes
        private string _bitNumber;
        private string _description;
        private bool _active;
        private MotionStatusInfoMeaning _meaning;
        #endregion

        #region Enums
        /// <summary>
        /// Nested in the class, so other code names it MotionStatusInfo.MotionStatusInfoMeaning.
        /// </summary>
        public enum MotionStatusInfoMeaning
        {
            Achieved,
            Warning,
            Error
        }
        #endregion
    }
}
