/*
 * What the loading window shows while a background job runs; the job's completion closes it.
 */
using System;
using Telerik.Windows.Controls;

namespace MCManager.ViewModels
{
    /// <summary>
    /// Busy flag and message of a loading window. Message may be set from a worker thread.
    /// </summary>
    public class LoadingViewModel : ViewModelBase
    {
        private bool _bIsBusy;
        private string _sMessage;

        public bool IsBusy
        {
            get { return _bIsBusy; }
            set
            {
                _bIsBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public string Message
        {
            get { return _sMessage; }
            set
            {
                _sMessage = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Closes the window showing this view model; set by LoadingWindow.setDataContext.
        /// </summary>
        internal Action CloseWindow { get; set; }

        /// <summary>
        /// Closes the loading window, which ends its ShowDialog.
        /// </summary>
        public void OnClose(object arg)
        {
            if (CloseWindow != null)
            {
                CloseWindow();
            }
        }
    }
}
