/*
 * Holds one watched register as display text: index, sub-index, name, data type and value, plus a
 * validity flag. Everything is kept as strings with no parsing or checking. Each setter raises
 * PropertyChanged with its property name on every assignment, even of the same value.
 */
using Telerik.Windows.Controls;

namespace MCTools.Models
{
    /// <summary>
    /// Class that represents a register watch value.
    /// </summary>
    public class RegisterWatchValue : ViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public RegisterWatchValue()
        {
            // Index and SubIndex start null while the other texts start empty, so a check for an
            // unset register address must test for null, not for an empty string.
            _sIndex = null;
            _sSubIndex = null;
            _sName = "";
            _dataType = "";
            _sValue = "";
            // A new instance counts as invalid until IsValidRegister is set to true.
            _bIsValid = false;
        }
        #endregion

        #region Attributes
        private string _sIndex;
        private string _sSubIndex;
        private string _sName;
        private string _dataType;
        private string _sValue;
        private bool _bIsValid;
        #endregion

        #region Public Properties
        /// <summary>
        /// Register index.
        /// </summary>
        public string Index
        {
            get { return _sIndex; }
            set 
            { 
                _sIndex = value;
                OnPropertyChanged("Index");
            }
        }
        /// <summary>
        /// Register sub-index.
        /// </summary>
        public string SubIndex
        {
            get { return _sSubIndex; }
            set
            {
                _sSubIndex = value;
                OnPropertyChanged("SubIndex");
            }
        }
        /// <summary>
        /// Register name.
        /// </summary>
        public string Name
        {
            get { return _sName; }
            set
            {
                _sName = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Register data type.
        /// </summary>
        public string DataType
        {
            get { return _dataType; }
            set
            {
                _dataType = value;
                OnPropertyChanged("DataType");
            }
        }
        /// <summary>
        /// Register value.
        /// </summary>
        public string Value
        {
            // Kept as text in whatever form the caller supplies; DataType is never used to
            // interpret it.
            get { return _sValue; }
            set
            {
                _sValue = value;
                OnPropertyChanged("Value");
            }
        }
        /// <summary>
        /// Boolean value which indicates if the register is valid.
        /// </summary>
        public bool IsValidRegister
        {
            get { return _bIsValid; }
            set 
            {
                _bIsValid = value;
                // The notification uses the property name rather than the field name, because
                // bindings listen for IsValidRegister.
                OnPropertyChanged("IsValidRegister");
            }
        }
        #endregion Public Properties
    }
}
