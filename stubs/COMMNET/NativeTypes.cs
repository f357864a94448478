/*
 * Stand-in for the native drive-communication library (COMMNET) and the drive behind it: a
 * simulation written for this project, not the maker's code. These are the native types the
 * COMMNETAPI wrappers dereference. Each is an unmanaged struct holding one handle to the
 * simulated object it stands for; its "methods" forward to that object. CANNode, SerialNode and
 * CommunicationDelegate, and the node's DriveCapabilities, MotionController and StateMachine,
 * reinterpret the same node memory; ITest, IObjectsTest and SinCosCalibrationTest the same test.
 */
using System;

namespace COMMNETAPI
{
    internal enum EBaudRate
    {
        BaudRate_1M = 0,
        BaudRate_500k = 2,
        BaudRate_250k = 3,
        BaudRate_125k = 4,
        BaudRate_100k = 5,
        BaudRate_50k = 6
    }

    internal enum EDriverType
    {
        DriverNotDefined = 0,
        SerialRS232 = 1,
        CANKvaser = 2,
        CANPeak = 3,
        CANIXXAT = 4
    }

    internal enum ENodeType
    {
        Serial = 0,
        CAN = 1
    }

    internal enum EStateMachineStatus
    {
        NotReadyToSwitchOn = 0,
        SwitchOnDisabled = 1,
        ReadyToSwitchOn = 2,
        SwitchOn = 3,
        OperationEnabled = 4,
        QuickStopActive = 5,
        FaultReactionActive = 6,
        Fault = 7,
        Unknown = 8
    }

    internal enum EStateMachineCommand
    {
        Shutdown = 0,
        SwitchOn = 1,
        SwitchOnAndEnableOperation = 2,
        DisableVoltage = 3,
        QuickStop = 4,
        DisableOperation = 5,
        EnableOperation = 6,
        FaultReset = 7
    }

    /// <summary>
    /// The events a test raises; a handler is set per event.
    /// </summary>
    internal enum ETestEvent
    {
        TestStatus = 0,
        RealSinCosDataReceived = 1,
        IdealSinCosParametersCalculated = 2,
        EstimatedSinCosParametersCalculated = 3
    }

    internal unsafe struct IDevice
    {
        internal IntPtr hSim;
        private SimulatedDevice Device { get { return SimulatedObject.Get<SimulatedDevice>(hSim); } }

        internal string FriendlyNameGet() { return Device.Name; }
        internal string HardwareIDGet() { return "SIM\\" + Device.DriverType + "\\" + Device.Name; }
        internal string ManufacturerGet() { return "Simulated drive"; }
        internal string DriverVersionGet() { return "1.0"; }
        internal uint ChannelsCountGet() { return 1; }
        internal IChannel* ChannelGet(uint u32Position) { return (IChannel*)Device.Channel.Native; }
    }

    internal unsafe struct IChannel
    {
        internal IntPtr hSim;
        private SimulatedChannel Channel { get { return SimulatedObject.Get<SimulatedChannel>(hSim); } }

        internal EBaudRate BaudRateGet() { return Channel.BaudRate; }
        internal uint ChannelIDGet() { return Channel.ID; }
        internal int CloseChannel() { return Channel.Close(); }
        internal uint NodesCountGet() { return (uint)Channel.Nodes.Count; }
        internal INode* NodeGet(uint u32Position) { return (INode*)Channel.Nodes[(int)u32Position].Native; }

        internal int NodeGetByID(byte u8NodeID, INode** node)
        {
            foreach (SimulatedNode n in Channel.Nodes)
            {
                if (n.NodeID == u8NodeID)
                {
                    *node = (INode*)n.Native;
                    return 0;
                }
            }
            return unchecked((int)SimulatedErrors.NOT_A_MOTION_CONTROLLER);
        }
    }

    internal unsafe struct INode
    {
        internal IntPtr hSim;
        private SimulatedNode Node { get { return SimulatedObject.Get<SimulatedNode>(hSim); } }

        internal byte NodeIDGet() { return Node.NodeID; }
        internal ENodeType NodeTypeGet() { return Node.NodeType; }
        internal int ChangeCANopenBaudRate(EBaudRate eBaudRate) { return Node.ChangeBaudRate(eBaudRate); }
        internal int SaveAllParametersToNonVolatileMemory() { return Node.Write(0x1010, 1, 4, SimulatedNode.SAVE_SIGNATURE); }

        internal int ReadObject(uint u32Index, byte u8SubIndex, uint u32Size, long* pi64Value, uint u32Timeout) { return Node.Read(u32Index, u8SubIndex, u32Size, out *pi64Value); }
        internal int ReadObject(uint u32Index, byte u8SubIndex, uint u32Size, long* pi64Value) { return Node.Read(u32Index, u8SubIndex, u32Size, out *pi64Value); }
        internal int WriteObject(uint u32Index, byte u8SubIndex, uint u32Size, long i64Value, uint u32Timeout) { return Node.Write(u32Index, u8SubIndex, u32Size, i64Value); }
        internal int WriteObject(uint u32Index, byte u8SubIndex, uint u32Size, long i64Value) { return Node.Write(u32Index, u8SubIndex, u32Size, i64Value); }

        internal int AddNodeEventHandler(uint u32Index, byte u8SubIndex, IntPtr pHandler) { return Node.AddEventHandler(u32Index, u8SubIndex, pHandler); }
        internal int RemoveNodeEventHandler(IntPtr pHandler) { return Node.RemoveEventHandler(pHandler); }

        internal DriveCapabilities* DriveCapabilitiesGet() { return (DriveCapabilities*)Node.Native; }
        internal MotionController* MotionControllerGet() { return (MotionController*)Node.Native; }
        internal ITest* SinCosCalibrationTestGet() { return (ITest*)Node.SinCosTest.Native; }
    }

    internal struct CANNode
    {
        internal IntPtr hSim;
    }

    internal struct SerialNode
    {
        internal IntPtr hSim;
    }

    internal struct CommunicationDelegate
    {
        internal IntPtr hSim;

        /// <summary>
        /// The simulated node answers at once, so no timeout ever runs out.
        /// </summary>
        internal void SetCommunicationTimeout(uint u32CommunicationTimeout) { }
    }

    /// <summary>
    /// What the simulated drive supports: every option the wrapper's enums name.
    /// </summary>
    internal struct DriveCapabilities
    {
        internal IntPtr hSim;

        internal bool HasNonVolatileMemory() { return true; }
        internal bool HasBrake() { return true; }
        internal bool CanConfigureDigitalEncoder() { return true; }
        internal bool CanConfigureDigitalHalls() { return true; }
        internal int[] SupportedFeedbacks() { return new[] { 0, 1, 2, 3, 4, 5, 6, 7 }; }
        internal int[] SupportedCommunicationInterfaces() { return new[] { 0, 2 }; }
        internal int[] SupportedDriveModes() { return new[] { 1, 2, 3, 4, 6, 7, 8, 9, 10, -1, -2 }; }
        internal int[] SupportedCommandSources() { return new[] { 0, 1, 2, 3, 5, 6 }; }
        internal int[] SupportedMotorTypes() { return new[] { 7, 9, 10, 11, 13, 32768, 32769, 32770, 32771, 32772 }; }
    }

    internal unsafe struct MotionController
    {
        internal IntPtr hSim;

        internal StateMachine* StateMachineGet() { return (StateMachine*)SimulatedObject.Get<SimulatedNode>(hSim).Native; }
    }

    internal struct StateMachine
    {
        internal IntPtr hSim;
        private SimulatedNode Node { get { return SimulatedObject.Get<SimulatedNode>(hSim); } }

        internal int SetStateMachineStatus(EStateMachineStatus eStatus) { return Node.SetStatus(eStatus); }
        /// <summary>
        /// Transitions are immediate, so no timeout ever runs out.
        /// </summary>
        internal void SetStatusTransitionTimeout(uint u32Timeout) { }
        internal int SendStateMachineCommand(EStateMachineCommand eCommand) { return Node.SendCommand(eCommand); }
    }

    internal struct ITest
    {
        internal IntPtr hSim;

        internal int Run() { return SimulatedObject.Get<SimulatedSinCosTest>(hSim).Run(); }
        internal int SetEventHandler(ETestEvent eEvent, IntPtr pHandler) { return SimulatedObject.Get<SimulatedSinCosTest>(hSim).SetEventHandler(eEvent, pHandler); }
    }

    internal struct IObjectsTest
    {
        internal IntPtr hSim;
        private SimulatedSinCosTest Test { get { return SimulatedObject.Get<SimulatedSinCosTest>(hSim); } }

        internal uint ProposedObjectsCount() { return (uint)Test.ProposedObjects.Count; }

        internal int ProposedObjectGet(uint u32Position, out uint u32Index, out byte u8SubIndex, out long i64Value)
        {
            SimulatedSinCosTest.ProposedObject o = Test.ProposedObjects[(int)u32Position];
            u32Index = o.Index;
            u8SubIndex = o.SubIndex;
            i64Value = o.Value;
            return 0;
        }
    }

    internal struct SinCosCalibrationTest
    {
        internal IntPtr hSim;
        private SimulatedSinCosTest Test { get { return SimulatedObject.Get<SimulatedSinCosTest>(hSim); } }

        internal uint u32MaxTestDuration() { return SimulatedSinCosTest.MAX_DURATION; }
        internal uint u32MinTestDuration() { return SimulatedSinCosTest.MIN_DURATION; }
        internal byte u8MaxRatedVoltagePercentageUsed() { return SimulatedSinCosTest.MAX_VOLTAGE; }
        internal byte u8MinRatedVoltagePercentageUsed() { return SimulatedSinCosTest.MIN_VOLTAGE; }
        internal byte u8TolerancePercentage() { return SimulatedSinCosTest.TOLERANCE; }
        internal uint GetTestDuration() { return Test.Duration; }
        internal int SetTestDuration(uint u32Duration) { return Test.SetDuration(u32Duration); }
        internal byte GetRatedVoltagePercentageUsed() { return Test.Voltage; }
        internal int SetRatedVoltagePercentageUsed(byte u8Voltage) { return Test.SetVoltage(u8Voltage); }
        internal int Stop() { return Test.Stop(); }
    }
}
