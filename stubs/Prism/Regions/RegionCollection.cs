// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// The regions of a region manager by name, and the views registered for them.
    /// </summary>
    public class RegionCollection
    {
        private readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();
        private readonly Dictionary<string, List<Func<object>>> _registeredViews = new Dictionary<string, List<Func<object>>>();

        /// <summary>
        /// The region with this name; KeyNotFoundException when the shell declares none.
        /// </summary>
        public IRegion this[string regionName]
        {
            get
            {
                Region region;
                if (!_regions.TryGetValue(regionName, out region))
                {
                    throw new KeyNotFoundException("The region manager does not contain the region " + regionName + ".");
                }

                return region;
            }
        }

        /// <summary>
        /// Adds a region and fills it with the views registered for its name so far.
        /// </summary>
        internal void Add(Region region)
        {
            _regions[region.Name] = region;
            List<Func<object>> factories;
            if (_registeredViews.TryGetValue(region.Name, out factories))
            {
                foreach (Func<object> factory in factories)
                {
                    region.Show(factory());
                }
            }
        }

        /// <summary>
        /// Registers a view factory for a region; builds and shows the view at once when the region exists.
        /// </summary>
        internal void RegisterView(string regionName, Func<object> factory)
        {
            List<Func<object>> factories;
            if (!_registeredViews.TryGetValue(regionName, out factories))
            {
                factories = new List<Func<object>>();
                _registeredViews[regionName] = factories;
            }

            factories.Add(factory);
            Region region;
            if (_regions.TryGetValue(regionName, out region))
            {
                region.Show(factory());
            }
        }
    }
}
