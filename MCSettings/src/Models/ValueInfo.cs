using System;
using Telerik.Windows.Controls;

namespace MCSettings.Models
{
    /// <summary>
    /// Class that defines the attributes to identify the singular value to evaluate
    /// besides including the value to be measured and the value informed by user
    /// </summary>
    public class ValueInfo : ViewModelBase
    {

        private String _name;
        private String _syncValue;
        private String _userValue;
        private String _units;
        private bool _isSync;
        private bool _bIsActive;

        public ValueInfo(String name, String sync_value, String user_value, String units, bool is_sync)
        {
            _name = name;
            _syncValue = sync_value;
            _userValue = user_value;
            _units = units;
            _isSync = is_sync;
            _bIsActive = true;
        }

        #region Accessors

        /// <summary>
        /// Value name accessor
        /// </summary>
        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                base.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Sync value accessor
        /// </summary>
        public String SyncValue
        {
            get
            {
                return _syncValue;
            }
            set
            {
                _syncValue = value;
                base.OnPropertyChanged("SyncValue");
            }
        }

        /// <summary>
        /// User input value accessor
        /// </summary>
        public String UserValue
        {
            get
            {
                return _userValue;
            }
            set
            {
                _userValue = value;
                base.OnPropertyChanged("UserValue");
            }
        }

        /// <summary>
        /// Units to display
        /// </summary>
        public String Units
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;
                base.OnPropertyChanged("Units");
            }
        }

        /// <summary>
        /// Boolean value to identify if the local value is synchronized with drive
        /// </summary>
        public bool IsSync
        {
            get
            {
                return _isSync;
            }
            set
            {
                _isSync = value;
                base.OnPropertyChanged("IsSync");
            }
        }

        /// <summary>
        /// Boolean value to identify if the value is active
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _bIsActive;
            }
            set
            {
                _bIsActive = value;
                base.OnPropertyChanged("IsActive");
            }
        }

        #endregion
    }
}
