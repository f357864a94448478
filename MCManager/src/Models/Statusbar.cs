/*
 * The status bar's model: how many drives are online. It follows the online drives of
 * MCManagerClass and tells its listeners (the status bar, the Motion window) when they change.
 */
using System.Collections.Specialized;
using System.ComponentModel;

namespace MCManager.Models
{
    public class Statusbar : INotifyPropertyChanged
    {
        private static readonly Statusbar _instance = new Statusbar();

        private Statusbar()
        {
            MCManagerClass.Instance.OnlineMControllers.CollectionChanged += OnOnlineDrivesChanged;
        }

        public static Statusbar Instance
        {
            get { return _instance; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Number of online drives.
        /// </summary>
        public int OnlineDrives
        {
            get { return MCManagerClass.Instance.OnlineMControllers.Count; }
        }

        private void OnOnlineDrivesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("OnlineDrives"));
            }
        }
    }
}
