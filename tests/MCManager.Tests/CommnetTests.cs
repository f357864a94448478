/*
 * Brings up COMMNETAPI's shared singleton through init, driver load and device scan, with the
 * simulated devices chosen by an environment setting that Scan sets only around those calls. Each
 * test then walks device, channel and node as the program does, and checks typed object reads and
 * writes and the error text that each layer of the error table produces. Every Scan repeats the
 * init, load and scan on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using COMMNETAPI;
using Xunit;

namespace MCManager.Tests
{
    /// <summary>
    /// COMMNETAPI through its public API on the simulated drive.
    /// </summary>
    public class CommnetTests
    {
        /// <summary>
        /// Judging from the first test, each entry names a driver type, a friendly name and
        /// comma-separated node IDs, and entries are split by semicolons.
        /// </summary>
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
                // Cleared in finally, even when a call throws, so the setting does not reach tests
                // that scan later.
                Environment.SetEnvironmentVariable(DEVICES_SETTING, null);
            }
        }

        /// <summary>
        /// With no setting, the tests expect one serial device named COM1 whose first channel holds
        /// node 1.
        /// </summary>
        private static cCOMMNETAPINode DefaultNode()
        {
            return Scan(null)[0].ChannelsGet()[0].GetNodeByID(1);
        }

        /// <summary>
        /// Fails the test when the action throws nothing; otherwise returns the exception's message
        /// for the text checks.
        /// </summary>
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
            // GetNodeByID returns the same node instance that NodesGet lists, even through a
            // second ChannelsGet call.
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
            // The same object read as Int16 gives -2, because 0xFFFE is -2 in 16-bit two's
            // complement.
            Assert.Equal(-2, node.ReadInt16(0x2C00, 1));
            node.Write<ulong>(0x2C00, 2, UInt64.MaxValue);
            Assert.Equal(UInt64.MaxValue, node.Read<ulong>(0x2C00, 2));
            node.Write<sbyte>(0x6060, 0, -1);
            // The simulated drive is expected to show a write to 0x6060 in 0x6061.
            Assert.Equal((sbyte)-1, node.Read<sbyte>(0x6061, 0));

            // Read<uint> reports under ReadUint32, and the unknown object 0x0500 gives the
            // parameter error text.
            Assert.Equal("COMMNETAPI. Error in cCOMMNETAPINode::ReadUint32: Invalid or unknown motion control parameter",
                Error(() => node.Read<uint>(0x0500, 0)));
        }

        [Fact]
        public void EachLayerOfTheErrorTableGivesItsText()
        {
            List<cCOMMNETAPIDevice> devices = Scan("CANIXXAT:CAN1:3,4");
            cCOMMNETAPIChannel channel = devices[0].ChannelsGet()[0];
            // CI: a node whose baud rate differs from its channel's no longer answers.
            channel.GetNodeByID(3).ChangeCANopenBaudRate(EBaudRateManaged.BaudRate_500k);
            // Node 3's new rate also moves its channel to 500k, so node 4, still on the old rate,
            // times out.
            Assert.Equal(EBaudRateManaged.BaudRate_500k, channel.u32BaudRate);
            Assert.EndsWith(": Read timeout (no messages)", Error(() => channel.GetNodeByID(4).Read<ushort>(0x6041, 0)));
            // Restores 1M so node 4 answers again for the checks below.
            channel.GetNodeByID(3).ChangeCANopenBaudRate(EBaudRateManaged.BaudRate_1M);
            // MCAPI, COMMAPI
            Assert.EndsWith(": Selected connection is not a valid connection to a motion controller", Error(() => channel.GetNodeByID(5)));
            // 11 is above the maximum allowed for 0x6060.
            Assert.EndsWith(": Cannot set value higher than its maximum limit", Error(() => channel.GetNodeByID(4).Write<sbyte>(0x6060, 0, 11)));
        }
    }
}
