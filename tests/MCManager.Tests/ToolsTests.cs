using System.Collections.Generic;
using COMMNETAPI;
using MCManager.Models;
using MCTools.Models;
using MCTools.Models.Scope;
using MCTools.ViewModels;
using Xunit;

namespace MCManager.Tests
{
    /// <summary>
    /// The tools (006) on the simulated drive. The register watcher is driven through its own view
    /// model; the scope's acquisition through ScopeAcquisition, which the scope's view model runs
    /// on its worker; the Motion window's position test motion through the drive-model calls its
    /// motion worker makes (the window's view model holds WPF types, which Mono can't load).
    /// </summary>
    public class ToolsTests
    {
        private static MotionController Drive()
        {
            MCManagerClass.Instance.ScanOnlineDrives();
            MotionController mc = (MotionController)MCManagerClass.Instance.OnlineMControllers[0];
            MCManagerClass.Instance.CurrentDriveInfo.Name = mc.Name;
            return mc;
        }

        [Fact]
        public void TheRegisterWatcherWritesARegisterAndReadsItBackInTheChosenBase()
        {
            MotionController mc = Drive();
            RegisterWatcherViewModel watcher = new RegisterWatcherViewModel();
            RegisterWatchValue row = watcher.RegistersWatchList[0];
            row.Index = "0x607A";
            row.SubIndex = "0x00";
            row.IsValidRegister = true;

            row.Value = "-1234";
            watcher.WriteSingleRegisterValueCommand.Execute(row);
            Assert.Equal(-1234, mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID).Read<int>(0x607A, 0));
            Assert.Equal("0xFFFFFB2E", row.Value);

            mc.writeMCObjectToNetwork("0x607A", "0x00", "4660");
            watcher.ReadSingleRegisterValueCommand.Execute(row);
            Assert.Equal("0x1234", row.Value);
            watcher.IsWatcherInDecimal = true;
            Assert.Equal("4660", row.Value);
        }

        [Fact]
        public void APollingAcquisitionSamplesTheRegisterEachPeriod()
        {
            MotionController mc = Drive();
            mc.writeMCObjectToNetwork("0x607A", "0x00", "-4321");
            ScopeAcquisition acquisition = new ScopeAcquisition(mc, new[] { mc.getObjectByIndex("0x607A", "0x00") });
            List<ScopeChartPoint> points = new List<ScopeChartPoint>();

            acquisition.RunPolling(new PollingModeSettings().MinSampleRate, () => points.Count == 3, sample => points.AddRange(sample));

            Assert.Equal(3, points.Count);
            Assert.All(points, point => Assert.Equal(-4321, point.Value));
            Assert.Equal(0, points[0].Time, 2);
            Assert.InRange(points[2].Time - points[1].Time, 0.045, 0.5);
        }

        [Fact]
        public void APositionTestMotionReachesItsTarget()
        {
            MotionController mc = Drive();
            bool targetReached = false;
            cCOMMNETAPINode.NodeEventHandlerDelegate statusWord = (id, index, sub, size, data, isRead) => targetReached = (data & 1024) == 1024;
            MCObject statusWordObject = mc.getObjectByIndex("0x6041", "0x00");
            mc.addEventReaderDelegate(statusWordObject, statusWord);
            try
            {
                int start = int.Parse(mc.readMCObjectFromNetwork("0x6064", "0x00").Value);
                mc.writeMCObjectToNetwork("0x6081", "0x00", "20000");
                mc.writeMCObjectToNetwork("0x2430", "0x0", "0x0");
                mc.writeMCObjectToNetwork("0x6060", "0x0", "1");
                mc.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                mc.writeMCObjectToNetwork("0x607a", "0x0", (start + 2000).ToString());
                mc.writeMCObjectToNetwork("0x6040", "0x0", "0xF");
                mc.writeMCObjectToNetwork("0x6040", "0x0", "0x3F");
                targetReached = false;

                for (int i = 0; i < 100 && !targetReached; i++)
                {
                    System.Threading.Thread.Sleep(20);
                    mc.readMCObjectFromNetwork(statusWordObject);
                }

                Assert.True(targetReached);
                Assert.Equal((start + 2000).ToString(), mc.readMCObjectFromNetwork("0x6064", "0x0").Value);
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOn);
                Assert.Equal(EStateMachineStatusManaged.SwitchOn, mc.getCurrentState());
            }
            finally
            {
                mc.deleteEventReaderDelegate(statusWordObject, statusWord);
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
            }
        }
    }
}
