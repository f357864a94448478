/*
 * Lets the dialog edit the polling settings handed over through the Context of the region named
 * "MainRegion", as ConfigureMonitoringModeViewModel does for the monitoring settings: the
 * constructor copies the settings from the Context and clears it, OK puts the edited copy back and
 * Cancel leaves the Context null. The view sets Window before either command runs.
 */
using System;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using MCTools.Models.Scope;
using Telerik.Windows.Controls;

namespace MCTools.ViewModels
{
    public class ConfigurePollingModeViewModel : ViewModelBase
    {
        private readonly IRegionManager _regionManager;
        private PollingModeSettings _pollingModeSettings;
        private RadWindow _window;

        public ConfigurePollingModeViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _pollingModeSettings = new PollingModeSettings((PollingModeSettings)_regionManager.Regions["MainRegion"].Context);
            _regionManager.Regions["MainRegion"].Context = null;

            this.OkCommand = new DelegateCommand<object>(this.OnOk);
            this.CancelCommand = new DelegateCommand<object>(this.OnCancel);
        }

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

        /// <summary>
        /// Polling sample period in milliseconds.
        /// </summary>
        public UInt32 SampleRate
        {
            get { return _pollingModeSettings.SampleRate; }
            set
            {
                _pollingModeSettings.SampleRate = value;
                OnPropertyChanged("SampleRate");
            }
        }

        public UInt32 MinSampleRate
        {
            get { return _pollingModeSettings.MinSampleRate; }
        }

        public UInt32 MaxSampleRate
        {
            get { return _pollingModeSettings.MaxSampleRate; }
        }

        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Returns the edited settings through the region Context, then closes.
        /// </summary>
        public void OnOk(object arg)
        {
            _regionManager.Regions["MainRegion"].Context = _pollingModeSettings;
            _window.Close();
        }

        public ICommand CancelCommand { get; private set; }

        public void OnCancel(object arg)
        {
            _window.Close();
        }
    }
}
