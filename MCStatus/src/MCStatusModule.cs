/*
 * Prism module that registers the status view with the Unity container so that region navigation
 * can create it by name. The container and region manager arrive through constructor injection,
 * and a null one is rejected with ArgumentNullException.
 */
using Microsoft.Practices.Unity;
using MCStatus.Views;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using System;
using System.Windows;

namespace MCStatus
{
    /// <summary>
    /// Module creation class, it implements the IModule interface
    /// and exposes an initialization method.
    /// </summary>
    public class MCStatusModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public MCStatusModule(IUnityContainer container,
                                  IRegionManager regionManager)
        {
            //implementing Dependency Injection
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
            // Registered as object under the key "StatusView", the name that navigation requests
            // use; with Unity's default lifetime, each resolve creates a new view.
            _container.RegisterType(typeof(object), typeof(MCStatusView), "StatusView");
        }
    }
}
