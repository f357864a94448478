using System.Collections.Generic;
using CONTLIB;
using MCManager.Models;
using Xunit;
using static MCManager.Tests.OnlineDrive;

namespace MCManager.Tests
{
    /// <summary>
    /// Jobs of the loops and power pages. Their view models derive from Telerik's ViewModelBase
    /// with WPF-typed fields, which Mono cannot load, so each test calls the classes on the job's
    /// path as the page calls them: CONTLIB, the online MotionController and the simulated drive.
    /// </summary>
    public class LoopsPowerTests
    {
        private static readonly DataTransformer _dt = new DataTransformer();

        [Fact]
        public void CurrentLoopGainsDesignedOnTheIdentifiedPlantAreWrittenToTheDrive()
        {
            MotionController mc = Drive();
            cCONTLIBBaseClass lib = cCONTLIBBaseClass.Instance;

            // Identify the plant (LoopsCurrentViewModel.WorkerDoModellize).
            lib.contlibNET_Init(mc.OnlineInfo.Device.Instance);
            _tModel model = new _tModel();
            _tSystemRes resolution = new _tSystemRes();
            Assert.Equal(0, lib.contlibNET_Tune_ModelizePlant(mc.OnlineInfo.NodeID, 0, 250000, 50, ref model, ref resolution));
            _tBoundary bandwidth;
            bandwidth.Min = 0;
            bandwidth.Max = 0;
            _tBoundary damping;
            damping.Min = 0;
            damping.Max = 0;
            Assert.Equal(0, lib.contlibNET_Tune_CheckControllerBoundaries(0, ref model, ref bandwidth, ref damping));

            // Calculate the controller (OnCalcController): the proposed gains become the page's values.
            _tController controller = new _tController();
            double phaseMargin = 0;
            List<_tObjValue> proposed = new List<_tObjValue>();
            Assert.Equal(0, lib.contlibNET_Tune_CalcController(0, ref model, ref resolution, ref controller, 1, 200, ref phaseMargin, proposed));
            Assert.Equal(3, proposed.Count);

            // Download (OnSaveValues): each gain goes to 0x2502 and 0x2503.
            foreach (_tObjValue gain in proposed)
            {
                Assert.Equal(0x2503u, gain.u32Index);
                string subIndex = "0x0" + gain.u8SubIndex;
                Download(mc, "0x2502", subIndex, gain.i64Value.ToString());
                MCObjectIOResult result = Download(mc, "0x2503", subIndex, gain.i64Value.ToString());
                Assert.Equal(gain.i64Value, (long)_dt.getNumericValueU32(result.Object.SyncValue));
                Assert.Equal(gain.i64Value, (long)_dt.getNumericValueU32(mc.readMCObjectFromNetwork("0x2502", subIndex).Value));
            }
            Assert.True(proposed[0].i64Value > 0 && proposed[1].i64Value > 0);
        }

        [Fact]
        public void LoopAndControlFunctionValuesAreDownloadedAndUploaded()
        {
            MotionController mc = Drive();
            List<string[]> values = new List<string[]>();
            for (int sub = 1; sub <= 6; sub++)
            {
                values.Add(new[] { "0x2501", "0x0" + sub, (3000000000u + sub).ToString() });
            }
            for (int sub = 1; sub <= 7; sub++)
            {
                values.Add(new[] { "0x2500", "0x0" + sub, (1000 * sub).ToString() });
            }
            values.Add(new[] { "0x2504", "0x01", "0x1" });
            values.Add(new[] { "0x2504", "0x02", "250" });
            // Control functions: following error, position and velocity windows, velocity threshold.
            foreach (string index in new[] { "0x6065", "0x6067", "0x606D", "0x606F" })
            {
                values.Add(new[] { index, "0x00", "100" });
            }

            foreach (string[] value in values)
            {
                Download(mc, value[0], value[1], value[2]);
                // A local edit that the upload replaces.
                mc.getObjectByIndex(value[0], value[1]).Value = "0";
            }

            // Upload (OnClosedRead/OnReadValues): confirmed reads, then the drive's values are kept.
            Upload(mc, values);

            foreach (string[] value in values)
            {
                MCObject obj = mc.getObjectByIndex(value[0], value[1]);
                Assert.Equal(_dt.getNumericValueU32(value[2]), _dt.getNumericValueU32(obj.SyncValue));
                Assert.Equal(_dt.getNumericValueU32(value[2]), _dt.getNumericValueU32(obj.Value));
            }
        }

        [Fact]
        public void LoopsConfigurationOptionsAreWrittenAsTheirFlags()
        {
            MotionController mc = Drive();
            SettingsLoopsConfig settings = mc.ConfigHelper.LoopsConfigSettings;

            // Download (LoopsConfigurationViewModel.OnSaveValues): option text to flag, written
            // with confirmation; the drive's flag gives the synchronised option text back.
            foreach (string option in new[] { "Enabled", "Disabled" })
            {
                MCObjectIOResult torque = Download(mc, "0x2507", "0x01", settings.getNativeFromValueTorque(option));
                MCObjectIOResult velocity = Download(mc, "0x2507", "0x05", settings.getNativeFromValueVelocity(option));
                Assert.Equal(option, settings.getValueFromNativeTorque(_dt.getNumericValueU8(torque.Object.SyncValue)));
                Assert.Equal(option, settings.getValueFromNativeVelocity(_dt.getNumericValueU8(velocity.Object.SyncValue)));
            }
        }

        [Fact]
        public void PowerRangeChoiceIsWrittenAsItsObject()
        {
            MotionController mc = Drive();

            // Download of the selected range entry ("0x0".."0x2" by position), then leaving the
            // page (SaveParameters) stores it in the settings and the local object.
            MCObjectIOResult result = Download(mc, "0x2ffd", "0x00", "0x2");
            Assert.Equal(2, _dt.getNumericValueU8(result.Object.SyncValue));
            Assert.Equal(2, _dt.getNumericValueU8(mc.readMCObjectFromNetwork("0x2ffd", "0x00").Value));

            SettingsPower settings = new SettingsPower();
            settings.CurrentRange = "0x1";
            mc.ConfigHelper.PowerSettings = settings;
            mc.setObjectValue("0x2ffd", "0x00", settings.CurrentRange);
            Assert.Equal(1, _dt.getNumericValueU8(mc.getObjectByIndex("0x2ffd", "0x00").Value));
        }

        [Fact]
        public void MaxCurrentCalculationFailsWhileTheDriveHasNoMotorResistance()
        {
            MotionController mc = Drive();
            cCONTLIBBaseClass lib = cCONTLIBBaseClass.Instance;

            // LoopsCurrentViewModel.WorkerDoCalculateMaxCurrent: 0x2701/01 from the drive, then
            // CalculateMaxDuty; a non-zero result is reported and identification stays disabled.
            foreach (string resistance in new[] { "0", "1000" })
            {
                Download(mc, "0x2701", "0x01", resistance);
                MCObjectIOResult read = mc.readMCObjectFromNetworkConfirmed(mc.getObjectByIndex("0x2701", "0x01"));
                double dResistance = _dt.getNumericValueU16(read.Object.Value);
                lib.contlibNET_Init(mc.OnlineInfo.Device.Instance);
                double dMaxDuty;
                int result = lib.contlibNET_CalculateMaxDuty(mc.OnlineInfo.NodeID, ref dResistance, out dMaxDuty);

                Assert.Equal(resistance == "0", result != 0);
                Assert.Equal(resistance == "0", dMaxDuty == 0);
            }
        }
    }
}
