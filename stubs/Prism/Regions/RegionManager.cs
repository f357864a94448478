// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
using System;
using System.Windows;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// The region manager, and the RegionName attached property that makes a shell control a region.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        /// <summary>
        /// Set on a ContentControl of the shell, it makes the control the region of that name in the
        /// IRegionManager that the service locator returns (so the locator must be set up before the shell is built).
        /// </summary>
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private readonly RegionCollection _regions = new RegionCollection();

        /// <summary>
        /// The regions, by name.
        /// </summary>
        public RegionCollection Regions
        {
            get { return _regions; }
        }

        /// <summary>
        /// Gets the region name of a control.
        /// </summary>
        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        /// <summary>
        /// Sets the region name of a control.
        /// </summary>
        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        /// <summary>
        /// Adds the view that getContentDelegate builds to the region, now if the region exists, else when it is created.
        /// </summary>
        public IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            _regions.RegisterView(regionName, getContentDelegate);
            return this;
        }

        /// <summary>
        /// Navigates the region to the view registered under the URI's name.
        /// </summary>
        public void RequestNavigate(string regionName, Uri source)
        {
            _regions[regionName].RequestNavigate(source);
        }

        private static void OnRegionNameChanged(DependencyObject regionTarget, DependencyPropertyChangedEventArgs e)
        {
            RegionManager regionManager = (RegionManager)ServiceLocator.Current.GetInstance<IRegionManager>();
            regionManager.Regions.Add(new Region((string)e.NewValue, regionTarget));
        }
    }
}
