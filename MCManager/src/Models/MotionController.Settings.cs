/*
 * The drive's settings model: its settings as the pages edit them (ConfigHelper), the page state
 * kept between visits (ConfigSaver), the unit conversions, and what is known of its macros.
 */
using System.Collections.Generic;
using COMMNETAPI;
using MCManager.Models.Enums;

namespace MCManager.Models
{
    public partial class MotionController
    {
        /// <summary>Macros a drive holds: user macros 0-59 and BIOS macros 60-63.</summary>
        private const ushort u16CTotalMacros = 64;

        private ConfigHelper _configHelper;
        private ConfigSaver _configSaver;
        private UnitsConverter _unitsConverter;
        private List<DriveMacroInfo> _macrosInfoData;

        /// <summary>Made on first use, once the drive's objects are known.</summary>
        public ConfigHelper ConfigHelper
        {
            get
            {
                if (_configHelper == null)
                {
                    _configHelper = new ConfigHelper(this);
                }
                return _configHelper;
            }
        }

        public ConfigSaver ConfigSaver
        {
            get
            {
                if (_configSaver == null)
                {
                    _configSaver = new ConfigSaver();
                }
                return _configSaver;
            }
        }

        public UnitsConverter UnitsConverter
        {
            get
            {
                if (_unitsConverter == null)
                {
                    _unitsConverter = new UnitsConverter(this);
                }
                return _unitsConverter;
            }
        }

        /// <summary>One entry per drive macro, in macro number order.</summary>
        public IEnumerable<DriveMacroInfo> MacrosInfoData
        {
            get
            {
                if (_macrosInfoData == null)
                {
                    _macrosInfoData = new List<DriveMacroInfo>();
                    for (ushort u16Macro = 0; u16Macro < u16CTotalMacros; u16Macro++)
                    {
                        _macrosInfoData.Add(new DriveMacroInfo(u16Macro));
                    }
                }
                return _macrosInfoData;
            }
        }

        /// <summary>True while MacrosInfoData holds what the drive holds.</summary>
        public bool MacrosInfoUpdated { get; set; }

        /// <summary>True once the BIOS macros have been written to the drive.</summary>
        public bool BiosDownloaded { get; set; }

        /// <summary>Motion mode last chosen in the Motion window.</summary>
        public MotionModes MotionModeSelected { get; set; }

        /// <summary>
        /// Adds or removes the warning about a brake with no output configured.
        /// </summary>
        public void UpdateBrakeSettingsWarnings()
        {
            ConfigHelper.UpdateBrakeSettingsWarnings();
        }

        /// <summary>
        /// Enables or disables editing of the settings and tells the open settings page.
        /// </summary>
        internal void setSettingsEnabled(bool enabled)
        {
            ConfigHelper.setSettingsEnabled(enabled);
            if (_settingsEnabledDelegate != null)
            {
                _settingsEnabledDelegate();
            }
        }

        /// <summary>
        /// Points the warnings pane at this drive's warnings when its pages are the ones shown.
        /// </summary>
        internal void showWarnings()
        {
            CurrentDriveInfo currentDrive = MCManagerClass.Instance.CurrentDriveInfo;
            if ((currentDrive.Name == Name) && (currentDrive.WarningsDelegate != null))
            {
                currentDrive.WarningsDelegate(Name);
            }
        }

        /// <summary>
        /// What the drive reports it supports; null when it is not online or does not report.
        /// </summary>
        internal cCOMMNETAPIDriveCapabilities getDriveCapabilities()
        {
            try
            {
                return OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(OnlineInfo.NodeID).cDriveCapabilities;
            }
            catch
            {
                return null;
            }
        }
    }
}
