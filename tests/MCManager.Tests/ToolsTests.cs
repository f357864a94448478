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
    /// on its worker; the Motion window's position test motion through its macro file and the
    /// drive-model calls its macro download and motion workers make (the window's view model holds
    /// WPF types, which Mono can't load).
    /// </summary>
    public class ToolsTests
    {
        private static MotionController Drive()
        {
            MotionController mc = OnlineDrive.Drive();
            MCManagerClass.Instance.CurrentDriveInfo.Name = mc.Name;
            return mc;
        }

        [Fact]
        public void TheRegisterWatcherWritesARegisterAndReadsItBackInTheChosenBase()
        {
            MotionController mc = Drive();
            RegisterWatcherViewModel watcher = new RegisterWatcherViewModel();
            RegisterWatchValue row = watcher.RegistersWatchList[0];
            // As the view does when the index box loses focus: the register is looked up and a
            // blank row follows it.
            watcher.ValidateIndex(row, "24698");
            watcher.NewGridRow();
            Assert.Equal(new[] { "0x607A", "0x00", "Target position", "INTEGER32" }, new[] { row.Index, row.SubIndex, row.Name, row.DataType });
            Assert.Equal(2, watcher.RegistersWatchList.Count);

            watcher.ValidateValue(row, "-1234");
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
        public void ReadingOneRegisterInTheWatcherKeepsTheDrivesValueInTheDriveModel()
        {
            MotionController mc = Drive();
            RegisterWatcherViewModel watcher = new RegisterWatcherViewModel();
            RegisterWatchValue row = watcher.RegistersWatchList[0];
            watcher.ValidateIndex(row, "24698");
            watcher.ValidateValue(row, "-1234");
            watcher.WriteSingleRegisterValueCommand.Execute(row);

            // The drive's value changes elsewhere; reading the row brings it into the drive model,
            // as reading all rows does.
            mc.writeMCObjectToNetwork("0x607A", "0x00", "4660");
            watcher.ReadSingleRegisterValueCommand.Execute(row);
            Assert.Equal("4660", mc.getObjectByIndex("0x607A", "0x00").SyncValue);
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
            Assert.InRange(points[0].Time, 0, 0.045);
            Assert.InRange(points[2].Time - points[1].Time, 0.045, 0.5);
        }

        [Fact]
        public void APositionTestMotionThroughTheMotionMacroReachesItsTarget()
        {
            MotionController mc = Drive();
            MCObject position = mc.getObjectByIndex("0x6064", "0x0");
            try
            {
                // The macro download (MacroDownloadWorkerDoWork): clear macro 60, write the file's instructions.
                Assert.False(mc.writeMCObjectToNetworkConfirmed("0x2c04", "0x04", "0x3c").ErrorFound);
                EmclMacro macro = new MotionMacros().PositionMacro;
                Assert.NotEmpty(macro.Instructions);
                foreach (MacroInstruction instruction in macro.Instructions)
                {
                    Assert.False(mc.writeMCObjectToNetworkConfirmed(instruction.Index, instruction.Subindex, instruction.Value).ErrorFound);
                }

                // setUserMotionValues (relative move of 2000), then WorkerMotionWithMacrosDoWork.
                int start = int.Parse(mc.readMCObjectFromNetwork(position).Value);
                mc.writeMCObjectToNetwork("0x6081", "0x0", "20000");
                mc.writeMCObjectToNetwork("0x2c00", "0x50", "0x1");
                mc.writeMCObjectToNetwork("0x2c00", "0x56", "2000");
                Assert.False(mc.writeMCObjectToNetworkConfirmed("0x2430", "0x0", "0").ErrorFound);
                mc.writeMCObjectToNetworkConfirmed("0x6060", "0x0", "1");
                mc.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                // Run twice: each run moves 2000 on from where the last one ended.
                for (int run = 1; run <= 2; run++)
                {
                    mc.writeMCObjectToNetwork("0x2c04", "0x07", "0x3c");
                    string target = (start + 2000 * run).ToString();
                    for (int i = 0; i < 100 && mc.readMCObjectFromNetwork(position).Value != target; i++)
                    {
                        System.Threading.Thread.Sleep(20);
                    }
                    Assert.Equal(target, mc.readMCObjectFromNetwork(position).Value);
                }
            }
            finally
            {
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
            }
        }
    }
}
