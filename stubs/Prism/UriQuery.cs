// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Practices.Prism
{
    /// <summary>
    /// The query part of a navigation URI: name/value pairs written as "?ID=..&amp;Type=..".
    /// </summary>
    public class UriQuery
    {
        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Creates an empty query.
        /// </summary>
        public UriQuery()
        {
        }

        /// <summary>
        /// Reads a query string, with or without its leading "?".
        /// </summary>
        public UriQuery(string query)
        {
            string text = (query ?? string.Empty).TrimStart('?');
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = pair.IndexOf('=');
                string name = separator < 0 ? pair : pair.Substring(0, separator);
                string value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                Add(Uri.UnescapeDataString(name), Uri.UnescapeDataString(value));
            }
        }

        /// <summary>
        /// The value of the first entry with this name, or null when there is none.
        /// </summary>
        public string this[string name]
        {
            get
            {
                foreach (KeyValuePair<string, string> entry in _entries)
                {
                    if (entry.Key == name)
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Appends an entry.
        /// </summary>
        public void Add(string name, string value)
        {
            _entries.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// The query with its leading "?" (empty when there is no entry), so that it can follow a view name.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> entry in _entries)
            {
                text.Append(text.Length == 0 ? "?" : "&");
                text.Append(Uri.EscapeDataString(entry.Key)).Append('=').Append(Uri.EscapeDataString(entry.Value ?? string.Empty));
            }

            return text.ToString();
        }
    }
}
