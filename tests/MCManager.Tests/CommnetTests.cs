using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using COMMNETAPI;
using Xunit;

namespace MCManager.Tests
{
    /// <summary>
    /// COMMNETAPI through its public API on the simulated drive.
    /// </summary>
    public class CommnetTests
    {
        private const string DEVICES_SETTING = "COMMNET_SIMULATED_DEVICES";

        private static List<cCOMMNETAPIDevice> Scan(string devices)
        {
            Environment.SetEnvironmentVariable(DEVICES_SETTING, devices);
            try
            {
                cCOMMNETAPIBaseClass.Instance.commNet_Init();
                cCOMMNETAPIBaseClass.Instance.commNet_LibLoadAll();
                cCOMMNETAPIBaseClass.Instance.commNet_ScanDevices();
                return cCOMMNETAPIBaseClass.Instance.DevicesGet();
            }
            finally
            {
                Environment.SetEnvironmentVariable(DEVICES_SETTING, null);
            }
        }

        private static cCOMMNETAPINode DefaultNode()
        {
            return Scan(null)[0].ChannelsGet()[0].GetNodeByID(1);
        }

        private static string Error(Action action)
        {
            return Assert.ThrowsAny<Exception>(action).Message;
        }

        [Fact]
        public void ScanFindsTheConfiguredDevicesOfTheLoadedDriversAndReachesTheirNodes()
        {
            List<cCOMMNETAPIDevice> devices = Scan("SerialRS232:COM7:1; CANPeak:PCAN-USB:1,2");
            Assert.Equal(new[] { "COM7", "PCAN-USB" }, devices.Select(d => d.DeviceInfo.strFriendlyName));
            cCOMMNETAPIChannel can = devices[1].ChannelsGet()[0];
            Assert.Equal(new byte[] { 1, 2 }, can.NodesGet().Select(n => n.u8NodeID));
            Assert.Equal(ENodeTypeManaged.CAN, can.GetNodeByID(2).NodeTypeGet());
            Assert.Same(can.NodesGet()[1], devices[1].ChannelsGet()[0].GetNodeByID(2));

            cCOMMNETAPIBaseClass.Instance.commNet_LibUnload(EDriverTypeManaged.CANPeak);
            cCOMMNETAPIBaseClass.Instance.commNet_ScanDevices();
            Assert.Single(cCOMMNETAPIBaseClass.Instance.DevicesGet());

            cCOMMNETAPINode node = DefaultNode();
            Assert.Equal("COM1", cCOMMNETAPIBaseClass.Instance.DevicesGet()[0].DeviceInfo.strFriendlyName);
            Assert.Equal(ENodeTypeManaged.Serial, node.NodeTypeGet());
            Assert.Contains(EDriveModesManaged.CyclicSyncPosition, node.cDriveCapabilities.SupportedDriveModes);
        }

        [Fact]
        public void ObjectsKeepTheirTypedValuesAndUnknownOnesGiveTheErrorText()
        {
            cCOMMNETAPINode node = DefaultNode();
            node.Write<int>(0x607A, 0, -123456);
            Assert.Equal(-123456, node.Read<int>(0x607A, 0));
            node.WriteUint16(0x2C00, 1, 0xFFFE, 100);
            Assert.Equal(0xFFFE, node.ReadUint16(0x2C00, 1, 100));
            Assert.Equal(-2, node.ReadInt16(0x2C00, 1));
            node.Write<ulong>(0x2C00, 2, UInt64.MaxValue);
            Assert.Equal(UInt64.MaxValue, node.Read<ulong>(0x2C00, 2));
            node.Write<sbyte>(0x6060, 0, -1);
            Assert.Equal((sbyte)-1, node.Read<sbyte>(0x6061, 0));

            Assert.Equal("COMMNETAPI. Error in cCOMMNETAPINode::ReadUint32: Invalid or unknown motion control parameter",
                Error(() => node.Read<uint>(0x0500, 0)));
        }

        [Fact]
        public void StateMachineEnablesTheDriveAndResetsAFault()
        {
            cCOMMNETAPINode node = DefaultNode();
            cCOMMNETAPIStateMachine stateMachine = node.cMotionController.cStateMachine;
            List<long> statuswords = new List<long>();
            cCOMMNETAPINode.NodeEventHandlerDelegate handler = (id, index, sub, size, data, isRead) => { lock (statuswords) statuswords.Add(data); };
            node.AttachNodeEventHandler(0x6041, 0, handler);
            try
            {
                // Profile velocity: the actual velocity follows its target while operation is enabled.
                node.Write<sbyte>(0x6060, 0, 3);
                node.Write<int>(0x60FF, 0, 1000);
                stateMachine.SetStateMachineStatus(EStateMachineStatusManaged.OperationEnabled);
                Assert.Equal(0x27, node.Read<ushort>(0x6041, 0) & 0x6F);
                Assert.Contains(0x27L, statuswords.Select(s => s & 0x6F));
                Assert.Equal(1000, node.Read<int>(0x606C, 0));

                // Cyclic sync position with a following error window the motor can't keep: Fault.
                node.Write<sbyte>(0x6060, 0, 8);
                node.Write<uint>(0x6080, 0, 1);
                node.Write<uint>(0x6065, 0, 10);
                node.Write<int>(0x607A, 0, node.Read<int>(0x6064, 0) + 1000);
                Assert.Equal(0x08, node.Read<ushort>(0x6041, 0) & 0x4F);
                Assert.Equal(0x8611u, node.Read<uint>(0x1003, 1));
                Assert.Equal("COMMNETAPI. Error in cCOMMNETAPINode::SetStateMachineStatus: Unable to reach desired State Machine state",
                    Error(() => stateMachine.SetStateMachineStatus(EStateMachineStatusManaged.OperationEnabled)));

                stateMachine.SetStateMachineStatus(EStateMachineStatusManaged.SwitchOnDisabled);
                Assert.Equal(0x40, node.Read<ushort>(0x6041, 0) & 0x4F);
                Assert.Equal("COMMNETAPI. Error in cCOMMNETAPINode::SendStateMachineCommand: The desired State Machine transition is not implemented",
                    Error(() => stateMachine.SendStateMachineCommand(EStateMachineCommandManaged.EnableOperation)));
            }
            finally
            {
                node.DetachNodeEventHandler(0x6041, 0, handler);
                node.Write<uint>(0x6065, 0, 0xFFFFFFFF);
            }
        }

        [Fact]
        public void EachLayerOfTheErrorTableGivesItsText()
        {
            List<cCOMMNETAPIDevice> devices = Scan("CANIXXAT:CAN1:3,4");
            cCOMMNETAPIChannel channel = devices[0].ChannelsGet()[0];
            // CI: a node whose baud rate differs from its channel's no longer answers.
            channel.GetNodeByID(3).ChangeCANopenBaudRate(EBaudRateManaged.BaudRate_500k);
            Assert.Equal(EBaudRateManaged.BaudRate_500k, channel.u32BaudRate);
            Assert.EndsWith(": Read timeout (no messages)", Error(() => channel.GetNodeByID(4).Read<ushort>(0x6041, 0)));
            channel.GetNodeByID(3).ChangeCANopenBaudRate(EBaudRateManaged.BaudRate_1M);
            // MCAPI, COMMAPI
            Assert.EndsWith(": Selected connection is not a valid connection to a motion controller", Error(() => channel.GetNodeByID(5)));
            Assert.EndsWith(": Cannot set value higher than its maximum limit", Error(() => channel.GetNodeByID(4).Write<sbyte>(0x6060, 0, 11)));
        }

        [Fact]
        public void SinCosCalibrationProposesFourObjectsAndStopsOnRequest()
        {
            cCOMMNETAPISinCosCalibrationTest test = DefaultNode().cSinCosCalibrationTest;
            List<uint> statuses = new List<uint>();
            test.AttachTestStatusEventHandler(s => statuses.Add(s));
            test.SetTestDuration(test.u32MinTestDuration);
            test.SetRatedVoltagePercentageUsed(10);
            test.Run();
            Assert.Equal(new uint[] { 0x10000001, 0x20000001, 0x20000002, 0x20000003 }, statuses);
            Assert.Equal(4, test.ProposedObjects.Count);

            test.AttachRealSinCosDataReceivedEventHandler((sin, cos) => test.Stop());
            Assert.Equal("Test stopped by the user.", Error(() => test.Run()));
            test.Dispose();
        }
    }
}
