/*
 * Lets the dialog edit monitoring settings that are handed over through the Context of the region
 * named "MainRegion". The constructor takes the settings from that Context, builds its own
 * MonitoringModeSettings from them and clears the Context. Each bindable property then reads and
 * writes that object and raises a change notice. OK puts the edited object back into the Context
 * and Cancel does not, so this class leaves the Context null after Cancel. The view must set
 * Window before either command runs, because both commands close it.
 */
using System;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using MCTools.Models;
using MCTools.Models.Scope;
using MCTools.Models.Scope.Enums;
using Telerik.Windows.Controls;
using MCLocalization;
using Microsoft.Practices.ServiceLocation;
using ScopeChannelConstants = MCTools.Models.ScopeChannelConstants;

namespace MCTools.ViewModels
{
    public class ConfigureMonitoringModeViewModel: ViewModelBase
    {
        /// <summary>
        /// Resolved once from the service locator and used both to read the incoming settings and
        /// to hand the result back.
        /// </summary>
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Every property edits this object, and it only reaches the caller when OK stores it in
        /// the Context.
        /// </summary>
        private MonitoringModeSettings _monitoringModeSettings;

        public ConfigureMonitoringModeViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // The Context must hold a MonitoringModeSettings when the dialog opens; edits then go
            // to the new object built from it, not to the one in the Context.
            _monitoringModeSettings = new MonitoringModeSettings((MonitoringModeSettings)_regionManager.Regions["MainRegion"].Context);
            // Cleared right away so that any value left in the Context after the dialog closes
            // comes only from OnOk.
            _regionManager.Regions["MainRegion"].Context = null;

            this.OkCommand = new DelegateCommand<object>(this.OnOk);
            this.CancelCommand = new DelegateCommand<object>(this.OnCancel);
        }

        private RadWindow _window;
        /// <summary>
        /// Set by the view right after construction.
        /// </summary>
        public RadWindow Window
        {
            get { return _window; }
            set
            {
                _window = value;
                OnPropertyChanged("Window");
            }
        }

        public uint MonitoringTime
        {
            get { return _monitoringModeSettings.MonitoringTime; }
            set
            {
                _monitoringModeSettings.MonitoringTime = value;
                OnPropertyChanged("MonitoringTime");
            }
        }

        /// <summary>
        /// Read-only bounds that the view uses as the monitoring time spinner's Minimum and
        /// Maximum; they raise no change notice, so the view reads them once.
        /// </summary>
        public uint MinMonitoringTime
        {
            get { return _monitoringModeSettings.MinMonitoringTime; }
        }

        public uint MaxMonitoringTime
        {
            get { return _monitoringModeSettings.MaxMonitoringTime; }
        }

        public MonitoringTriggers TriggerValue
        {
            get { return _monitoringModeSettings.TriggerValue; }
            set
            {
                _monitoringModeSettings.TriggerValue = value;
                OnPropertyChanged("TriggerValue");
            }
        }

        public uint TriggerDelay
        {
            get { return _monitoringModeSettings.TriggerDelay; }
            set
            {
                _monitoringModeSettings.TriggerDelay = value;
                OnPropertyChanged("TriggerDelay");
            }
        }

        public bool IsTriggerDelayEnabled
        {
            get { return _monitoringModeSettings.IsTriggerDelayEnabled; }
            set
            {
                _monitoringModeSettings.IsTriggerDelayEnabled = value;
                OnPropertyChanged("IsTriggerDelayEnabled");
            }
        }

        public bool ShowPositionChannelsMonitoring
        {
            get { return _monitoringModeSettings.ShowPositionChannelsMonitoring; }
            set
            {
                _monitoringModeSettings.ShowPositionChannelsMonitoring = value;
                OnPropertyChanged("ShowPositionChannelsMonitoring");
            }
        }

        public bool ShowVelocityChannelsMonitoring
        {
            get { return _monitoringModeSettings.ShowVelocityChannelsMonitoring; }
            set
            {
                _monitoringModeSettings.ShowVelocityChannelsMonitoring = value;
                OnPropertyChanged("ShowVelocityChannelsMonitoring");
            }
        }

        public bool ShowTorqueChannelsMonitoring
        {
            get { return _monitoringModeSettings.ShowTorqueChannelsMonitoring; }
            set
            {
                _monitoringModeSettings.ShowTorqueChannelsMonitoring = value;
                OnPropertyChanged("ShowTorqueChannelsMonitoring");
            }
        }

        public bool AutoRearmEnabled
        {
            get { return _monitoringModeSettings.AutoRearmEnabled; }
            set
            {
                _monitoringModeSettings.AutoRearmEnabled = value;
                OnPropertyChanged("AutoRearmEnabled");
            }
        }

        /// <summary>
        /// UInt16, so its range of 0 to 65535 matches the Maximum the view puts on its spinner.
        /// </summary>
        public UInt16 AutoRearmDelay
        {
            get { return _monitoringModeSettings.AutoRearmDelay; }
            set
            {
                _monitoringModeSettings.AutoRearmDelay = value;
                OnPropertyChanged("AutoRearmDelay");
            }
        }

        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Returns the edited settings through the region Context before closing, so the main
        /// screen can read them after the window shuts.
        /// </summary>
        public void OnOk(object arg)
        {
            //context setting for sending message
            _regionManager.Regions["MainRegion"].Context = _monitoringModeSettings;

            _window.Close();
        }

        public ICommand CancelCommand { get; private set; }

        public void OnCancel(object arg)
        {
            _window.Close();
        }
    }
}
