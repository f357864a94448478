/*
 * Each test builds the simulated online drive with OnlineDrive.Drive and works on its settings
 * model through the drive's objects, as the pages do. Feedback sensors and counts per revolution
 * set the resolution that the units converter uses. An edited object keeps the page's value in
 * Value, and its SyncValue changes only once the write's result is applied. Warnings are checked
 * by name and page, and macros make a round trip through a temporary mlm file.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MCManager.Models;
using MCManager.Models.Enums;
using Xunit;
using static MCManager.Tests.OnlineDrive;

namespace MCManager.Tests
{
    /// <summary>
    /// The settings model of an online drive (the simulated one), used as the settings pages,
    /// the Composer and the Motion window use it.
    /// </summary>
    public class SettingsModelTests
    {
        [Fact]
        public void PositionAndVelocityConvertWithTheResolutionOfTheActiveFeedback()
        {
            MotionController mc = Drive();
            SettingsFeedbacks feedbacks = mc.ConfigHelper.FeedbacksSettings;
            // The feedbacks page stores its sensors in the drive's objects; the encoder gives
            // 4000 counts per revolution.
            mc.setObjectValue("0x2310", "0x03", feedbacks.getValueFromPositionSensor(PositionFeedbacks.DigitalEncoder));
            mc.setObjectValue("0x2310", "0x02", feedbacks.getValueFromVelocitySensor(VelocityFeedbacks.TYPE_FEEDBACK_DERIVATIVE));
            mc.setObjectValue("0x608F", "0x01", "4000");
            mc.setObjectValue("0x608F", "0x02", "1");
            UnitsConverter converter = mc.UnitsConverter;
            // The resolution is recalculated only here, after the sensor and 0x608F objects are
            // set. Without this call the converter would keep the resolution it had before.
            converter.calculateResolution();

            // 4000 counts over a resolution of 4000 counts per revolution give one turn, which is
            // 360 degrees.
            Assert.Equal(360.0, converter.positionNativeToUser(4000, "º"), 9);
            // Native to user and back in radians must return the same 1234 counts to nine decimal
            // places.
            Assert.Equal(1234.0, converter.positionUserToNative(converter.positionNativeToUser(1234, "rad"), "rad"), 9);
            // 4000 counts per second is one revolution per second, which is 60 rpm.
            Assert.Equal(60.0, converter.velocityNativeToUser(4000, "rpm"), 9);
            Assert.Equal(-250.0, converter.velocityUserToNative(converter.velocityNativeToUser(-250, "º/s"), "º/s"), 9);

            // Without a position sensor the units can't be worked out: values stay in counts.
            mc.setObjectValue("0x2310", "0x03", feedbacks.getValueFromPositionSensor(PositionFeedbacks.TYPE_FEEDBACK_NONE));
            // Recalculated with no position sensor, the conversions pass counts through unchanged,
            // so 4000 stays 4000.
            converter.calculateResolution();
            Assert.False(feedbacks.IsVelocityFeedBackActive(mc));
            Assert.Equal(4000.0, converter.positionNativeToUser(4000, "º"));
            Assert.Equal(4000.0, converter.velocityNativeToUser(4000, "rpm"));
        }

        [Fact]
        public void AnEditedUnitDiffersFromTheDrivesUntilItIsWritten()
        {
            MotionController mc = Drive();
            SettingsUnits units = mc.ConfigHelper.UnitsSettings;
            MCObject positionUnit = mc.getObjectByIndex("0x60a8", "0x0");

            // Leaving the units page stores the edit in the object; the drive still holds counts.
            mc.setObjectValue("0x60a8", "0x0", units.getValueFromUnits("mm"));
            DataTransformer dt = new DataTransformer();
            Assert.Equal("mm", units.getUnitsFromValue(dt.getNumericValueU32(positionUnit.Value)));
            // SyncValue still holds the drive's unit, which maps to "c", because setObjectValue
            // only changed Value.
            Assert.Equal("c", units.getUnitsFromValue(dt.getNumericValueU32(positionUnit.SyncValue)));

            MCObjectIOResult written = mc.writeMCObjectToNetworkConfirmed(positionUnit);
            // Applying the write's result copies the drive's value into the model, so SyncValue
            // becomes "mm".
            mc.setControllerNetworkValues(mc.getObjectsfromIOResult(new ObservableCollection<MCObjectIOResult> { written }));
            Assert.Equal("mm", units.getUnitsFromValue(dt.getNumericValueU32(positionUnit.SyncValue)));
            // A code that matches no unit maps to null.
            Assert.Null(units.getUnitsFromValue(0x12345678));
        }

        [Fact]
        public void WarningsAreListedOnceAndRemovedAndTheBrakeWarningFollowsTheBrakeOutput()
        {
            MotionController mc = Drive();
            ConfigHelper config = mc.ConfigHelper;
            config.AddWarning("Profile Velocity", "Too high", "ProfileSettings");
            // The same warning is added a second time; Single below proves it is listed only once.
            config.AddWarning("Profile Velocity", "Too high", "ProfileSettings");
            Assert.Equal("ProfileSettings", config.Warnings.Single(w => w.Name == "Profile Velocity").PageUri);
            config.RemoveWarning("Profile Velocity", "Too high");
            Assert.DoesNotContain(config.Warnings, w => w.Name == "Profile Velocity");

            // A motor with a brake and no output mapped to it in the drive (0x2A11) is warned
            // about until the I/O page configures an output as brake.
            config.BrakeSettings.IsAvailable = config.BrakeSettings.getAvailableBrakeFromValue("1");
            mc.UpdateBrakeSettingsWarnings();
            Assert.Equal("IOSettings", config.Warnings.Single(w => w.Name == "Brake output").PageUri);
            // With GPO3 set as the brake output, the next update finds a brake output and removes
            // the warning.
            config.IOSettings.Brake = "GPO3";
            mc.UpdateBrakeSettingsWarnings();
            Assert.DoesNotContain(config.Warnings, w => w.Name == "Brake output");
        }

        [Fact]
        public void MacrosSavedToAnMlmFileLoadBackWithTheirComments()
        {
            EmclMacro first = new EmclMacro();
            first.Instructions.Add(new MacroInstruction("0x2c05", "0x01", "0x1"));
            // This instruction has only a comment and an empty index, subindex and value; the
            // round trip must keep it as it is.
            first.Instructions.Add(new MacroInstruction("", "", "", "Set Target Velocity"));
            first.Instructions.Add(new MacroInstruction("0x2c05", "0x03", "12345", "Write"));
            EmclMacro second = new EmclMacro();
            second.Instructions.Add(new MacroInstruction("0x2c05", "0x01", "0x2"));
            string directory = Path.GetTempPath();

            MacroFileSerializer serializer = new MacroFileSerializer();
            serializer.SaveMacrosToMlmFile(directory, "settings_tests.mlm", new ObservableCollection<EmclMacro> { first, second });
            var loaded = serializer.LoadMacrosFromMlmFile(directory, "settings_tests.mlm");
            // The file is deleted before the asserts, so a failed assert does not leave it in the
            // temp folder.
            File.Delete(directory + "settings_tests.mlm");

            Assert.Equal(2, loaded.Count);
            // Index, subindex, value and comment of each instruction are joined with pipes, so
            // order and comments must match too.
            Assert.Equal(first.Instructions.Select(i => i.Index + "|" + i.Subindex + "|" + i.Value + "|" + i.Comment),
                         loaded[0].Instructions.Select(i => i.Index + "|" + i.Subindex + "|" + i.Value + "|" + i.Comment));
            Assert.Equal("0x2", loaded[1].Instructions.Single().Value);
        }
    }
}
