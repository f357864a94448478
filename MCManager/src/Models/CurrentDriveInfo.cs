/*
 * The drive whose pages are shown now, and who is told when its warnings change.
 */
namespace MCManager.Models
{
    public class CurrentDriveInfo
    {
        public string Name { get; set; }

        public UpdateWarningsDelegate WarningsDelegate { get; set; }
    }
}
