/*
 * View model of the options dialog. The constructor reads every setting from ConfigurationManager
 * into bindable properties, remembers the language and the BIOS-download flag as they were at
 * opening, and wires the OK and Cancel commands. Setting CurrentItem re-raises four visibility
 * properties, each comparing it with a fixed panel name, so one panel is shown at a time. OK
 * writes all values back and saves them, marks online controllers for BIOS download if that option
 * changed, then pushes the IO and state-change timeouts to every node of every channel of each
 * online controller. Cancel closes without saving and restores the language chosen at opening.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Telerik.Windows.Controls;
using MCManager.Models;
using MCLocalization;
using System.Collections.Generic;

namespace MCTools.ViewModels
{
    public class OptionsWindowViewModel : ViewModelBase
    {
        #region members

        private readonly IRegionManager _regionManager;
        private MCManagerClass _mcManager;
        private MotionController _myMC;
        private DataTransformer _dt;
        private string _sWindowHeader;
        private RadWindow _window;
        private string _sCurrentItem;
        /// <summary>
        /// Built once from configured colours in the constructor; WatchDogColor returns one of them
        /// depending on IsWatchDogActive.
        /// </summary>
        private System.Windows.Media.SolidColorBrush _active, _inactive;

        // Members of General Option panel
        private bool _bAutoDetectXDD;
        private bool _bAutoUploadParameters;
        private uint _u32IOTimeout;
        private uint _u32ChangeStateTimeout;
        
        // Members of Settings Option panel
        private bool _bBlackListEnabled;

        // Members of Multi-language
        private string _sInitialLanguage;
        
        // Members of Settings Option panel
        private bool _bCommitEnabled;
        private bool _bWatchDogActive;
        private uint _u32WatchDogTime;
        private uint _u32WatchDogSampleRate;
        private uint _u32MotionPollingTime;
        /// <summary>
        /// The BK copy keeps the value read at load so SaveSettings can tell whether the user
        /// changed it.
        /// </summary>
        private bool _bDownloadBios, _bDownloadBiosBK;

        private uint _u32MacrosPollingTime;

        #endregion

        #region constructor

        public OptionsWindowViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();

            // A current drive must already be selected: if CurrentDriveInfo is null, reading Name
            // throws and the dialog cannot be built.
            string sName = _mcManager.CurrentDriveInfo.Name;

            _myMC = _mcManager.getOnlineMCByName(sName);

            WindowHeader = "Options";
            _sCurrentItem = "General";

            // The configured values must be boxed Color values; any other type makes these casts
            // throw.
            _active = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)ConfigParametersManager.Instance.GetValue("base_enabled_text_color"));
            _inactive = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)ConfigParametersManager.Instance.GetValue("base_disabled_text_color"));
            
            InitSettings();   // Init settings view
            
            // Initialize Commands
            OkCommand = new DelegateCommand<object>(OnOk);
            CancelCommand = new DelegateCommand<object>(OnCancel);

            // Store initial language
            _sInitialLanguage = LanguageManager.GetNewLanguage();
        }

        #endregion

        #region Properties

        public RadWindow Window
        {
            get { return _window; }
            set
            {
                _window = value;
                this.OnPropertyChanged("Window");
            }
        }

        public string WindowHeader
        {
            get { return _sWindowHeader; }
            set
            {
                _sWindowHeader = value;
                this.OnPropertyChanged("WindowHeader");
            }
        }

        public string CurrentItem
        {
            get { return _sCurrentItem; }
            set
            {
                _sCurrentItem = value;
                this.OnPropertyChanged("CurrentItem");
                // Re-raising all panel visibilities is what makes the panel switch happen; without
                // it the old panel would stay on screen.
                this.updateOptionsVisibility();
            }
        }

        public bool IsBlackListEnabled
        {
            get { return _bBlackListEnabled; }
            set
            {
                _bBlackListEnabled = value;
                this.OnPropertyChanged("IsBlackListEnabled");
            }
        }

        public bool AutoDetectXDD
        {
            get { return _bAutoDetectXDD; }
            set
            {
                _bAutoDetectXDD = value;
                this.OnPropertyChanged("AutoDetectXDD");
            }
        }

        public bool AutoUploadParameters
        {
            get { return _bAutoUploadParameters; }
            set
            {
                _bAutoUploadParameters = value;
                this.OnPropertyChanged("AutoUploadParameters");
            }
        }

        public uint IOTimeout
        {
            get { return _u32IOTimeout; }
            set
            {
                _u32IOTimeout = value;
                this.OnPropertyChanged("IOTimeout");
            }
        }

        public uint ChangeStateTimeout
        {
            get { return _u32ChangeStateTimeout; }
            set
            {
                _u32ChangeStateTimeout = value;
                this.OnPropertyChanged("ChangeStateTimeout");
            }
        }

        // Properties of Settings Option panel
        public bool IsCommitEnabled
        {
            get { return _bCommitEnabled; }
            set
            {
                _bCommitEnabled = value;
                this.OnPropertyChanged("IsCommitEnabled");
            }
        }

        public bool IsWatchDogActive
        {
            get { return _bWatchDogActive; }
            set
            {
                _bWatchDogActive = value;
                this.OnPropertyChanged("IsWatchDogActive");
                // WatchDogColor is derived from the flag, so it has to be raised here too or the
                // bound brush keeps its old colour.
                this.OnPropertyChanged("WatchDogColor");
            }
        }

        public System.Windows.Media.Brush WatchDogColor
        {
            get
            {
                if (_bWatchDogActive)
                    return _active;
                else
                    return _inactive;
            }
        }

        public uint WatchDogTime
        {
            get { return _u32WatchDogTime; }
            set
            {
                _u32WatchDogTime = value;
                this.OnPropertyChanged("WatchDogTime");
            }
        }

        public uint WatchDogSampleRate
        {
            get { return _u32WatchDogSampleRate; }
            set
            {
                _u32WatchDogSampleRate = value;
                this.OnPropertyChanged("WatchDogSampleRate");
            }
        }

        public uint MotionPollingTime
        {
            get { return _u32MotionPollingTime; }
            set
            {
                _u32MotionPollingTime = value;
                this.OnPropertyChanged("MotionPollingTime");
            }
        }

        public bool DownloadBios
        {
            get { return _bDownloadBios; }
            set
            {
                _bDownloadBios = value;
                this.OnPropertyChanged("DownloadBios");
            }
        }

        // Properties of Macros Option panel
        public uint MacrosPollingTime
        {
            get { return _u32MacrosPollingTime; }
            set
            {
                _u32MacrosPollingTime = value;
                this.OnPropertyChanged("MacrosPollingTime");
            }
        }

        public List<string> LanguageList
        {
            // Recomputed on every read from the supported_languages entry, which must hold a
            // List<string> or the cast throws.
            get { return LanguageManager.GetFriendlyLanguageNameList((List<string>)ConfigParametersManager.Instance.GetValue("supported_languages")); }
        }

        public string CurrentLanguage
        {
            get { return LanguageManager.GetFriendlyLanguageName(LanguageManager.GetNewLanguage()); }
            set
            {
                // The friendly display name is converted back to the internal language name and
                // applied immediately, before OK; the restart notice is re-raised so it is read
                // again after the change.
                LanguageManager.SetNewLanguage(LanguageManager.GetNonFriendlyLanguageName(value));
                this.OnPropertyChanged("CurrentLanguage");
                this.OnPropertyChanged("RestartApplicationMessageVisibility");
            }
        }

        public Visibility LanguageComboBoxVisibility
        {
            get
            {
                Visibility visibility;

                var list = LanguageManager.GetFriendlyLanguageNameList((List<string>)ConfigParametersManager.Instance.GetValue("supported_languages"));
                // The combo box shows only when two or more languages are configured; with one or
                // none it is collapsed.
                if (list.Count > 1)
                {
                    visibility = Visibility.Visible;
                }
                else
                {
                    visibility = Visibility.Collapsed;
                }

                return visibility;
            }
        }

        public Visibility RestartApplicationMessageVisibility
        {
            get 
            {
                bool mustRestart = LanguageManager.MustRestartApplication();
                if (!mustRestart)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        #endregion

        #region Commands

        public ICommand OkCommand { get; private set; }

        public void OnOk(object arg)
        {
            // Close window
            SaveSettings();
            // Window must have been assigned by whoever opens the dialog; if it is null, Close
            // throws after the settings have already been saved.
            Window.Close();
        }

        public ICommand CancelCommand { get; private set; }

        public void OnCancel(object arg)
        {
            // Restore initial language
            LanguageManager.SetNewLanguage(_sInitialLanguage);

            // Close window
            Window.Close();
        }

        #endregion

        #region private methods

        #region initialization

        private void InitSettings()
        {
            // A missing value converts to false or 0, while text that is not a boolean or number,
            // or a negative number or one above uint.MaxValue, throws here and stops the
            // constructor.
            AutoDetectXDD = System.Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AutoDetectXDD"));
            AutoUploadParameters = System.Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AutoUploadParameters"));
            IOTimeout = System.Convert.ToUInt32(ConfigurationManager.Instance.GetValue("IOTimeout"));
            ChangeStateTimeout = System.Convert.ToUInt32(ConfigurationManager.Instance.GetValue("ChangeStateTimeout"));
            IsCommitEnabled = System.Convert.ToBoolean(ConfigurationManager.Instance.GetValue("IsCommitEnabled"));
            IsWatchDogActive = System.Convert.ToBoolean(ConfigurationManager.Instance.GetValue("IsWatchDogActive"));
            WatchDogTime = System.Convert.ToUInt32(ConfigurationManager.Instance.GetValue("WatchDogTime"));
            WatchDogSampleRate = System.Convert.ToUInt32(ConfigurationManager.Instance.GetValue("WatchDogSampleRate"));
            MotionPollingTime = System.Convert.ToUInt32(ConfigurationManager.Instance.GetValue("MotionPollingTime"));
            DownloadBios = System.Convert.ToBoolean(ConfigurationManager.Instance.GetValue("DownloadBios"));
            MacrosPollingTime = System.Convert.ToUInt32(ConfigurationManager.Instance.GetValue("MacrosPollingTime"));

            _bDownloadBiosBK = _bDownloadBios; // Backup for knowing if it has been changed
        }

        private void SaveSettings()
        {
            ConfigurationManager config = ConfigurationManager.Instance;

            config.SetValue("AutoDetectXDD", AutoDetectXDD);
            config.SetValue("AutoUploadParameters", AutoUploadParameters);
            config.SetValue("IOTimeout", IOTimeout);
            config.SetValue("ChangeStateTimeout", ChangeStateTimeout);
            config.SetValue("IsCommitEnabled", IsCommitEnabled);
            config.SetValue("IsWatchDogActive", IsWatchDogActive);
            config.SetValue("WatchDogTime", WatchDogTime);
            config.SetValue("WatchDogSampleRate", WatchDogSampleRate);
            config.SetValue("MotionPollingTime", MotionPollingTime);
            config.SetValue("DownloadBios", DownloadBios);
            config.SetValue("MacrosPollingTime", MacrosPollingTime);

            // The flag is set to the opposite of the new option: turning DownloadBios on gives
            // BiosDownloaded false, so the BIOS is sent again, and turning it off gives true.
            if (_bDownloadBiosBK != _bDownloadBios) // If Bios option changed, 
            {
                // This loop sits outside the try, so a tree item that is not a MotionController
                // throws here, before the configuration is saved.
                foreach (ITreeItem item in MCManagerClass.Instance.OnlineMControllers)
                {
                    MotionController mc = (MotionController)item;
                    mc.BiosDownloaded = !DownloadBios; // Re-Download the bios
                }
            }

            // The configuration is saved before any device is touched, so the stored values remain
            // even if pushing them to the nodes fails.
            config.SaveConfiguration();

            // Adjust communication related parameters now
            bool bTimeoutFailed = false;
            try
            {
                // A node that throws is skipped and the update goes on with the remaining nodes
                // and controllers; any failure is reported once at the end.
                foreach (ITreeItem item in MCManagerClass.Instance.OnlineMControllers)
                {
                    MotionController mc = (MotionController)item;
                    List<COMMNETAPI.cCOMMNETAPIChannel> clist = mc.OnlineInfo.Device.Instance.ChannelsGet();
                    foreach (COMMNETAPI.cCOMMNETAPIChannel channel in clist)
                    {
                        List<COMMNETAPI.cCOMMNETAPINode> nlist = channel.NodesGet();
                        foreach (COMMNETAPI.cCOMMNETAPINode node in nlist)
                        {
                            // Each node gets the same two values, so changing them in the dialog
                            // affects every channel of every online controller at once.
                            try
                            {
                                node.SetCommunicationTimeout(IOTimeout);
                                node.cMotionController.cStateMachine.SetStatusTransitionTimeout(ChangeStateTimeout);
                            }
                            catch
                            {
                                bTimeoutFailed = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                bTimeoutFailed = true;
            }

            if (bTimeoutFailed)
                System.Windows.MessageBox.Show("The communication timeouts could not be applied to every node.");
        }

        #endregion

        #region Visibility

        private void updateOptionsVisibility()
        {
            // All four are raised so the old panel hides and the new one shows; the getters
            // compare names exactly and are case-sensitive, so an unknown item name hides every
            // panel.
            this.OnPropertyChanged("GeneralVisibility");
            this.OnPropertyChanged("SettingsVisibility");
            this.OnPropertyChanged("MotionVisibility");
            this.OnPropertyChanged("MacrosVisibility");
        }

        #endregion

        #region properties for visibilities

        public Visibility GeneralVisibility
        {
            get
            {
                if (_sCurrentItem == "General")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility SettingsVisibility
        {
            get
            {
                if (_sCurrentItem == "Settings")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility MotionVisibility
        {
            get
            {
                if (_sCurrentItem == "Motion")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility MacrosVisibility
        {
            get
            {
                if (_sCurrentItem == "Macros")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        #endregion
        
        #endregion
    }

    #region Objects Properties Auxiliar Struct

    /// <summary>
    /// As a struct it is copied on assignment, so setting IsActive on a copy leaves the stored
    /// value unchanged.
    /// </summary>
    public struct ChartSelection
    {
        public bool IsActive { get; set; }
        public string ChartNumber { get; set; }
    }
    #endregion
}
