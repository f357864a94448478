/*
 * Supplies the navigation tree's items and the show-all-settings flag from the shared Tree
 * singleton, and turns a tree selection into region navigation. Selecting an item sends the
 * MainRegion to that item's page with its object id and type in the query string. No selection
 * returns the region to the start view. The region manager and container come from the service
 * locator, so Prism and Unity must be set up before this view model is built.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;

using MCManager.Models;
using Telerik.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace NavigationManager.ViewModels
{
    public class TreeViewModel : ViewModelBase
    {
        readonly IRegionManager _regionManager;
        readonly IUnityContainer _container;
        Tree _tree = null;
        
        public TreeViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            _tree = Tree.Instance;

            TreeNavigationCommand = new DelegateCommand(OnTreeNavigate);
            ShowAllSettingsCommand = new DelegateCommand(MCManager.Models.Tree.Instance.OnShowAllSettings);
        }

        public ObservableCollection<ITreeItem> Items
        {
            get
            {
                return _tree.Items;
            }
        }

        /// <summary>
        /// The flag is stored in Tree.Instance, so every reader sees the same value; the setter
        /// also raises the change notification for bindings on this view model.
        /// </summary>
        public bool ShowAllSettings 
        {
            get 
            {
                return MCManager.Models.Tree.Instance.ShowAllSettings;
            }
            set
            {
                MCManager.Models.Tree.Instance.ShowAllSettings = value;
                OnPropertyChanged("ShowAllSettings");
            }
        }

        public ICommand TreeNavigationCommand { get; set; }
        /// <summary>
        /// For example, page_url "DriveView", object_id "3" and a type named Axis give the relative
        /// URI DriveView?ID=3&amp;Type=Axis, which the target page reads back. A non-null argument
        /// must be an ITreeItem, or the cast throws.
        /// </summary>
        public void OnTreeNavigate(object arg)
        {
            if (arg != null)
            {
                var temp = (ITreeItem)arg;
                NavigationInfo temp_info = temp.NavInfo;
                var navPath = new UriQuery();
                navPath.Add("ID", temp_info.object_id);
                navPath.Add("Type", temp_info.type.ToString());
                _regionManager.RequestNavigate("MainRegion", new System.Uri(temp_info.page_url + navPath.ToString(), System.UriKind.Relative));
            }
            else
            {
                _regionManager.Regions["MainRegion"].RequestNavigate("StartView");
            }
        }

        public ObservableCollection<ITreeItem> getItems()
        {
            return Items;
        }

        public ICommand ShowAllSettingsCommand { get; set; }
    }
}
