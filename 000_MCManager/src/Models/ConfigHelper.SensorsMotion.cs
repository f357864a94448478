/*
 * Rest of ConfigHelper: the settings of the system limits and command sources pages, made on
 * first use.
 */
namespace MCManager.Models
{
    public partial class ConfigHelper
    {
        private SettingsLimits _limitsSettings;
        private SettingsSources _sourcesSettings;

        public SettingsLimits LimitsSettings
        {
            get
            {
                if (_limitsSettings == null)
                {
                    _limitsSettings = new SettingsLimits();
                }
                return _limitsSettings;
            }
        }

        public SettingsSources SourcesSettings
        {
            get
            {
                if (_sourcesSettings == null)
                {
                    _sourcesSettings = new SettingsSources();
                }
                return _sourcesSettings;
            }
        }
    }
}
