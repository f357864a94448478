/*
 * Rest of cCOMMNETAPIBaseClass: the devices found by the last commNet_ScanDevices, each wrapped
 * once so that every caller gets the same device object.
 */
using System;
using System.Collections.Generic;

namespace COMMNETAPI
{
    public partial class cCOMMNETAPIBaseClass
    {
        /// <summary>
        /// Device wrappers by native device pointer.
        /// </summary>
        private readonly Dictionary<IntPtr, cCOMMNETAPIDevice> _dDevices = new Dictionary<IntPtr, cCOMMNETAPIDevice>();

        /// <summary>
        /// The devices the last scan found; empty before a scan.
        /// </summary>
        unsafe public List<cCOMMNETAPIDevice> DevicesGet()
        {
            List<cCOMMNETAPIDevice> devices = new List<cCOMMNETAPIDevice>();
            lock (_dDevices)
            {
                uint u32Count = NativeMethods.comm_DevicesCountGet();
                for (uint u = 0; u < u32Count; u++)
                {
                    IDevice* iDevice = NativeMethods.comm_DeviceGet(u);
                    cCOMMNETAPIDevice device;
                    if (!_dDevices.TryGetValue((IntPtr)iDevice, out device))
                    {
                        device = new cCOMMNETAPIDevice(&iDevice);
                        _dDevices.Add((IntPtr)iDevice, device);
                    }
                    devices.Add(device);
                }
            }
            return devices;
        }
    }
}
