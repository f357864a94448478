/*
 * The program's drives: the online ones found on the network by ScanOnlineDrives, and the
 * offline ones; and which drive's pages are shown now. ScanOnlineDrives starts the communication
 * library, loads its drivers, scans the devices and makes every node on their channels an online
 * MotionController, named after its device and node ID ("COM1_1").
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using COMMNETAPI;

namespace MCManager.Models
{
    public class MCManagerClass
    {
        private static readonly MCManagerClass _instance = new MCManagerClass();

        private bool _bScanned;

        private MCManagerClass()
        {
            OnlineMControllers = new ObservableCollection<ITreeItem>();
            OfflineMControllers = new ObservableCollection<ITreeItem>();
            CurrentDriveInfo = new CurrentDriveInfo();
        }

        public static MCManagerClass Instance
        {
            get { return _instance; }
        }

        #region Properties

        /// <summary>
        /// The online drives (MotionController items), in the order they were found.
        /// </summary>
        public ObservableCollection<ITreeItem> OnlineMControllers { get; private set; }

        public ObservableCollection<ITreeItem> OfflineMControllers { get; private set; }

        public CurrentDriveInfo CurrentDriveInfo { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Called once at the program's start: finds the drives on the network and adds them to
        /// OnlineMControllers. Each node gets the IOTimeout and ChangeStateTimeout options, and with
        /// the AutoUploadParameters option the drive's values are read into its dictionary. Later
        /// calls do nothing. Throws when the communication library fails.
        /// </summary>
        public void ScanOnlineDrives()
        {
            if (_bScanned)
            {
                return;
            }
            _bScanned = true;

            cCOMMNETAPIBaseClass commNet = cCOMMNETAPIBaseClass.Instance;
            commNet.commNet_Init();
            commNet.commNet_LibLoadAll();
            commNet.commNet_ScanDevices();

            uint u32IOTimeout = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("IOTimeout"));
            uint u32StateTimeout = Convert.ToUInt32(ConfigurationManager.Instance.GetValue("ChangeStateTimeout"));
            bool bUpload = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AutoUploadParameters"));

            foreach (cCOMMNETAPIDevice device in commNet.DevicesGet())
            {
                string sDeviceName = device.DeviceInfo.strFriendlyName;
                MCDevice mcDevice = new MCDevice(sDeviceName, device);
                foreach (cCOMMNETAPIChannel channel in device.ChannelsGet())
                {
                    foreach (cCOMMNETAPINode node in channel.NodesGet())
                    {
                        if (u32IOTimeout > 0)
                        {
                            node.SetCommunicationTimeout(u32IOTimeout);
                        }
                        if (u32StateTimeout > 0)
                        {
                            node.cMotionController.cStateMachine.SetStatusTransitionTimeout(u32StateTimeout);
                        }

                        MotionController mc = new MotionController(sDeviceName + "_" + node.u8NodeID, MotionControllerType.SingleAxis);
                        mc.goOnline(new MCOnlineInfo(mcDevice, node.u8NodeID, sDeviceName), node);
                        if (bUpload)
                        {
                            mc.uploadParameters();
                        }
                        OnlineMControllers.Add(mc);
                    }
                }
            }
        }

        /// <summary>
        /// The online drive of that name, or null.
        /// </summary>
        public MotionController getOnlineMCByName(string sName)
        {
            return findByName(OnlineMControllers, sName);
        }

        /// <summary>
        /// The offline drive of that name, or null.
        /// </summary>
        public MotionController getOfflineMCByName(string sName)
        {
            return findByName(OfflineMControllers, sName);
        }

        /// <summary>
        /// The program's folder, without a trailing separator.
        /// </summary>
        public string GetCurrentDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        #endregion

        private static MotionController findByName(ObservableCollection<ITreeItem> items, string sName)
        {
            foreach (ITreeItem item in items)
            {
                MotionController mc = item as MotionController;
                if (mc != null && mc.Name == sName)
                {
                    return mc;
                }
            }
            return null;
        }
    }
}
