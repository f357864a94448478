/*
 * Stand-in for the native drive-communication library (COMMNET) and the drive behind it: a
 * simulation written for this project, not the maker's code. The simulated devices (a serial port
 * or a CAN adapter), each with one channel and the drives (nodes) on it, and the error codes the
 * simulation returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace COMMNETAPI
{
    /// <summary>
    /// A simulated object that native code reaches: it owns a small unmanaged block holding a
    /// handle to itself, which the native structs read. Simulated hardware lives as long as the
    /// process, so the block and the handle are never freed.
    /// </summary>
    internal abstract class SimulatedObject
    {
        internal readonly IntPtr Native;

        protected SimulatedObject()
        {
            Native = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(Native, GCHandle.ToIntPtr(GCHandle.Alloc(this)));
        }

        internal static T Get<T>(IntPtr hSim) where T : class
        {
            return (T)GCHandle.FromIntPtr(hSim).Target;
        }
    }

    /// <summary>
    /// Codes from the wrapper's error table (cCOMMNETAPIErrorHandler) that the simulation returns.
    /// </summary>
    internal static class SimulatedErrors
    {
        internal const uint DEVICES_NOT_FOUND = 0x80100100;
        internal const uint FAILED_GETTING_DEVICES = 0x80100200;
        internal const uint BAUD_RATE_NOT_SUPPORTED = 0x80106000;
        internal const uint CHANNEL_NOT_STARTED = 0x8010D000;
        internal const uint READ_TIMEOUT = 0x8010E000;
        internal const uint INVALID_PARAMETERS = 0xC0200004;
        internal const uint NOT_A_MOTION_CONTROLLER = 0xC020000B;
        internal const uint UNKNOWN_PARAMETER = 0xC020000D;
        internal const uint NOT_INITIALIZED = 0xC0300002;
        internal const uint BELOW_MINIMUM = 0xC0300003;
        internal const uint ABOVE_MAXIMUM = 0xC0300004;
        internal const uint TRANSITION_NOT_IMPLEMENTED = 0xC0300005;
        internal const uint UNABLE_TO_REACH_STATE = 0xC0300006;
        internal const uint TEST_STOPPED = 0xC0300007;
        internal const uint MOTOR_NOT_ENABLED = 0xC030000A;
        internal const uint NOT_ENOUGH_MOVEMENT = 0xC030000B;
    }

    internal class SimulatedDevice : SimulatedObject
    {
        /// <summary>
        /// Names the simulated devices: entries "driver type:name:node IDs" separated by ';', the
        /// driver type an EDriverType name, the node IDs separated by ','. Example:
        /// "SerialRS232:COM1:1;CANPeak:PCAN-USB:1,2".
        /// </summary>
        internal const string SETTING = "COMMNET_SIMULATED_DEVICES";
        internal const string DEFAULT_SETTING = "SerialRS232:COM1:1";

        internal struct Setting
        {
            internal EDriverType DriverType;
            internal string Name;
            internal List<byte> NodeIDs;
        }

        internal readonly EDriverType DriverType;
        internal readonly string Name;
        internal readonly SimulatedChannel Channel;

        internal SimulatedDevice(Setting s, uint u32ID)
        {
            DriverType = s.DriverType;
            Name = s.Name;
            Channel = new SimulatedChannel(u32ID, s.DriverType == EDriverType.SerialRS232 ? ENodeType.Serial : ENodeType.CAN, s.NodeIDs);
        }

        /// <summary>
        /// Reads the setting (the default when it is unset or empty); false if an entry is malformed.
        /// </summary>
        internal static bool ReadSettings(out List<Setting> settings)
        {
            settings = new List<Setting>();
            string text = Environment.GetEnvironmentVariable(SETTING);
            if (String.IsNullOrWhiteSpace(text))
                text = DEFAULT_SETTING;

            foreach (string entry in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Trim().Split(':');
                Setting s = new Setting();
                if (parts.Length != 3 || !Enum.TryParse(parts[0].Trim(), true, out s.DriverType) || s.DriverType == EDriverType.DriverNotDefined
                    || !Enum.IsDefined(typeof(EDriverType), s.DriverType) || parts[1].Trim().Length == 0)
                    return false;
                s.Name = parts[1].Trim();
                s.NodeIDs = new List<byte>();
                foreach (string id in parts[2].Split(','))
                {
                    byte u8ID;
                    if (!Byte.TryParse(id.Trim(), out u8ID) || u8ID < 1 || u8ID > 127 || s.NodeIDs.Contains(u8ID))
                        return false;
                    s.NodeIDs.Add(u8ID);
                }
                settings.Add(s);
            }
            return true;
        }
    }

    /// <summary>
    /// The device's one channel: started by a scan, stopped by Close; its nodes answer only while
    /// it is started and runs at their baud rate.
    /// </summary>
    internal class SimulatedChannel : SimulatedObject
    {
        internal readonly uint ID;
        internal readonly List<SimulatedNode> Nodes = new List<SimulatedNode>();
        internal volatile bool Started;
        internal EBaudRate BaudRate = EBaudRate.BaudRate_1M;

        internal SimulatedChannel(uint u32ID, ENodeType eNodeType, List<byte> nodeIDs)
        {
            ID = u32ID;
            foreach (byte u8ID in nodeIDs)
                Nodes.Add(new SimulatedNode(this, u8ID, eNodeType));
        }

        internal void Start()
        {
            Started = true;
        }

        internal int Close()
        {
            Started = false;
            return 0;
        }
    }
}
