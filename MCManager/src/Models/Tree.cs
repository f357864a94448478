/*
 * The navigation tree: "Online Drives", and under it one node per online drive with the drive's
 * pages (status, program memory, settings and their sub-pages). Each node knows the page it opens
 * (NavInfo: page name, drive name and type). The tree follows the online drives of MCManagerClass
 * and their renames. A node is addressed by its path of names, e.g.
 * "Online Drives/<drive>/Settings/Actuator/Brake". Of a drive's settings pages the tree holds
 * those that apply to the drive's present settings (MotionController.isSettingsPageUsed), or
 * all of them while ShowAllSettings is on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace MCManager.Models
{
    /// <summary>
    /// Called when the settings pages shown in the tree change.
    /// </summary>
    public delegate void SettingsUpdatedDelegate();

    /// <summary>
    /// A node of the navigation tree.
    /// </summary>
    public class TreeNode : ITreeItem, INotifyPropertyChanged
    {
        private string _sName;
        private bool _bIsSelected;
        private bool _bIsExpanded;

        public TreeNode(string name, NavigationInfo navInfo)
        {
            _sName = name;
            NavInfo = navInfo;
            Children = new ObservableCollection<ITreeItem>();
            AllChildren = new List<TreeNode>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _sName; }
            set
            {
                _sName = value;
                OnPropertyChanged("Name");
            }
        }

        public NavigationInfo NavInfo { get; private set; }

        /// <summary>The child nodes shown.</summary>
        public ObservableCollection<ITreeItem> Children { get; private set; }

        /// <summary>Every child node, shown or not, in tree order.</summary>
        internal List<TreeNode> AllChildren { get; private set; }

        public bool IsSelected
        {
            get { return _bIsSelected; }
            set
            {
                _bIsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get { return _bIsExpanded; }
            set
            {
                _bIsExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class Tree
    {
        private const string OnlineDrivesNode = "Online Drives";

        /// <summary>
        /// The pages under a drive: path below the drive node and page name.
        /// </summary>
        private static readonly string[,] DrivePages =
        {
            { "Status", "StatusView" },
            { "Program Memory", "DriveMacrosView" },
            { "Settings", "MainSettings" },
            { "Settings/Command Source", "SourcesSettings" },
            { "Settings/Units", "UnitsSettings" },
            { "Settings/Power", "PowerSettings" },
            { "Settings/Actuator", "ActuatorSettings" },
            { "Settings/Actuator/Motor", "MotorSettings" },
            { "Settings/Actuator/Brake", "BrakeSettings" },
            { "Settings/Actuator/Commutation", "CommutationSettings" },
            { "Settings/Actuator/Feedbacks", "Feedbacks" },
            { "Settings/Actuator/Digital Encoder", "SensorDigitalEncoder" },
            { "Settings/Actuator/SinCos Encoder", "SensorSinCos" },
            { "Settings/Actuator/Digital Halls", "SensorDigitalHalls" },
            { "Settings/Actuator/Analog Halls", "SensorAnalogHalls" },
            { "Settings/Actuator/Analog Signal", "SensorAnalogSignalView" },
            { "Settings/Actuator/Tachometer", "SensorTachometer" },
            { "Settings/Loops Configuration", "LoopsConfiguration" },
            { "Settings/Loops Configuration/Current Loop", "CurrentLoop" },
            { "Settings/Loops Configuration/Velocity Loop", "VelocityLoop" },
            { "Settings/Loops Configuration/Position Loop", "PositionLoop" },
            { "Settings/Motion", "MotionSettings" },
            { "Settings/Motion/Control Functions", "ControlSettings" },
            { "Settings/Motion/Profiler", "ProfileSettings" },
            { "Settings/System Limits", "LimitsSettings" },
            { "Settings/IO", "IOSettings" },
            { "Settings/PDO", "PDOSettings" },
        };

        private static readonly Tree _instance = new Tree();

        private readonly TreeNode _onlineDrives;
        private bool _bShowAllSettings;

        private Tree()
        {
            _onlineDrives = new TreeNode(OnlineDrivesNode, new NavigationInfo("", MotionControllerType.SingleAxis, "StartView"));
            _onlineDrives.IsExpanded = true;
            Items = new ObservableCollection<ITreeItem> { _onlineDrives };

            ObservableCollection<ITreeItem> drives = MCManagerClass.Instance.OnlineMControllers;
            foreach (ITreeItem drive in drives)
            {
                addDrive(drive as MotionController);
            }
            drives.CollectionChanged += OnOnlineDrivesChanged;
        }

        public static Tree Instance
        {
            get { return _instance; }
        }

        public ObservableCollection<ITreeItem> Items { get; private set; }

        /// <summary>
        /// Whether every settings page is shown; a change is told to SettingsUpdatedDelegate.
        /// </summary>
        public bool ShowAllSettings
        {
            get { return _bShowAllSettings; }
            set
            {
                _bShowAllSettings = value;
                foreach (ITreeItem drive in MCManagerClass.Instance.OnlineMControllers)
                {
                    showDrivePages((MotionController)drive);
                }
                SettingsUpdatedDelegate settingsUpdated = SettingsUpdatedDelegate;
                if (settingsUpdated != null)
                {
                    settingsUpdated();
                }
            }
        }

        /// <summary>
        /// Told when the settings shown in the tree change.
        /// </summary>
        public SettingsUpdatedDelegate SettingsUpdatedDelegate { get; set; }

        /// <summary>
        /// Toggles ShowAllSettings.
        /// </summary>
        public void OnShowAllSettings(object arg)
        {
            ShowAllSettings = !ShowAllSettings;
        }

        /// <summary>
        /// Selects the node at the path and expands the nodes above it; an unknown path changes
        /// nothing.
        /// </summary>
        public void SelectNode(string path)
        {
            string[] names = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            TreeNode node = names.Length > 0 && names[0] == _onlineDrives.Name ? _onlineDrives : null;
            for (int i = 1; i < names.Length && node != null; i++)
            {
                node.IsExpanded = true;
                node = findChild(node, names[i]);
            }
            if (node != null)
            {
                node.IsSelected = true;
            }
        }

        /// <summary>
        /// Whether the node at the path is shown: always when all settings are shown, else when
        /// the tree holds it.
        /// </summary>
        public bool IsNodeVisible(string path)
        {
            return ShowAllSettings || findNode(path) != null;
        }

        /// <summary>
        /// Shows the drive's pages that apply to its present settings (all while ShowAllSettings is
        /// on) and hides the others.
        /// </summary>
        internal void showDrivePages(MotionController mc)
        {
            TreeNode driveNode = findChild(_onlineDrives, mc.Name);
            if (driveNode != null)
            {
                showPages(driveNode, mc);
            }
        }

        private void showPages(TreeNode node, MotionController mc)
        {
            List<TreeNode> shown = node.AllChildren.Where(child => ShowAllSettings || mc.isSettingsPageUsed(child.NavInfo.page_url)).ToList();
            if (!shown.SequenceEqual(node.Children.Cast<TreeNode>()))
            {
                node.Children.Clear();
                foreach (TreeNode child in shown)
                {
                    node.Children.Add(child);
                }
            }
            foreach (TreeNode child in node.AllChildren)
            {
                showPages(child, mc);
            }
        }

        private TreeNode findNode(string path)
        {
            string[] names = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            TreeNode node = names.Length > 0 && names[0] == _onlineDrives.Name ? _onlineDrives : null;
            for (int i = 1; i < names.Length && node != null; i++)
            {
                node = findChild(node, names[i]);
            }
            return node;
        }

        private static TreeNode findChild(TreeNode node, string name)
        {
            foreach (ITreeItem child in node.Children)
            {
                TreeNode childNode = child as TreeNode;
                if (childNode != null && childNode.Name == name)
                {
                    return childNode;
                }
            }
            return null;
        }

        private void OnOnlineDrivesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ITreeItem drive in e.OldItems)
                {
                    MotionController mc = drive as MotionController;
                    TreeNode node = mc != null ? findChild(_onlineDrives, mc.Name) : null;
                    if (node != null)
                    {
                        _onlineDrives.Children.Remove(node);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (ITreeItem drive in e.NewItems)
                {
                    addDrive(drive as MotionController);
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _onlineDrives.Children.Clear();
            }
        }

        /// <summary>
        /// Adds the drive's node, which opens the drive's own page, with its pages below it (those
        /// that apply shown); a rename of the drive renames the node and points the pages at the
        /// new name.
        /// </summary>
        private void addDrive(MotionController mc)
        {
            if (mc == null)
            {
                return;
            }
            TreeNode driveNode = new TreeNode(mc.Name, mc.NavInfo);
            for (int i = 0; i < DrivePages.GetLength(0); i++)
            {
                string[] names = DrivePages[i, 0].Split('/');
                TreeNode parent = driveNode;
                for (int j = 0; j < names.Length - 1; j++)
                {
                    parent = parent.AllChildren.Single(child => child.Name == names[j]);
                }
                parent.AllChildren.Add(new TreeNode(names[names.Length - 1], new NavigationInfo(mc.Name, mc.Type, DrivePages[i, 1])));
            }
            showPages(driveNode, mc);
            mc.addNameDelegate((currentName, futureName) => renameDrive(driveNode, futureName));
            _onlineDrives.Children.Add(driveNode);
        }

        private static void renameDrive(TreeNode driveNode, string name)
        {
            driveNode.Name = name;
            renamePages(driveNode, name);
        }

        private static void renamePages(TreeNode node, string name)
        {
            foreach (TreeNode child in node.AllChildren)
            {
                child.NavInfo.object_id = name;
                renamePages(child, name);
            }
        }
    }
}
