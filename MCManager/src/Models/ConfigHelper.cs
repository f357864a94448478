/*
 * A drive's settings as its settings pages edit them: one settings object per page, handed from
 * visit to visit, and the warnings the pages raise about values that do not fit together (listed
 * by the warnings pane).
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace MCManager.Models
{
    public class ConfigHelper
    {
        private const string sCGPOMappingParameterIndex = "0x2A11";
        private const string sCBrakeWarningName = "Brake output";
        private const string sCBrakeWarningMessage = "Motor brake is available but no output is configured as brake";
        private const string sCBrakeWarningPage = "IOSettings";

        private readonly MotionController _mc;
        private SettingsIO _ioSettings;

        public ConfigHelper(MotionController mc)
        {
            _mc = mc;
            Warnings = new ObservableCollection<WarningMessage>();

            MotorSettings = new SettingsMotor(mc);
            UnitsSettings = new SettingsUnits();
            FeedbacksSettings = new SettingsFeedbacks(mc);
            SensorsSettings = new SettingsSensors();
            CommutationSettings = new SettingsCommutation(mc);
            BrakeSettings = new SettingsBrake();
            PowerSettings = new SettingsPower();
            CurrentLoopSettings = new SettingsCurrentLoop();
            VelocityLoopSettings = new SettingsVelocityLoop();
            PositionLoopSettings = new SettingsPositionLoop();
            LoopsConfigSettings = new SettingsLoopsConfig();
            ProfileSettings = new SettingsProfile();
            MotionSettings = new SettingsMotion(mc);
            HomingSettings = new SettingsHoming();
            LimitsSettings = new SettingsLimits();
            SourcesSettings = new SettingsSources();
            if (mc != null)
            {
                readPageChoices(mc);
            }
        }

        public SettingsMotor MotorSettings { get; set; }

        public SettingsUnits UnitsSettings { get; set; }

        public SettingsFeedbacks FeedbacksSettings { get; set; }

        public SettingsSensors SensorsSettings { get; set; }

        public SettingsCommutation CommutationSettings { get; set; }

        public SettingsBrake BrakeSettings { get; set; }

        public SettingsPower PowerSettings { get; set; }

        public SettingsCurrentLoop CurrentLoopSettings { get; set; }

        public SettingsVelocityLoop VelocityLoopSettings { get; set; }

        public SettingsPositionLoop PositionLoopSettings { get; set; }

        public SettingsLoopsConfig LoopsConfigSettings { get; set; }

        public SettingsProfile ProfileSettings { get; set; }

        public SettingsMotion MotionSettings { get; set; }

        public SettingsHoming HomingSettings { get; set; }

        public SettingsLimits LimitsSettings { get; private set; }

        public SettingsSources SourcesSettings { get; private set; }

        /// <summary>Made on first use: its rows are WPF-bound objects.</summary>
        public SettingsIO IOSettings
        {
            get
            {
                if (_ioSettings == null)
                {
                    _ioSettings = new SettingsIO();
                }
                return _ioSettings;
            }
            set { _ioSettings = value; }
        }

        /// <summary>Warnings of this drive, one per setting name and message.</summary>
        public ObservableCollection<WarningMessage> Warnings { get; private set; }

        /// <summary>
        /// Starts the settings that decide which pages apply (Tree) from the drive's objects, as
        /// SettingsMotor does the motor type; the pages load the rest when opened.
        /// </summary>
        private void readPageChoices(MotionController mc)
        {
            DataTransformer dt = new DataTransformer();
            FeedbacksSettings.PositionSensor = FeedbacksSettings.getPositionSensor(mc);
            FeedbacksSettings.VelocitySensor = FeedbacksSettings.getVelocitySensor(mc);
            MCObject obj = mc.getObjectByIndex("0x2305", "0x01");
            if (obj != null)
            {
                CommutationSettings.CommutationSensor = CommutationSettings.getCommutationSensorByValue(obj.Value);
            }
            obj = mc.getObjectByIndex("0x2305", "0x02");
            if (obj != null)
            {
                CommutationSettings.InitialAngleDetermination = CommutationSettings.getInitialAngleFromValue(dt.getNumericValueU8(obj.Value));
            }
            obj = mc.getObjectByIndex("0x2A05", "0x01");
            if (obj != null)
            {
                BrakeSettings.IsAvailable = BrakeSettings.getAvailableBrakeFromValue(obj.Value);
            }
            obj = mc.getObjectByIndex("0x2507", "0x01");
            if (obj != null)
            {
                LoopsConfigSettings.EnableTorqueValue = LoopsConfigSettings.getValueFromNativeTorque(dt.getNumericValueU8(obj.Value));
            }
            obj = mc.getObjectByIndex("0x2507", "0x05");
            if (obj != null)
            {
                LoopsConfigSettings.EnableVelocityValue = LoopsConfigSettings.getValueFromNativeVelocity(dt.getNumericValueU8(obj.Value));
            }
        }

        /// <summary>
        /// Lists a warning about a setting, with the page (view name) where it is set; a warning
        /// already listed is not listed twice.
        /// </summary>
        public void AddWarning(string name, string message, string page)
        {
            if (!Warnings.Any(w => (w.Name == name) && (w.Message == message)))
            {
                Warnings.Add(new WarningMessage(name, message, page));
            }
            if (_mc != null)
            {
                _mc.showWarnings();
            }
        }

        /// <summary>
        /// Removes the warning with this setting name and message, if listed.
        /// </summary>
        public void RemoveWarning(string name, string message)
        {
            WarningMessage warning = Warnings.FirstOrDefault(w => (w.Name == name) && (w.Message == message));
            if (warning != null)
            {
                Warnings.Remove(warning);
            }
        }

        /// <summary>
        /// Enables or disables editing on the pages whose settings carry the flag.
        /// </summary>
        public void setSettingsEnabled(bool enabled)
        {
            MotorSettings.IsEnabled = enabled;
            UnitsSettings.IsEnabled = enabled;
            CommutationSettings.IsEnabled = enabled;
            LoopsConfigSettings.IsEnabled = enabled;
            MotionSettings.IsEnabled = enabled;
        }

        /// <summary>
        /// Warns when the motor has a brake but no output is configured as brake: the output set
        /// on the I/O page, or, before that page was opened, the drive's GPO mapping.
        /// </summary>
        internal void UpdateBrakeSettingsWarnings()
        {
            bool warn = false;
            if (BrakeSettings.HasBrake)
            {
                if ((_ioSettings != null) && (_ioSettings.Brake != null))
                {
                    warn = (_ioSettings.Brake == "None");
                }
                else
                {
                    warn = !isBrakeOutputMapped();
                }
            }

            if (warn)
            {
                AddWarning(sCBrakeWarningName, sCBrakeWarningMessage, sCBrakeWarningPage);
            }
            else
            {
                RemoveWarning(sCBrakeWarningName, sCBrakeWarningMessage);
            }
        }

        /// <summary>
        /// True when one of the drive's outputs is mapped to the brake, or the drive has no
        /// output mapping to tell.
        /// </summary>
        private bool isBrakeOutputMapped()
        {
            MCObject count = (_mc != null) ? _mc.getObjectByIndex(sCGPOMappingParameterIndex, "0x00") : null;
            if (count == null)
            {
                return true;
            }
            DataTransformer dt = new DataTransformer();
            ushort outputs = dt.getNumericValueU16(count.Value);
            for (ushort output = 1; output <= outputs; output++)
            {
                MCObject mapping = _mc.getObjectByIndex(sCGPOMappingParameterIndex, "0x" + output.ToString("X"));
                if ((mapping != null) && (dt.getNumericValueU16(mapping.Value) == (ushort)GPOMappingParameter.MAPPING_BRAKE))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
