/*
 * Holds one named value with its synced and user-entered text, units and a sync flag, and raises a
 * change notification for each property. It also records which of the two values to download.
 * DownloadOriginalValue and DownloadUserValue are opposite views of one flag, and new instances
 * start with the original value selected.
 */
namespace MCTools.Models
{
    public class ValueInfo : Telerik.Windows.Controls.ViewModelBase
    {
        private string _name;
        private string _syncValue;
        private string _userValue;
        private string _units;
        private bool _isSync;
        /// <summary>
        /// Single backing flag for both download properties; true selects the original value.
        /// </summary>
        private bool _bDownloadOriginalValue;

        /// <summary>
        /// Constructors
        /// </summary>
        public ValueInfo(string name, string sync_value, string user_value, string units, bool is_sync)
        {
            this._name = name;
            this._syncValue = sync_value;
            this._userValue = user_value;
            this._units = units;
            this._isSync = is_sync;
            this._bDownloadOriginalValue = true;
        }

        /// <summary>
        /// Properties definition
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string SyncValue
        {
            get
            {
                return _syncValue;
            }
            set
            {
                _syncValue = value;
                OnPropertyChanged("SyncValue");
            }
        }

        public string UserValue
        {
            get
            {
                return _userValue;
            }
            set
            {
                _userValue = value;
                OnPropertyChanged("UserValue");
            }
        }

        public string Units
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;
                OnPropertyChanged("Units");
            }
        }

        public bool IsSync
        {
            get
            {
                return _isSync;
            }
            set
            {
                _isSync = value;
                OnPropertyChanged("IsSync");
            }
        }

        public bool DownloadOriginalValue
        {
            get
            {
                return _bDownloadOriginalValue;
            }
            set
            {
                _bDownloadOriginalValue = value;
                // Raises both notifications, since setting one property always flips the other.
                OnPropertyChanged("DownloadOriginalValue");
                OnPropertyChanged("DownloadUserValue");
            }
        }

        public bool DownloadUserValue
        {
            get
            {
                return (!_bDownloadOriginalValue);
            }
            set
            {
                // Inverts the value into the shared flag; for example, setting this to true stores
                // false and makes DownloadOriginalValue read false.
                _bDownloadOriginalValue = (!value);
                OnPropertyChanged("DownloadUserValue");
                OnPropertyChanged("DownloadOriginalValue");
            }
        }

    }
}
