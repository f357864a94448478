/*
 * A drive as the program sees it: its name and kind, where it sits on the network (OnlineInfo),
 * its place in the tree (NavInfo), its object dictionary with the values edited in the program
 * and the values last known in the drive, and the callbacks of the pages and tool windows open
 * for it. The drive's network side (reads, writes, state machine, watchdog) is in
 * MotionController.Network.cs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MCManager.Models
{
    public partial class MotionController : ITreeItem
    {
        #region Attributes

        private string _sName;

        private readonly Dictionary<uint, MCObject> _objects;

        private readonly List<NameChangedDelegate> _nameDelegates = new List<NameChangedDelegate>();
        private readonly List<WindowClosedDelegate> _windowClosedDelegates = new List<WindowClosedDelegate>();
        private SettingEnabledChangedDelegate _settingsEnabledDelegate;
        private UpdateSettingDelegate _updateSettingDelegate;
        private CloseSettingDelegate _closeSettingDelegate;

        private bool _bComposerWindowOpen;
        private bool _bMotionWindowOpen;

        #endregion

        #region Constructors

        /// <summary>
        /// A drive with its own copy of the object dictionary; OnlineInfo is null until the drive
        /// is connected.
        /// </summary>
        public MotionController(string sName, MotionControllerType type)
        {
            _sName = sName;
            Type = type;
            NavInfo = new NavigationInfo(sName, type, "StatusView");

            List<MCObject> registers;
            ObjectDictionary.CreateObjects(out registers, out _objects);
            RegisterList = new ObservableCollection<MCObject>(registers);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting a new name tells every NameChangedDelegate (old name, new name) first.
        /// </summary>
        public string Name
        {
            get { return _sName; }
            set
            {
                if (value != _sName)
                {
                    foreach (NameChangedDelegate nameDelegate in _nameDelegates.ToArray())
                    {
                        nameDelegate(_sName, value);
                    }
                    _sName = value;
                    NavInfo.object_id = value;
                }
            }
        }

        public MotionControllerType Type { get; private set; }

        public MCOnlineInfo OnlineInfo { get; internal set; }

        public NavigationInfo NavInfo { get; private set; }

        /// <summary>
        /// The dictionary's top-level objects: plain objects, and records holding their entries.
        /// </summary>
        public ObservableCollection<MCObject> RegisterList { get; private set; }

        /// <summary>
        /// Going from open to closed tells the WindowClosedDelegates ("Composer", name).
        /// </summary>
        public bool ComposerWindowOpen
        {
            get { return _bComposerWindowOpen; }
            set
            {
                bool bWasOpen = _bComposerWindowOpen;
                _bComposerWindowOpen = value;
                if (bWasOpen && !value)
                {
                    WindowClosed("Composer");
                }
            }
        }

        /// <summary>
        /// Going from open to closed tells the WindowClosedDelegates ("Motion", name); while open,
        /// the settings can't be edited.
        /// </summary>
        public bool MotionWindowOpen
        {
            get { return _bMotionWindowOpen; }
            set
            {
                bool bWasOpen = _bMotionWindowOpen;
                _bMotionWindowOpen = value;
                setSettingsEnabled(!value);
                if (bWasOpen && !value)
                {
                    WindowClosed("Motion");
                }
            }
        }

        /// <summary>
        /// True while a sensor check or calibration wizard is open.
        /// </summary>
        public bool WizardWindowOpen { get; set; }

        /// <summary>
        /// Commands that close the drive's Composer, Motion and wizard windows.
        /// </summary>
        public ICommand ComposerCloseCommand { get; set; }

        public ICommand MotionCloseCommand { get; set; }

        public ICommand WizardCloseCommand { get; set; }

        #endregion

        #region Delegates

        public void addNameDelegate(NameChangedDelegate nameDelegate)
        {
            _nameDelegates.Add(nameDelegate);
        }

        public void addWindowClosedDelegate(WindowClosedDelegate windowClosedDelegate)
        {
            _windowClosedDelegates.Add(windowClosedDelegate);
        }

        /// <summary>
        /// Tells every WindowClosedDelegate that the drive's window of this type closed.
        /// </summary>
        public void WindowClosed(string sType)
        {
            foreach (WindowClosedDelegate windowClosedDelegate in _windowClosedDelegates.ToArray())
            {
                windowClosedDelegate(sType, _sName);
            }
        }

        /// <summary>
        /// The open settings page's handler for enabled-state changes; null removes it.
        /// </summary>
        public void setSettingsEnabledDelegate(SettingEnabledChangedDelegate settingsEnabledDelegate)
        {
            _settingsEnabledDelegate = settingsEnabledDelegate;
        }

        /// <summary>
        /// The open settings page's reload handler; it replaces the previous page's one.
        /// </summary>
        public void addUpdateSettingDelegate(UpdateSettingDelegate updateSettingDelegate)
        {
            _updateSettingDelegate = updateSettingDelegate;
        }

        /// <summary>
        /// The open settings page's close handler, called when the drive's connection is lost;
        /// it replaces the previous page's one.
        /// </summary>
        public void addCloseSettingDelegate(CloseSettingDelegate closeSettingDelegate)
        {
            _closeSettingDelegate = closeSettingDelegate;
        }

        #endregion

        #region Object dictionary

        /// <summary>
        /// The drive's object at index and subindex, or null when the dictionary has none. Text
        /// starting with "0x" is hexadecimal; other text is read as decimal first and, when no
        /// object is found that way, as hexadecimal digits.
        /// </summary>
        public MCObject getObjectByIndex(string sIndex, string sSubIndex)
        {
            foreach (uint u32Index in ReadNumber(sIndex))
            {
                foreach (uint u32SubIndex in ReadNumber(sSubIndex))
                {
                    MCObject obj;
                    if (u32SubIndex <= byte.MaxValue && _objects.TryGetValue(ObjectDictionary.Key(u32Index, (byte)u32SubIndex), out obj))
                    {
                        return obj;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the value edited in the program; the drive is not written.
        /// </summary>
        public void setObjectValue(string sIndex, string sSubIndex, string sValue)
        {
            getExistingObject(sIndex, sSubIndex).Value = sValue;
        }

        public void setObjectValue(MCObject obj, string sValue)
        {
            getExistingObject(obj.Index, obj.SubIndex).Value = sValue;
        }

        /// <summary>
        /// Stores values read from or written to the drive: each object's Value and SyncValue
        /// replace those of the drive's object at the same place.
        /// </summary>
        public void setControllerNetworkValues(ObservableCollection<MCObject> objects)
        {
            foreach (MCObject obj in objects)
            {
                storeNetworkValue(obj);
            }
        }

        /// <summary>
        /// Stores one value written elsewhere (the register watcher); when it changes a value
        /// known in the drive, the open settings page is told to reload.
        /// </summary>
        public void setControllerNetworkValue(MCObject obj)
        {
            if (storeNetworkValue(obj))
            {
                UpdateSettings();
            }
        }

        #endregion

        #region Private methods

        private MCObject getExistingObject(string sIndex, string sSubIndex)
        {
            MCObject obj = getObjectByIndex(sIndex, sSubIndex);
            if (obj == null)
            {
                throw new Exception("Object " + sIndex + " " + sSubIndex + " is not in the dictionary of " + _sName);
            }
            return obj;
        }

        private bool storeNetworkValue(MCObject obj)
        {
            MCObject dictionaryObject = getObjectByIndex(obj.Index, obj.SubIndex);
            if (dictionaryObject == null)
            {
                return false;
            }
            bool bChanged = dictionaryObject.SyncValue != obj.SyncValue;
            dictionaryObject.Value = obj.Value;
            dictionaryObject.SyncValue = obj.SyncValue;
            return bChanged;
        }

        private void UpdateSettings()
        {
            UpdateSettingDelegate updateSettingDelegate = _updateSettingDelegate;
            if (updateSettingDelegate != null)
            {
                updateSettingDelegate();
            }
        }

        /// <summary>
        /// Readings of an index or subindex text: hexadecimal for "0x" text, else decimal and
        /// then hexadecimal digits.
        /// </summary>
        private static IEnumerable<uint> ReadNumber(string sText)
        {
            string s = (sText ?? "").Trim();
            uint u32Value;
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                if (uint.TryParse(s.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out u32Value))
                {
                    yield return u32Value;
                }
                yield break;
            }
            if (uint.TryParse(s, out u32Value))
            {
                yield return u32Value;
            }
            if (uint.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out u32Value))
            {
                yield return u32Value;
            }
        }

        #endregion
    }
}
