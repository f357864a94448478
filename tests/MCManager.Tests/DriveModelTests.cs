/*
 * Checks the drive model the pages work with: the online MotionController that MCManagerClass
 * holds after the simulated drive is scanned, its dictionary values against what the drive
 * returns, confirmed writes and their results, loss and recovery of the connection, the watchdog's
 * writes, DataTransformer's text parsing and the configuration file. The singletons for the
 * manager, the COMMNETAPI layer and the configuration are shared by every test, so a test that
 * changes one of them puts it back in finally.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using COMMNETAPI;
using MCManager.Models;
using Xunit;

// The simulated drives are shared by the whole process, so tests that use them run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MCManager.Tests
{
    /// <summary>
    /// The drive model as the program joins it: MCManagerClass scans the network through
    /// COMMNETAPI (the simulated drive), and the pages talk to the online MotionController.
    /// </summary>
    public class DriveModelTests
    {
        /// <summary>
        /// Ignores what OnlineDrive.Drive returns and takes the manager's first online controller,
        /// checking that a lookup by its name gives the same instance.
        /// </summary>
        private static MotionController Drive()
        {
            OnlineDrive.Drive();
            Assert.NotEmpty(MCManagerClass.Instance.OnlineMControllers);
            MotionController mc = (MotionController)MCManagerClass.Instance.OnlineMControllers[0];
            Assert.Same(mc, MCManagerClass.Instance.getOnlineMCByName(mc.Name));
            return mc;
        }

        [Fact]
        public void ConfirmedWritesOfTwoTypesAreReadBackFromTheDrive()
        {
            MotionController mc = Drive();
            // The scan uploaded the drive's values (the file's default here is 0x27).
            Assert.Equal(mc.readMCObjectFromNetwork("0x2FF3", "0x00").Value, mc.getObjectByIndex("0x2FF3", "0x00").SyncValue);

            // A U16 written as hex text and an I32 as negative decimal text; each result's
            // SyncValue keeps the text as it was written.
            MCObjectIOResult u16 = mc.writeMCObjectToNetworkConfirmed("0x6073", "0x00", "0x1F4");
            MCObjectIOResult i32 = mc.writeMCObjectToNetworkConfirmed("0x607A", "0x00", "-1234567");
            Assert.False(u16.ErrorFound);
            Assert.False(i32.ErrorFound);
            Assert.Equal("0x1F4", u16.Object.SyncValue);
            Assert.Equal("-1234567", i32.Object.SyncValue);

            // A decimal lookup finds the same object; the read comes from the drive, and the
            // dictionary keeps its own value until the page stores the results.
            MCObject target = mc.getObjectByIndex("24698", "0");
            Assert.Same(mc.getObjectByIndex("0x607a", "0x0"), target);
            Assert.Equal("-1234567", mc.readMCObjectFromNetwork(target).Value);
            // The result's object is not this dictionary entry, so the confirmed write leaves the
            // entry unchanged.
            Assert.NotEqual("-1234567", target.SyncValue);
            // Takes the objects of the results and stores their values into the dictionary, as a
            // page does after its writes.
            mc.setControllerNetworkValues(mc.getObjectsfromIOResult(new ObservableCollection<MCObjectIOResult> { u16, i32 }));
            Assert.Equal("-1234567", target.SyncValue);
        }

        [Fact]
        public void AWriteOutsideTheObjectsLimitsIsReportedAndNotSent()
        {
            MotionController mc = Drive();
            // Read first to show below that the rejected value never reached the drive.
            string before = mc.readMCObjectFromNetwork("0x2430", "0x00").Value;

            // The dictionary limits the command source to 0..6; the drive itself would take 7.
            MCObjectIOResult result = mc.writeMCObjectToNetworkConfirmed("0x2430", "0x00", "7");
            ObservableCollection<MCObjectIOResult> results = new ObservableCollection<MCObjectIOResult> { result };

            Assert.True(result.ErrorFound);
            Assert.Contains("maximum", result.ErrorInfo.ErrorInfo);
            // A result with an error goes to the error list and gives no object to store.
            Assert.Single(mc.getErrorsfromIOResult(results));
            Assert.Empty(mc.getObjectsfromIOResult(results));
            Assert.Equal(before, mc.readMCObjectFromNetwork("0x2430", "0x00").Value);
            // An index the dictionary does not hold is also reported as an error.
            Assert.True(mc.writeMCObjectToNetworkConfirmed("0x9999", "0x00", "1").ErrorFound);
        }

        [Fact]
        public void ADriveThatNoLongerAnswersIsLostAndItsOpenPageClosedWithoutAlerts()
        {
            MotionController mc = Drive();
            bool closed = false;
            // Registered to see whether losing the drive closes its open page.
            mc.addCloseSettingDelegate(() => closed = true);
            // Closes the channel beneath the model, so the next read cannot reach the drive.
            mc.OnlineInfo.Device.Instance.ChannelsGet()[0].Close();
            try
            {
                MCObjectIOResult result = mc.readMCObjectFromNetworkConfirmed("0x6041", "0x00");
                Assert.True(result.ErrorFound);
                // The failed read alone marks the connection as lost and calls the close delegate.
                Assert.True(mc.ConnectionLost);
                Assert.True(closed);
                // No message box once the connection is lost (Mono has none to show).
                mc.printReadErrors(mc.getErrorsfromIOResult(new ObservableCollection<MCObjectIOResult> { result }));
            }
            finally
            {
                // Cleared in finally so later failures do not call into this test's delegate.
                mc.addCloseSettingDelegate(null);
                // A new scan reopens the channel, after which the same controller reads again and
                // no longer counts as lost.
                cCOMMNETAPIBaseClass.Instance.commNet_ScanDevices();
            }
            Assert.False(mc.readMCObjectFromNetworkConfirmed("0x6041", "0x00").ErrorFound);
            Assert.False(mc.ConnectionLost);
        }

        [Fact]
        public void TheWatchdogSetsAndClearsTheDrivesNodeGuarding()
        {
            MotionController mc = Drive();
            ConfigurationManager config = ConfigurationManager.Instance;
            // Watchdog switched on with a time of 1000 and a sample rate of 250.
            config.SetValue("IsWatchDogActive", true);
            config.SetValue("WatchDogTime", 1000);
            config.SetValue("WatchDogSampleRate", 250);

            mc.EnableWatchDog();
            // 0x100C is CANopen's guard time: 0xFA is 250, the sample rate; 0x100D, the life time
            // factor, is 1000 / 250 = 4.
            Assert.Equal("0xFA", mc.readMCObjectFromNetwork("0x100C", "0x00").Value);
            Assert.Equal("0x4", mc.readMCObjectFromNetwork("0x100D", "0x00").Value);

            mc.DisableWatchDog();
            // Disabling sets the life time factor back to 0.
            Assert.Equal("0x0", mc.readMCObjectFromNetwork("0x100D", "0x00").Value);
        }

        [Fact]
        public void TextValuesAreReadAsHexOrDecimalInTheTypesRange()
        {
            DataTransformer dt = new DataTransformer();
            Assert.Equal(50, dt.getNumericValueU8("0x32"));
            // 0xFF read as a signed 8-bit value is -1.
            Assert.Equal(-1, dt.getNumericValue8("0xFF"));
            // Spaces around the text are ignored.
            Assert.Equal(-5, dt.getNumericValue32(" -5 "));
            Assert.Equal(0xFFFFFFF1FFFFFFFFUL, dt.getNumericValueU64("0xFFFFFFF1FFFFFFFF"));
            // 300 does not fit in an unsigned byte, so parsing throws instead of wrapping.
            Assert.Throws<System.OverflowException>(() => dt.getNumericValueU8("300"));
            // 40000 is clamped to 32767, the INTEGER16 maximum; ALL leaves the value unclamped.
            Assert.Equal(32767, dt.checkBoundaries(40000, DataTypeValue.INTEGER16));
            Assert.Equal(-3.5, dt.checkBoundaries(-3.5, DataTypeValue.ALL));
        }

        [Fact]
        public void OptionsAreReadFromAndSavedToTheConfigurationFile()
        {
            // The configuration file sits beside the test binaries; its text is kept so the
            // finally block can restore it.
            string path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.FILE_NAME);
            string saved = System.IO.File.ReadAllText(path);
            ConfigurationManager config = ConfigurationManager.Instance;
            object timeout = config.GetValue("IOTimeout");
            try
            {
                config.SetValue("IOTimeout", 1500u);
                config.SaveConfiguration();
                Assert.Equal(1500u, System.Convert.ToUInt32(config.GetValue("IOTimeout")));
                // Saving writes each option as a "name=value" line.
                Assert.Contains("IOTimeout=1500", System.IO.File.ReadAllLines(path));
                // An unknown option gives null, not an exception.
                Assert.Null(config.GetValue("NoSuchOption"));
            }
            finally
            {
                // Restored both in memory and on disk so other tests see the original timeout.
                config.SetValue("IOTimeout", timeout);
                System.IO.File.WriteAllText(path, saved);
            }
            // Supported languages come from a separate parameters manager, not from the
            // configuration file written above.
            Assert.Equal(new List<string> { "en", "fr", "de", "es" }, ConfigParametersManager.Instance.GetValue("supported_languages"));
        }
    }
}
