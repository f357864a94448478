/*
 * Prism module that, on initialization, registers DriveMacrosView with the Unity container as a
 * named object. The container and region manager are supplied by constructor injection and kept in
 * read-only fields.
 */
using System;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using MCComposer.Views;
using Microsoft.Practices.ServiceLocation;
using MCManager.ViewModels;

namespace MCComposer
{
    public class MCComposerModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// Both dependencies are required: a null for either throws ArgumentNullException before
        /// any field is assigned.
        /// </summary>
        public MCComposerModule(IUnityContainer container, IRegionManager regionManager)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            if (regionManager == null)
            {
                throw new ArgumentNullException("regionManager");
            }

            this._container = container;
            this._regionManager = regionManager;
        }

        public void Initialize()
        {
            // Registering against object with the name "DriveMacrosView" lets the container
            // resolve this view by that string key.
            _container.RegisterType<object, DriveMacrosView>("DriveMacrosView");
        }
    }
}
