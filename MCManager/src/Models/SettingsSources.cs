/*
 * Command source settings as edited on the command sources page: the source of the motion
 * command (0x2430, a CommandSources code), as the text of its drive object.
 */
namespace MCManager.Models
{
    public class SettingsSources
    {
        public string CommandSource { get; set; }
    }
}
