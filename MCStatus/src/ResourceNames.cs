/*
 * Holds the module's image paths and a shared converter; MCState reads SuccessIcon, and the view
 * model resolves its header image through ImageConverter.
 */
using MCManager.ViewModels.ViewHelpers;

namespace MCStatus
{
    /// <summary>
    /// This class stores the routes related to the resources of the module, like images and icons.
    /// </summary>
    class ResourceNames
    {
        internal const string RefreshImage = "../Resources/refresh.png";
        internal const string StatusImage = "status_48.png";
        internal const string SuccessIcon = "../Resources/success.ico";

        internal static ConfigKeyToImageSourceConverter ImageConverter =
            new ConfigKeyToImageSourceConverter();
    }
}
