using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using COMMNETAPI;
using CONTLIB;
using MCManager.Models;
using MCManager.Models.Enums;
using MCSettings.Models;
using Xunit;
using static MCManager.Tests.OnlineDrive;

namespace MCManager.Tests
{
    /// <summary>
    /// Jobs of the sensor, motion and motor pages and their check dialogs. The pages' and dialogs'
    /// view models hold WPF-typed fields (brushes, visibilities, windows), which Mono cannot load,
    /// so each test calls the classes on the job's path as the view model calls them: the online
    /// MotionController with the simulated drive, the settings model, COMMNETAPI's sin/cos test,
    /// CONTLIB, the drive's ConfigSaver and the dialogs' WizardResults rows.
    /// </summary>
    public class SensorsMotionTests
    {
        private static readonly DataTransformer _dt = new DataTransformer();

        [Fact]
        public void MotionSettingsAreDownloadedToAndUploadedFromTheDrive()
        {
            MotionController mc = Drive();
            SettingsMotion settings = mc.ConfigHelper.MotionSettings;
            string inverted = settings.SystemPolarityValues[1];
            decimal period = settings.InterpolationPeriodIndexes[0];

            // Download (MotionSettingsViewModel.OnSaveValues): each edit through its conversion.
            Download(mc, "0x6060", "0x00", settings.getValueFromOpMode(OperationMode.CyclicalSynchronousPosition).ToString());
            Download(mc, "0x2400", "0x00", settings.getValueFromPolarity(inverted));
            Download(mc, "0x60B2", "0x00", "-120");
            Download(mc, "0x60C2", "0x02", settings.GetValueFromInterpolationTimeIndex(period).ToString());

            // Leaving the page stores other edits in the objects only (SaveParameters).
            mc.setObjectValue("0x60B2", "0x00", "7");
            mc.setObjectValue("0x6060", "0x00", "1");

            // Upload (OnClosedRead): confirmed reads, then the drive's values are kept.
            Upload(mc, new[] { new[] { "0x6060", "0x00" }, new[] { "0x2400", "0x00" }, new[] { "0x60B2", "0x00" }, new[] { "0x60C2", "0x02" } });

            Assert.Equal(OperationMode.CyclicalSynchronousPosition, settings.getOpModeFromValue(_dt.getNumericValue8(mc.getObjectByIndex("0x6060", "0x00").Value)));
            Assert.Equal(inverted, settings.getPolarityFromValue(_dt.getNumericValueU32(mc.getObjectByIndex("0x2400", "0x00").SyncValue)));
            // The torque offset's drive value is its SyncValue (GetParameters, OnClosedRead).
            MCObject torqueOffset = mc.getObjectByIndex("0x60B2", "0x00");
            Assert.Equal(-120, _dt.getNumericValue16(torqueOffset.SyncValue));
            Assert.Equal(-120, _dt.getNumericValue16(torqueOffset.Value));
            Assert.Equal(period, settings.GetInterpolationTimeIndexFromValue(_dt.getNumericValue8(mc.getObjectByIndex("0x60C2", "0x02").Value)));
        }

        [Fact]
        public void TheEncoderCheckProposalAppliedOnTheEncoderPageIsWrittenToTheDrive()
        {
            MotionController mc = Drive();
            Download(mc, "0x2311", "0x00", "1");

            // The check (CheckDigitalEncoderWindowViewModel.WorkerDoWork): the library proposes
            // the swap mode, shown against the drive's one, and the rows are saved on OK (OnClose).
            cCONTLIBBaseClass.Instance.contlibNET_Init(mc.OnlineInfo.Device.Instance);
            List<_tObjValue> payload = new List<_tObjValue>();
            Assert.Equal((int)RESULT_ERROR.NO_ERROR, cCONTLIBBaseClass.Instance.contlibNET_EncoderTest(mc.OnlineInfo.NodeID, (byte)ENCODER_INDEX.E1, 10, 5000, payload));
            Assert.Equal(1, _dt.getNumericValueU8(mc.readMCObjectFromNetwork("0x2311", "0x00").Value));
            Assert.Equal(0, payload[0].i64Value);
            mc.ConfigSaver.addSavedObject("DigEncoderWizardResult", new ObservableCollection<WizardResults> { new WizardResults("Inverted", "Standard") });

            // The page (SensorDigitalEncoderViewModel.OnCheckEncoder) takes the proposal as its
            // edit, and its download writes it.
            ObservableCollection<WizardResults> results = (ObservableCollection<WizardResults>)mc.ConfigSaver.getSavedObject("DigEncoderWizardResult");
            mc.ConfigHelper.SensorsSettings.EncoderSwapMode = (results[0].SuggestedValue == "Inverted") ? "1" : "0";
            MCObjectIOResult written = Download(mc, "0x2311", "0x00", mc.ConfigHelper.SensorsSettings.EncoderSwapMode);
            Assert.Equal(0, _dt.getNumericValueU8(written.Object.SyncValue));
            Assert.Equal(0, _dt.getNumericValueU8(mc.readMCObjectFromNetwork("0x2311", "0x00").Value));
        }

        [Fact]
        public void TheMotorPhasesAreCheckedAtACurrentWithinTheMaximumDuty()
        {
            MotionController mc = Drive();
            Download(mc, "0x2701", "0x01", "2400");
            cCONTLIBBaseClass lib = cCONTLIBBaseClass.Instance;

            // Calculate max current (CheckMotorPhasesWindowViewModel.WorkerCalcMaxCurrentDoWork).
            double resistance = _dt.getNumericValueU16(mc.readMCObjectFromNetworkConfirmed(mc.getObjectByIndex("0x2701", "0x01")).Object.Value);
            lib.contlibNET_Init(mc.OnlineInfo.Device.Instance);
            double maxDuty;
            Assert.Equal(0, lib.contlibNET_CalculateMaxDuty(mc.OnlineInfo.NodeID, ref resistance, out maxDuty));
            int currentLevel = Math.Min(50, (int)maxDuty);
            Assert.True(currentLevel > 0);

            // Check phases (WorkerCheckPhasesDoWork): 0 is a correct connection.
            Assert.Equal(0, lib.contlibNET_PhaseDetection(mc.OnlineInfo.NodeID, 5000, currentLevel));
        }

        [Fact]
        public void TheSinCosCalibrationProposesTheDrivesOffsetsAndGainsAndIsStoppedByTheUser()
        {
            MotionController mc = Drive();
            // The test of the drive, as CalibrateSinCosWindowViewModel finds it.
            cCOMMNETAPISinCosCalibrationTest test = mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID).cSinCosCalibrationTest;
            int samples = 0;
            double idealAmplitude = 0;
            test.AttachRealSinCosDataReceivedEventHandler((sin, cos) => samples++);
            test.AttachIdealSinCosParametersCalculatedEventHandlerDelegate((amplitude, offset) => idealAmplitude = amplitude);
            test.SetRatedVoltagePercentageUsed(test.u8MaxRatedVoltagePercentageUsed);
            test.SetTestDuration(test.u32MinTestDuration);
            test.Run();

            Assert.True(samples > 0);
            Assert.True(idealAmplitude > 0);
            // The result rows: each proposed object is the drive's, found by its index in hex.
            List<tProposedObjectManaged> proposed = test.ProposedObjects;
            Assert.Equal(4, proposed.Count);
            string[] names = new string[4];
            for (int i = 0; i < 4; i++)
            {
                MCObject old = mc.getObjectByIndex("0x" + proposed[i].u32ObjectIndex.ToString("X"), "0x" + proposed[i].u8ObjectSubindex.ToString("X"));
                names[i] = old.Name;
                Assert.InRange(Math.Round((ushort)proposed[i].i64ObjectValue * 1000.0 / 65535.0) / 10.0, 0.1, 100.0);
            }
            Assert.Equal(new[] { "0x2341", "0x2341", "0x2342", "0x2342" }, Array.ConvertAll(proposed.ToArray(), p => "0x" + p.u32ObjectIndex.ToString("X")));
            Assert.Equal(4, new HashSet<string>(names).Count);

            // Stop (OnStopTimer) while the test runs: Run ends with the user's stop.
            test.AttachRealSinCosDataReceivedEventHandler((sin, cos) => { });
            Thread stopper = new Thread(() =>
            {
                Thread.Sleep(200);
                mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID).cSinCosCalibrationTest.Stop();
            });
            stopper.Start();
            Exception stopped = Assert.ThrowsAny<Exception>(() => test.Run());
            stopper.Join();
            Assert.Contains("stopped", stopped.Message);
        }
    }
}
