/*
 * Drives a confirmation window that reviews values before they are saved. The constructor takes a
 * SaveValuesReview from the main region's Context and then clears that Context. A tri-state
 * AllSelected both reflects and sets the IsActive flag of every reviewed value: true or false is
 * pushed to each item, while null leaves items as they are. OK passes the commit flag and the
 * values to the review's save command and closes the window, and Cancel only closes it; Window
 * must be assigned before either command runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Regions;
using MCManager.Models;
using MCManager.ViewModels;
using NavigationManager.Views;
using NavigationManager.ViewModels;
using MCSettings.ViewModels;
using MCSettings.Models;
using System.Collections.ObjectModel;

namespace MCSettings.ViewModels
{
    public class LeaveSettingWindowViewModel : ViewModelBase
    {
        private readonly IRegionManager _regionManager;
        private SaveValuesReview _saveReview;
        private RadWindow _window;
        private Nullable<bool> bAllSelected;
        private bool _bCommitChanges;

        public LeaveSettingWindowViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // The cast expects the caller to have stored a SaveValuesReview in the Context.
            // Context is reset to an empty string right after, so a fresh review must be stored
            // there before each window is built.
            _saveReview = (SaveValuesReview)_regionManager.Regions["MainRegion"].Context;
            _regionManager.Regions["MainRegion"].Context = "";

            // Setting true here also marks every reviewed value active, through
            // UpdateSelectedValues.
            this.AllSelected = true;
            // Convert.ToBoolean needs the setting to read as true or false in any letter case; a
            // null value gives false.
            this.CommitChanges = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("IsCommitEnabled"));

            this.OkCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(this.OnOk);
            this.CancelCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<object>(this.OnCancel);
        }

        public RadWindow Window
        {
            get { return _window; }
            set { _window = value; }
        }

        public Nullable<bool> AllSelected
        {
            get { return bAllSelected; }
            set
            {
                bAllSelected = value;
                OnPropertyChanged("AllSelected");
                this.UpdateSelectedValues(value);
            }
        }

        public ObservableCollection<ValueInfo> ReviewValues
        {
            get { return this._saveReview.SaveValues; }
        }

        public bool CommitChanges
        {
            get { return _bCommitChanges; }
            set
            {
                _bCommitChanges = value;
                OnPropertyChanged("CommitChanges");
            }
        }

        public ICommand OkCommand { get; private set; }
        public void OnOk(object arg)
        {
            // The save command gets a two-item list in fixed order: index 0 is the commit flag and
            // index 1 is the value collection.
            List<object> lArgs = new List<object>();
            lArgs.Add(this.CommitChanges);
            lArgs.Add(this.ReviewValues);
            this._saveReview.SaveCommand.Execute(lArgs);
            this.Window.Close();
        }

        public ICommand CancelCommand { get; private set; }
        public void OnCancel(object arg)
        {
            this.Window.Close();
        }

        /// <summary>
        /// Recomputes the header state from the items: true if none is inactive, false if none is
        /// active, otherwise null. For example, one active and one inactive item give null. An
        /// empty list leaves both flags true, so the result is true.
        /// </summary>
        public void UpdateAllSelected()
        {
            bool bSelected = true, bDeselected = true;
            foreach (ValueInfo value in this._saveReview.SaveValues)
            {
                if (value.IsActive == false)
                    bSelected = false;
                if (value.IsActive == true)
                    bDeselected = false;
            }

            if (bSelected)
            {
                this.AllSelected = true;
                return;
            }
            if (bDeselected)
            {
                this.AllSelected = false;
                return;
            }
            // Null is the mixed state; UpdateSelectedValues ignores it, so each item keeps its own
            // flag.
            this.AllSelected = null;
        }

        private void UpdateSelectedValues(Nullable<bool> bValue)
        {
            if (bValue.HasValue == true)
            {
                bool bSelect = bValue.Value;
                foreach (ValueInfo value in this._saveReview.SaveValues)
                {
                    value.IsActive = bSelect;
                }
            }
        }
    }
}
