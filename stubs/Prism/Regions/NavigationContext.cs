// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
using System;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// One navigation request: the parameters of its target URI's query.
    /// </summary>
    public class NavigationContext
    {
        /// <summary>
        /// The context of a request for "ViewName?name=value&amp;...".
        /// </summary>
        public NavigationContext(Uri uri)
        {
            string source = uri.OriginalString;
            int queryStart = source.IndexOf('?');
            Parameters = new UriQuery(queryStart < 0 ? string.Empty : source.Substring(queryStart));
        }

        /// <summary>
        /// The parameters of the URI's query (e.g. Parameters["ID"]).
        /// </summary>
        public UriQuery Parameters { get; private set; }
    }
}
