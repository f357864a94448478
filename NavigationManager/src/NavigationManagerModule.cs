/*
 * Prism module that places the shell's menu, toolbar, navigation tree and status bar views into
 * their named regions. The constructor rejects null dependencies. Initialize only registers
 * factories, and each view is resolved through Unity when its region is filled, so constructor
 * dependencies such as TreeView's are injected then.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

using NavigationManager.Views;


namespace NavigationManager
{
    public class NavigationManagerModule : IModule
    {
        readonly IUnityContainer _container;
        readonly IRegionManager _regionManager;

        public NavigationManagerModule(IUnityContainer container, IRegionManager regionManager)
        {
            if (container == null)
            {
                throw new System.ArgumentNullException("container");
            }

            if (regionManager == null)
            {
                throw new System.ArgumentNullException("regionManager");
            }

            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            _regionManager.RegisterViewWithRegion("MenuRegion", () => _container.Resolve<MenuView>());
            _regionManager.RegisterViewWithRegion("ToolbarRegion", () => _container.Resolve<ToolbarView>());
            _regionManager.RegisterViewWithRegion("TreeRegion", () => _container.Resolve<TreeView>());
            _regionManager.RegisterViewWithRegion("StatusbarRegion", () => _container.Resolve<StatusbarView>());
        }
    }
}
