// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// The program's modules, named by assembly-qualified type name ("Namespace.Type, Assembly"), in start order.
    /// </summary>
    public class ModuleCatalog
    {
        private readonly List<string> _moduleTypes = new List<string>();

        /// <summary>
        /// The module type names, in the order they were added.
        /// </summary>
        public IEnumerable<string> ModuleTypes
        {
            get { return _moduleTypes; }
        }

        /// <summary>
        /// Adds a module by its assembly-qualified type name.
        /// </summary>
        public ModuleCatalog AddModule(string moduleType)
        {
            _moduleTypes.Add(moduleType);
            return this;
        }
    }
}
