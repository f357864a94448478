// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Implemented by a view, or by its DataContext, that takes part in region navigation.
    /// </summary>
    public interface INavigationAware
    {
        /// <summary>
        /// Whether this view, already in the region under the requested name, serves the request.
        /// </summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        /// <summary>
        /// Called when the region has navigated to this view.
        /// </summary>
        void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>
        /// Called on the active view when the region navigates away (or to it again).
        /// </summary>
        void OnNavigatedFrom(NavigationContext navigationContext);
    }
}
