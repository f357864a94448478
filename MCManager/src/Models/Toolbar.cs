/*
 * The shared toolbar: an upper row of items that the pages fill on entry and restore on leaving,
 * and a lower row that the pages show when they need it. The view follows the rows; while a page
 * changes them (UpdateStatusEnabled false) the row notifications are held and sent once it is
 * done. CurrentDrive is the drive whose pages are shown, so the tool buttons and the menu open
 * their windows for it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MCManager.Models
{
    public class Toolbar : INotifyPropertyChanged
    {
        private static readonly Toolbar _instance = new Toolbar();

        private ObservableCollection<IToolbarElement> _upperItems = new ObservableCollection<IToolbarElement>();
        private ObservableCollection<IToolbarElement> _lowerItems = new ObservableCollection<IToolbarElement>();
        private bool _bIsLowerVisible;
        private bool _bUpdateStatusEnabled = true;

        private Toolbar()
        {
        }

        public static Toolbar Instance
        {
            get { return _instance; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name of the drive whose pages are shown (set by each page on entry).
        /// </summary>
        public string CurrentDrive
        {
            get { return MCManagerClass.Instance.CurrentDriveInfo.Name; }
        }

        public ObservableCollection<IToolbarElement> UpperItems
        {
            get { return _upperItems; }
            set
            {
                _upperItems = value;
                OnPropertyChanged("UpperItems");
            }
        }

        public ObservableCollection<IToolbarElement> LowerItems
        {
            get { return _lowerItems; }
            set
            {
                _lowerItems = value;
                OnPropertyChanged("LowerItems");
            }
        }

        public bool IsLowerVisible
        {
            get { return _bIsLowerVisible; }
            set
            {
                _bIsLowerVisible = value;
                OnPropertyChanged("IsLowerVisible");
            }
        }

        /// <summary>
        /// False while a page changes the rows; setting it back to true refreshes the view.
        /// </summary>
        public bool UpdateStatusEnabled
        {
            get { return _bUpdateStatusEnabled; }
            set
            {
                _bUpdateStatusEnabled = value;
                if (value)
                {
                    OnPropertyChanged("UpperItems");
                    OnPropertyChanged("LowerItems");
                    OnPropertyChanged("IsLowerVisible");
                }
            }
        }

        /// <summary>
        /// The item of that name in the upper or the lower row, or null.
        /// </summary>
        public IToolbarElement getElementByName(string name)
        {
            foreach (ObservableCollection<IToolbarElement> items in new[] { _upperItems, _lowerItems })
            {
                if (items != null)
                {
                    foreach (IToolbarElement element in items)
                    {
                        if (element.Name == name)
                        {
                            return element;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Panic stop (F12): stops the motion of every online drive; a drive that fails to stop
        /// does not keep the others from stopping.
        /// </summary>
        public void OnPanic(object arg)
        {
            foreach (ITreeItem item in MCManagerClass.Instance.OnlineMControllers)
            {
                MotionController mc = item as MotionController;
                if (mc != null)
                {
                    try
                    {
                        mc.StopMovement();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (_bUpdateStatusEnabled && handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
