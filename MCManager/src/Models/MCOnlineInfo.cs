/*
 * Where an online drive sits: the device (port) it was found on, its node ID there, and the
 * product name, which is the device's friendly name (a drive connected by USB shows its product
 * name there).
 */
using COMMNETAPI;

namespace MCManager.Models
{
    public class MCOnlineInfo
    {
        public MCOnlineInfo(MCDevice device, byte u8NodeID, string sProductName)
        {
            Device = device;
            NodeID = u8NodeID;
            ProductNameStr = sProductName;
        }

        public MCDevice Device { get; private set; }

        public byte NodeID { get; private set; }

        /// <summary>
        /// Name of the port (device) the drive is reached through.
        /// </summary>
        public string Port
        {
            get { return Device.Name; }
        }

        public string ProductNameStr { get; private set; }
    }

    /// <summary>
    /// A communication device found by the scan, with its COMMNETAPI wrapper.
    /// </summary>
    public class MCDevice
    {
        public MCDevice(string sName, cCOMMNETAPIDevice instance)
        {
            Name = sName;
            Instance = instance;
        }

        public string Name { get; private set; }

        public cCOMMNETAPIDevice Instance { get; private set; }
    }
}
