// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Implemented by a view, or by its DataContext, that says whether it stays in its region once inactive.
    /// </summary>
    public interface IRegionMemberLifetime
    {
        /// <summary>
        /// False: the view is removed from the region when the region navigates away from it.
        /// </summary>
        bool KeepAlive { get; }
    }
}
