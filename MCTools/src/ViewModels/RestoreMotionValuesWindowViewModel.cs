/*
 * Backs the review of the Motion window's changed values before it closes. The constructor takes
 * the RestoreValuesReview the Motion window left in the Context of "MainRegion" and clears it.
 * Each row chooses whether its original (drive) value or the user's value goes to the drive; Apply
 * hands the rows and the commit choice to the review's apply command and closes the window;
 * closing the window otherwise cancels (the view calls OnCancel, which runs the review's cancel
 * command, and the Motion window then stays open).
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using MCTools.Models;
using Telerik.Windows.Controls;

namespace MCTools.ViewModels
{
    public class RestoreMotionValuesWindowViewModel : ViewModelBase
    {
        private readonly IRegionManager _regionManager;
        private RestoreValuesReview _review;
        private RadWindow _window;
        private bool _bCommitChanges;
        private bool _bClosing;

        public RestoreMotionValuesWindowViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _review = (RestoreValuesReview)_regionManager.Regions["MainRegion"].Context;
            _regionManager.Regions["MainRegion"].Context = null;

            _bCommitChanges = false;
            _bClosing = false;

            this.ApplyCommand = new DelegateCommand<object>(this.OnApply);
        }

        /// <summary>
        /// Set by the view right after construction.
        /// </summary>
        public RadWindow Window
        {
            get { return _window; }
            set
            {
                _window = value;
                OnPropertyChanged("Window");
            }
        }

        /// <summary>
        /// True once Apply or Cancel has run.
        /// </summary>
        public bool IsClosing
        {
            get { return _bClosing; }
        }

        /// <summary>
        /// The changed values, one row each.
        /// </summary>
        public ObservableCollection<ValueInfo> Values
        {
            get { return _review.RestoreValues; }
        }

        /// <summary>
        /// Whether the drive saves its parameters after the values are written.
        /// </summary>
        public bool CommitChanges
        {
            get { return _bCommitChanges; }
            set
            {
                _bCommitChanges = value;
                OnPropertyChanged("CommitChanges");
            }
        }

        /// <summary>
        /// True when every row sends its original value; setting it chooses that for every row.
        /// </summary>
        public bool AllOriginalValuesSelected
        {
            get { return Values.All(value => value.DownloadOriginalValue); }
            set
            {
                foreach (ValueInfo row in Values)
                {
                    row.DownloadOriginalValue = value;
                }
                UpdateAllSelected();
            }
        }

        /// <summary>
        /// True when every row sends the user's value; setting it chooses that for every row.
        /// </summary>
        public bool AllUserValuesSelected
        {
            get { return Values.All(value => value.DownloadUserValue); }
            set
            {
                foreach (ValueInfo row in Values)
                {
                    row.DownloadUserValue = value;
                }
                UpdateAllSelected();
            }
        }

        public ICommand ApplyCommand { get; private set; }

        /// <summary>
        /// A row's choice changed: the all-rows choices follow.
        /// </summary>
        public void UpdateAllSelected()
        {
            OnPropertyChanged("AllOriginalValuesSelected");
            OnPropertyChanged("AllUserValuesSelected");
        }

        public void OnApply(object arg)
        {
            _bClosing = true;
            _review.ApplyCommand.Execute(new RestoreWindowResult(Values, CommitChanges));
            _window.Close();
        }

        /// <summary>
        /// The window is being closed without Apply.
        /// </summary>
        public void OnCancel(object arg)
        {
            _bClosing = true;
            _review.CancelCommand.Execute(null);
        }
    }
}
