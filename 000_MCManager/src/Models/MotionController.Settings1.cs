/*
 * Members of the drive model that the loops and power settings pages call.
 */
namespace MCManager.Models
{
    public partial class MotionController
    {
        /// <summary>
        /// A setting that decides which settings pages apply changed: tells the tree.
        /// </summary>
        public void setTreeNodesVisibility()
        {
            SettingsUpdatedDelegate settingsUpdated = Tree.Instance.SettingsUpdatedDelegate;
            if (settingsUpdated != null)
            {
                settingsUpdated();
            }
        }
    }
}
