// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// A module of the program: built through the container, then initialised once at start.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Registers the module's types and region views.
        /// </summary>
        void Initialize();
    }
}
