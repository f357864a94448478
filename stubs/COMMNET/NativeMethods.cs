/*
 * Stand-in for the native drive-communication library (COMMNET) and the drive behind it: a
 * simulation written for this project, not the maker's code. The library's entry points: start
 * and stop, driver libraries loaded per type, and the device scan. A scan finds the simulated
 * devices named by the environment variable COMMNET_SIMULATED_DEVICES (see SimulatedDevice), of
 * the driver types loaded; the devices found are then listed here.
 */
using System;
using System.Collections.Generic;

namespace COMMNETAPI
{
    internal static unsafe class NativeMethods
    {
        private static readonly object _lock = new object();
        private static bool _bInitialized;
        private static readonly HashSet<EDriverType> _loaded = new HashSet<EDriverType>();
        private static readonly Dictionary<string, SimulatedDevice> _known = new Dictionary<string, SimulatedDevice>();
        private static List<SimulatedDevice> _found = new List<SimulatedDevice>();

        internal static int comm_Init()
        {
            lock (_lock)
            {
                _bInitialized = true;
                return 0;
            }
        }

        /// <summary>
        /// Unloads every driver and closes the channels of the devices found.
        /// </summary>
        internal static int comm_Close()
        {
            lock (_lock)
            {
                if (!_bInitialized)
                    return unchecked((int)SimulatedErrors.NOT_INITIALIZED);
                foreach (SimulatedDevice d in _found)
                    d.Channel.Close();
                _found = new List<SimulatedDevice>();
                _loaded.Clear();
                _bInitialized = false;
                return 0;
            }
        }

        internal static int comm_LibLoad(EDriverType eDriverType)
        {
            lock (_lock)
            {
                if (!_bInitialized)
                    return unchecked((int)SimulatedErrors.NOT_INITIALIZED);
                if (eDriverType < EDriverType.SerialRS232 || eDriverType > EDriverType.CANIXXAT)
                    return unchecked((int)SimulatedErrors.INVALID_PARAMETERS);
                _loaded.Add(eDriverType);
                return 0;
            }
        }

        internal static int comm_LibUnload(EDriverType eDriverType)
        {
            lock (_lock)
            {
                if (!_bInitialized)
                    return unchecked((int)SimulatedErrors.NOT_INITIALIZED);
                _loaded.Remove(eDriverType);
                return 0;
            }
        }

        internal static int comm_LibLoadAll()
        {
            for (EDriverType t = EDriverType.SerialRS232; t <= EDriverType.CANIXXAT; t++)
            {
                int result = comm_LibLoad(t);
                if (result != 0)
                    return result;
            }
            return 0;
        }

        internal static int comm_LibUnloadAll()
        {
            lock (_lock)
            {
                if (!_bInitialized)
                    return unchecked((int)SimulatedErrors.NOT_INITIALIZED);
                _loaded.Clear();
                return 0;
            }
        }

        /// <summary>
        /// Finds the configured devices whose driver is loaded and starts their channels. A device
        /// found again is the same device, with its nodes' values as they were.
        /// </summary>
        internal static int comm_ScanDevices()
        {
            lock (_lock)
            {
                if (!_bInitialized)
                    return unchecked((int)SimulatedErrors.NOT_INITIALIZED);
                List<SimulatedDevice.Setting> settings;
                if (!SimulatedDevice.ReadSettings(out settings))
                    return unchecked((int)SimulatedErrors.FAILED_GETTING_DEVICES);

                List<SimulatedDevice> found = new List<SimulatedDevice>();
                foreach (SimulatedDevice.Setting s in settings)
                {
                    if (!_loaded.Contains(s.DriverType))
                        continue;
                    string key = s.DriverType + ":" + s.Name;
                    SimulatedDevice device;
                    if (!_known.TryGetValue(key, out device))
                    {
                        device = new SimulatedDevice(s, (uint)_known.Count);
                        _known.Add(key, device);
                    }
                    device.Channel.Start();
                    found.Add(device);
                }
                _found = found;
                return found.Count > 0 ? 0 : unchecked((int)SimulatedErrors.DEVICES_NOT_FOUND);
            }
        }

        internal static uint comm_DevicesCountGet()
        {
            lock (_lock)
            {
                return (uint)_found.Count;
            }
        }

        internal static IDevice* comm_DeviceGet(uint u32Position)
        {
            lock (_lock)
            {
                return (IDevice*)_found[(int)u32Position].Native;
            }
        }
    }
}
