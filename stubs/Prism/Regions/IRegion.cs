// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
using System;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// A named place of the shell that shows views.
    /// </summary>
    public interface IRegion
    {
        /// <summary>
        /// A value shared by the views of the region and the windows they open.
        /// </summary>
        object Context { get; set; }

        /// <summary>
        /// Shows the view registered under the URI's name ("ViewName?name=value&amp;...").
        /// </summary>
        void RequestNavigate(Uri target);

        /// <summary>
        /// Shows the view registered under this name (with an optional "?name=value&amp;..." query).
        /// </summary>
        void RequestNavigate(string target);
    }
}
