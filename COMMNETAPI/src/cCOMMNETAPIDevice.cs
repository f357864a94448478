/*
 * Rest of cCOMMNETAPIDevice: what the device is and its channels, each wrapped once so that every
 * caller gets the same channel (and so the same node) objects.
 */
using System;
using System.Collections.Generic;

namespace COMMNETAPI
{
    public partial class cCOMMNETAPIDevice
    {
        /// <summary>
        /// Channel wrappers by native channel pointer.
        /// </summary>
        private readonly Dictionary<IntPtr, cCOMMNETAPIChannel> _dChannels = new Dictionary<IntPtr, cCOMMNETAPIChannel>();

        unsafe public sCOMMNETAPIDeviceInfo DeviceInfo
        {
            get
            {
                sCOMMNETAPIDeviceInfo info;
                info.strDriverVersion = _iDevice->DriverVersionGet();
                info.strFriendlyName = _iDevice->FriendlyNameGet();
                info.strHardwareID = _iDevice->HardwareIDGet();
                info.strManufacturer = _iDevice->ManufacturerGet();
                return info;
            }
        }

        /// <summary>
        /// The device's channels, in the order the native device lists them.
        /// </summary>
        unsafe public List<cCOMMNETAPIChannel> ChannelsGet()
        {
            List<cCOMMNETAPIChannel> channels = new List<cCOMMNETAPIChannel>();
            lock (_dChannels)
            {
                uint u32Count = _iDevice->ChannelsCountGet();
                for (uint u = 0; u < u32Count; u++)
                {
                    IChannel* iChannel = _iDevice->ChannelGet(u);
                    cCOMMNETAPIChannel channel;
                    if (!_dChannels.TryGetValue((IntPtr)iChannel, out channel))
                    {
                        channel = new cCOMMNETAPIChannel(&iChannel);
                        _dChannels.Add((IntPtr)iChannel, channel);
                    }
                    channels.Add(channel);
                }
            }
            return channels;
        }
    }
}
