using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MCManager.Models;
using Xunit;

namespace MCManager.Tests
{
    /// <summary>
    /// The online drive the tests share: the simulated drive as MCManagerClass scans it, and its
    /// objects written as the pages write them.
    /// </summary>
    internal static class OnlineDrive
    {
        /// <summary>
        /// Scans the network (once for the whole run; it holds the default serial drive, then a
        /// CAN drive, CAN0_1) and returns the first online drive.
        /// </summary>
        public static MotionController Drive()
        {
            Environment.SetEnvironmentVariable("COMMNET_SIMULATED_DEVICES", "SerialRS232:COM1:1;CANKvaser:CAN0:1");
            try
            {
                MCManagerClass.Instance.ScanOnlineDrives();
            }
            finally
            {
                Environment.SetEnvironmentVariable("COMMNET_SIMULATED_DEVICES", null);
            }
            return (MotionController)MCManagerClass.Instance.OnlineMControllers[0];
        }

        /// <summary>
        /// Writes the value as the pages do: into the dictionary object, then a confirmed write.
        /// </summary>
        public static MCObjectIOResult Write(MotionController mc, string index, string subIndex, string value)
        {
            MCObject obj = mc.getObjectByIndex(index, subIndex);
            obj.Value = value;
            return mc.writeMCObjectToNetworkConfirmed(obj);
        }

        /// <summary>
        /// Writes the value as the pages' download does and returns the drive's reply, which must
        /// report no error.
        /// </summary>
        public static MCObjectIOResult Download(MotionController mc, string index, string subIndex, string value)
        {
            MCObjectIOResult result = Write(mc, index, subIndex, value);
            Assert.False(result.ErrorFound);
            return result;
        }

        /// <summary>
        /// Reads the objects ({index, subindex, ...}) as the pages' upload does: confirmed reads,
        /// none failing, then the drive's values are kept.
        /// </summary>
        public static void Upload(MotionController mc, IEnumerable<string[]> objects)
        {
            ObservableCollection<MCObjectIOResult> results = new ObservableCollection<MCObjectIOResult>();
            foreach (string[] obj in objects)
            {
                results.Add(mc.readMCObjectFromNetworkConfirmed(mc.getObjectByIndex(obj[0], obj[1])));
            }
            Assert.Empty(mc.getErrorsfromIOResult(results));
            mc.setControllerNetworkValues(mc.getObjectsfromIOResult(results));
        }
    }
}
