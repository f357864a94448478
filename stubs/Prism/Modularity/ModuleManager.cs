// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
using System;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// Loads the catalog's modules and initialises them through the Unity container.
    /// </summary>
    public class ModuleManager
    {
        private readonly IUnityContainer _container;
        private readonly ModuleCatalog _catalog;

        /// <summary>
        /// A manager for the modules of the catalog.
        /// </summary>
        public ModuleManager(IUnityContainer container, ModuleCatalog catalog)
        {
            _container = container;
            _catalog = catalog;
        }

        /// <summary>
        /// Loads each module's assembly (the loader finds it in the exe's folder), builds the module through the
        /// container, so that its constructor gets the registered services, and calls its Initialize.
        /// A module whose type can't be loaded stops the start with the loader's exception.
        /// </summary>
        public void Run()
        {
            foreach (string moduleType in _catalog.ModuleTypes)
            {
                Type type = Type.GetType(moduleType, true);
                IModule module = (IModule)_container.Resolve(type);
                module.Initialize();
            }
        }
    }
}
