// Stands in for Telerik UI for WPF (RadObservableCollection); this is not Telerik's code. Written from the callers.
// It touches no WPF presentation type, so model classes holding one load under Mono.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Telerik.Windows.Data
{
    /// <summary>
    /// Observable collection that adds a range of items with one Reset notification.
    /// </summary>
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (T item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
