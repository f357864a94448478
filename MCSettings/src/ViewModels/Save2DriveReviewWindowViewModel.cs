namespace MCSettings.ViewModels {
    using Microsoft.Practices.Prism.Commands;
    using MCSettings.Models;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Telerik.Windows.Controls;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.ServiceLocation;
    using System.Windows;
    using System.Windows.Input;
    using MCManager.Models;

    public class Save2DriveReviewWindowViewModel : ViewModelBase {
        private readonly IRegionManager _regionManager;

        private Models.SaveValuesReview _saveReview;

        private RadWindow _window;
        private Nullable<Boolean> bAllSelected; // All config values selected

        private Boolean _bCommitChanges; // Commit changes to the persistent memory
        private String _message; // Message to the user
        private Boolean _bMessageVisible; // The message is visible or not

        /// <summary>
        /// Save2DriveReviewWindowViewModel constructor.
        /// </summary>
        public Save2DriveReviewWindowViewModel() {
            Message = "All values are synchronized.";

            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _saveReview = (Models.SaveValuesReview) _regionManager.Regions["MainRegion"].Context;
            _regionManager.Regions["MainRegion"].Context = "";
            
            if (_saveReview != null && _saveReview.SaveValues != null && _saveReview.SaveValues.Count > 0)
            {
                _bMessageVisible = false;
            }
            else
            {
                _bMessageVisible = true;
            }
            OnPropertyChanged("GridVisible");
            OnPropertyChanged("MessageVisible");

            //Select all config values
            AllSelected = true;

            //The initial value of CommitChanges will be contained in the ConfigurationManager
            CommitChanges = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("IsCommitEnabled"));
                       
            OkCommand = new DelegateCommand<Object>(OnOk);
            CancelCommand = new DelegateCommand<Object>(OnCancel);
        }

        /// <summary>
        /// RadWindow object
        /// </summary>
        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }

        /// <summary>
        /// All config values are selected or not.
        /// </summary>
        public Nullable<Boolean> AllSelected
        {
            get
            {
                return bAllSelected;
            }
            set
            {
                bAllSelected = value;
                OnPropertyChanged("AllSelected");
                UpdateSelectedValues(value);
            }
        }

        /// <summary>
        /// Review Values
        /// </summary>
        public ObservableCollection<Models.ValueInfo> ReviewValues
        {
            get
            {
                return _saveReview.SaveValues;
            }
        }

        /// <summary>
        /// Commit changes to the persistent memory
        /// </summary>
        public Boolean CommitChanges
        {
            get { return _bCommitChanges; }
            set
            {
                _bCommitChanges = value;
                OnPropertyChanged("CommitChanges");
            }
        }

        /// <summary>
        /// Message to notify the user
        /// </summary>
        public String Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Visibility status of a grid.
        /// </summary>
        public Visibility GridVisible
        {
            get
            {
                if (_bMessageVisible)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Visibility status of a text message 
        /// </summary>
        public Visibility MessageVisible
        {
            get
            {
                if (_bMessageVisible)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// OK command
        /// </summary>
        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Send values to store in the persistent memory
        /// </summary>
        public void OnOk(Object arg) {

            List<Object> parametersList = new List<Object>();
            parametersList.Add(CommitChanges);
            parametersList.Add(ReviewValues);
            _saveReview.SaveCommand.Execute(parametersList);
            Window.Close();
        }

        /// <summary>
        /// Cancel command
        /// </summary>
        public ICommand CancelCommand { get; private set; }
        
        /// <summary>
        /// Close the window
        /// </summary>
        public void OnCancel(Object arg) {
            Window.Close();
        }

        ///<summary>
        ///Update AllSelected property from the ReviewValues collection
        ///</summary>
        internal void UpdateAllSelected()
        {
            bool allSelected = true;
            bool allUnselected = true;

            foreach (MCSettings.Models.ValueInfo value in _saveReview.SaveValues)
            {
                //Check if all values are selected
                if (value.IsActive == false)
                {
                    allSelected = false;
                }

                //Check if there is no selected value
                if (value.IsActive == true)
                {
                    allUnselected = false;
                }
            }

            if (allSelected)
            {
                AllSelected = true;
                return;
            }

            if (allUnselected)
            {
                AllSelected = false;
                return;
            }

            AllSelected = null;
        }

        /// <summary>
        /// Update is active property of ReviewValues collection
        /// </summary>
        private void UpdateSelectedValues(Nullable<Boolean> bValue)
        {
            if (bValue != null && _saveReview != null && _saveReview.SaveValues != null)
            {
                bool bIsActive = (bool) bValue;
                foreach (MCSettings.Models.ValueInfo value in _saveReview.SaveValues)
                {
                    value.IsActive = bIsActive;
                }
            }
        }
    }
}
