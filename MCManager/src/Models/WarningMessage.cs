/*
 * One line of the warnings pane: a setting whose value does not fit the drive's other settings,
 * and the settings page (view name) where it is set.
 */
namespace MCManager.Models
{
    public class WarningMessage
    {
        public WarningMessage(string name, string message, string pageUri)
        {
            Name = name;
            Message = message;
            PageUri = pageUri;
        }

        /// <summary>Setting the warning is about, e.g. "Position units".</summary>
        public string Name { get; private set; }

        public string Message { get; private set; }

        /// <summary>Name of the view that sets it, used to navigate there.</summary>
        public string PageUri { get; private set; }
    }
}
