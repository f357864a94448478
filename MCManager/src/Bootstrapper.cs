/*
 * Joins the program: the Unity container and the service locator over it (the view models ask
 * the locator for the region manager in their constructors), the region manager, the shell with
 * its regions, the modules, and the start page in MainRegion.
 */
using System;
using System.Windows;

using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;

namespace MCManager
{
    /// <summary>
    /// Builds the container, the shell and the modules, then shows the start page.
    /// </summary>
    public class Bootstrapper
    {
        /// <summary>
        /// The modules, by assembly-qualified type name, loaded from the exe's folder (the exe does not reference them).
        /// </summary>
        private static readonly string[] ModuleTypes =
        {
            // Each is listed once its project is in the build:
            "NavigationManager.NavigationManagerModule, NavigationManager",
            "MCStatus.MCStatusModule, MCStatus",
            "MCSettings.MCSettingsModule, MCSettings",
            "MCComposer.MCComposerModule, MCComposer",
            "MCTools.MCToolsModule, MCTools",
        };

        /// <summary>
        /// Runs the start: container, service locator, region manager, shell as the main window, modules,
        /// then the shell is shown with "StartView" in MainRegion.
        /// </summary>
        public void Run()
        {
            IUnityContainer container = new UnityContainer();
            container.RegisterInstance<IUnityContainer>(container);
            UnityServiceLocator serviceLocator = new UnityServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => serviceLocator);

            IRegionManager regionManager = new RegionManager();
            container.RegisterInstance<IRegionManager>(regionManager);
            container.RegisterType<object, StartView>("StartView");

            // The shell's regions join the region manager as the shell is built.
            Shell shell = new Shell();
            Application.Current.MainWindow = shell;

            ModuleCatalog moduleCatalog = new ModuleCatalog();
            foreach (string moduleType in ModuleTypes)
            {
                moduleCatalog.AddModule(moduleType);
            }

            new ModuleManager(container, moduleCatalog).Run();

            shell.Show();
            regionManager.RequestNavigate("MainRegion", new Uri("StartView", UriKind.Relative));
        }
    }
}
