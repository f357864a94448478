/*
 * Collects image locations as constants, grouped by where they appear: toolbar, player bar, tree
 * view, wizards and shared data templates, plus one shared converter instance. Toolbar, player and
 * wizard entries are relative paths into a Resources folder. The tree-view entries and
 * SinCosCalibrateImage are bare file names, so the code that uses them has to supply the folder.
 * Several names point at the same file, so replacing that file changes every entry that shares it.
 */
using MCManager.ViewModels.ViewHelpers;

namespace MCSettings
{
    /// <summary>
    /// Holds only constants and one static field, so no member needs an instance.
    /// </summary>
    internal class ResourceNames
    {
        /* Tool Bar */
        internal const string LoadNetworkIcon = "../Resources/upload.png";
        /// <summary>
        /// These paths climb one level before Resources, so they resolve relative to the location
        /// of whatever uses them.
        /// </summary>
        internal const string SaveNetworkIcon = "../Resources/download.png";
        internal const string EnableImage = "../Resources/toolbar_enable.png";
        internal const string DisableImage = "../Resources/toolbar_disable.png";
        internal const string ResetImage = "../Resources/toolbar_freset.png";
        internal const string ScopeImage = "../Resources/scope.png";
        internal const string MotionImage = "../Resources/motion.png";
        internal const string ComposerImage = "../Resources/composer.png";
        internal const string UnitsTransformerImage = "../Resources/converter.png";

        /* Player Bar */
        internal const string PlayImage = "../Resources/play.png";
        internal const string StopImage = "../Resources/stop.png";

        /* TreeView */
        internal const string ActuatorImage = "actuator_48.png";
        internal const string BrakeImage = "brake_48.png";
        internal const string CommutationImage = "commutation_48.png";
        internal const string DCTachometerImage = "tachometer_48.png";
        internal const string EncoderAnalogImage = "sincos_48.png";
        internal const string EncoderAnalogSignalImage = "analog_sensor_48.png";
        internal const string EncoderDigitalImage = "encoder_digital_48.png";
        internal const string FeedBackImage = "feedback_48.png";
        /// <summary>
        /// Shares its file with EncoderAnalogSignalImage, just as HallsDigitalImage shares
        /// encoder_digital_48.png with EncoderDigitalImage.
        /// </summary>
        internal const string HallsAnalogImage = "analog_sensor_48.png";
        internal const string HallsDigitalImage = "encoder_digital_48.png";
        internal const string IOImage = "io_48.png";
        internal const string IOSmallImage = "io_24.png";
        internal const string LimitsImage = "limits_48.png";
        internal const string LimitsSmallImage = "limits_24.png";
        internal const string ControlImage = "controlfunction_48.png";
        internal const string MotionSettingImage = "motion_setting_48.png";
        internal const string MotionSettingSmallImage = "motion_setting_24.png";
        internal const string MotorImage = "motor_48.png";
        internal const string PowerImage = "power_48.png";
        internal const string SettingsImage = "settings_48.png";
        internal const string SourcesImage = "sources_48.png";
        internal const string UnitsImage = "units_48.png";
        internal const string LoopsConfigImage = "loops_48.png";
        /// <summary>
        /// The current, velocity and position loop entries name the same file, so all three show
        /// one icon.
        /// </summary>
        internal const string CurrentLoopImage = "loop_48.png";
        internal const string VelocityLoopImage = "loop_48.png";
        internal const string PositionLoopImage = "loop_48.png";
        internal const string ProfileImage = "profile_48.png";
        internal const string PDOImage = "pdo_48.png";


        /* Wizards */

        #region Motor Wizard
        internal const string MotorPhases = "../Resources/motor_phases.png";
        #endregion

        #region Current Wizard
        internal const string CurrentLoop = "../Resources/CurrentLoop.png";
        #endregion

        #region DigitalEncoder Wizard
        internal const string DigEncAutoCheck = "../Resources/denc_autocheck.png";
        #endregion

        #region SinCos Wizard
        internal const string SinCosRestore = "../Resources/sincos_restore.png";
        internal const string SinCosCheck = "../Resources/sincos_check.png";
        internal const string SinCosCalibrate = "../Resources/sincos_calibrate.png";
        #endregion

        #region Digital Halls Wizard
        /// <summary>
        /// Each wizard image is a relative path like the toolbar entries; the analog-halls wizard
        /// has three, matching the SinCos set.
        /// </summary>
        internal const string DigHallsCheck = "../Resources/dhalls_check.png";
        #endregion

        #region AnHalls Wizard
        internal const string AnHallsRestore = "../Resources/ahalls_restore.png";
        internal const string AnHallsCheck = "../Resources/ahalls_check.png";
        internal const string AnHallsCalibrate = "../Resources/ahalls_calibrate.png";
        #endregion

        /* Common datatemplate images */
        internal const string WarningImage = "../Resources/warning_small.png";
        /// <summary>
        /// Unlike WarningImage above, this entry is a bare file name.
        /// </summary>
        internal const string SinCosCalibrateImage = "sincos_calibrate_32.png";

        /// <summary>
        /// A single converter created when the class is first used and shared by every caller.
        /// </summary>
        internal static ConfigKeyToImageSourceConverter ImageConverter = new ConfigKeyToImageSourceConverter();
    }
}
