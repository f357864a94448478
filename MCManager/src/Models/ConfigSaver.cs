/*
 * Per-drive memory of page state that the drive does not hold (selected panes, models, chart
 * channels, wizard results): a page saves it when it is left and reads it back on its next visit.
 */
using System.Collections.Generic;

namespace MCManager.Models
{
    public class ConfigSaver
    {
        private readonly Dictionary<string, object> _savedObjects = new Dictionary<string, object>();

        /// <summary>
        /// Saves the object under the key, replacing what was saved there before.
        /// </summary>
        public void addSavedObject(string key, object value)
        {
            lock (_savedObjects)
            {
                _savedObjects[key] = value;
            }
        }

        /// <summary>
        /// The object saved under the key, or null if the key was never saved.
        /// </summary>
        public object getSavedObject(string key)
        {
            lock (_savedObjects)
            {
                object value;
                return _savedObjects.TryGetValue(key, out value) ? value : null;
            }
        }
    }
}
