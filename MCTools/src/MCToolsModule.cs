/*
 * Prism module that adds the register watcher to the shell: on initialization it registers the
 * view in the Unity container and attaches it to a named region.
 */
using System;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using MCTools.ViewModels;
using MCTools.Views;

namespace MCTools
{
    public class MCToolsModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public MCToolsModule(IUnityContainer container, IRegionManager regionManager)
        {
            // Both dependencies are checked at construction, so Initialize can use them without
            // null checks.
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            if (regionManager == null)
            {
                throw new ArgumentNullException("regionManager");
            }

            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            // Register Watcher
            _container.RegisterType<object, RegisterWatcherView>("RegisterWatcherView");
            // The view is created by resolving it from the container when the region needs it, not
            // at this point.
            _regionManager.RegisterViewWithRegion("RegisterWatcherRegion", () => _container.Resolve<RegisterWatcherView>());

        }
    }
}
