// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
using System;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Knows the shell's regions by name and fills them with views.
    /// </summary>
    public interface IRegionManager
    {
        /// <summary>
        /// The regions, by name.
        /// </summary>
        RegionCollection Regions { get; }

        /// <summary>
        /// Adds the view that getContentDelegate builds to the region, now if the region exists, else when it is created.
        /// </summary>
        IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);

        /// <summary>
        /// Navigates the region to the view registered under the URI's name.
        /// </summary>
        void RequestNavigate(string regionName, Uri source);
    }
}
