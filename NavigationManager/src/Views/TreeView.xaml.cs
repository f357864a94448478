/*
 * Code-behind for the navigation tree. It binds the tree to TreeViewModel's items and navigates to
 * the selected item whenever a key is pressed or released, so arrow-key browsing updates the main
 * page.
 */
using System.Windows.Controls;

using NavigationManager.ViewModels;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace NavigationManager.Views
{
    /// <summary>
    /// Interaction logic for TreeView
    /// </summary>
    public partial class TreeView : UserControl
    {
        TreeViewModel vm;

        public TreeView(IUnityContainer container, IRegionManager regionManager)
        {
            InitializeComponent();

            if (this.vm == null)
                this.vm = new TreeViewModel();

            this.DataContext = this.vm;
            loadItems();
        }

        public void loadItems()
        {
            // Assigning the ObservableCollection itself means items later added to or removed from
            // the shared tree appear without reloading.
            radTreeView.ItemsSource = vm.getItems();
        }

        private void radTreeView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
                // The selection is passed as-is, and a null selection navigates back to the start
                // view.
                vm.OnTreeNavigate(radTreeView.SelectedItem);
        }

        private void radTreeView_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            
            vm.OnTreeNavigate(radTreeView.SelectedItem);
        }
    }
}
