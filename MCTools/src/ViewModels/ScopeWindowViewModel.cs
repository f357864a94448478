/*
 * Backs the scope window of the current drive. It offers the drive's registers as AvailableChannel
 * rows; the ones picked in the add-channel dialog become ScopeRegisterChannel rows of the channel
 * grid, each drawn on the chart its SelectedChart names. Up to four charts (ChartView panes in the
 * window's split container) are switched on and off by the chart toggles; each chart registers its
 * callbacks through AddDelegateCommand, and the scope drives them (channels, labels, limits, state)
 * through CallChartDelegates. An acquisition runs on a worker through ScopeAcquisition: in polling
 * mode each sample goes to the channels' points as it is read, in monitoring mode the whole record
 * is handed over once the monitoring time has passed (and, with auto rearm, the scope rearms).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using MCManager.Models;
using MCManager.Views;
using MCTools.Models;
using MCTools.Models.Scope;
using MCTools.Models.Scope.Enums;
using MCTools.Views;
using Telerik.Windows.Controls;

namespace MCTools.ViewModels
{
    public class ScopeWindowViewModel : ViewModelBase
    {
        #region Constants

        private const string sCTimeUnits = "s";
        private const string sCXAxisLabel = "Time (s)";
        private const string sCChartName = "Chart";

        #endregion

        #region Attributes

        private readonly IRegionManager _regionManager;
        private MotionController _myMC;
        private RadWindow _window;
        private RadDocking _dock;
        private RadToggleButton[] _chartSwitches;
        /// <summary>
        /// Pane of each chart shown, by chart name ("Chart1".."Chart4").
        /// </summary>
        private Dictionary<string, RadPane> _chartPanes;
        /// <summary>
        /// Callbacks the charts registered, by kind.
        /// </summary>
        private Dictionary<ChartDelegates, List<Delegate>> _chartDelegates;
        private ObservableCollection<IScopeChannel> _channels;
        private ObservableCollection<AvailableChannel> _availableChannels;
        private ScopeModes _scopeMode;
        private ScopeState _scopeState;
        private PollingModeSettings _pollingModeSettings;
        private MonitoringModeSettings _monitoringModeSettings;
        private BackgroundWorker _bWorkerAcquisition;

        #endregion

        #region Constructor

        public ScopeWindowViewModel()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _myMC = MCManagerClass.Instance.getOnlineMCByName(MCManagerClass.Instance.CurrentDriveInfo.Name);

            _chartPanes = new Dictionary<string, RadPane>();
            _chartDelegates = new Dictionary<ChartDelegates, List<Delegate>>();
            foreach (ChartDelegates type in Enum.GetValues(typeof(ChartDelegates)))
            {
                _chartDelegates[type] = new List<Delegate>();
            }
            _channels = new ObservableCollection<IScopeChannel>();
            _scopeMode = ScopeModes.Polling;
            _scopeState = ScopeState.Stopped;
            _pollingModeSettings = new PollingModeSettings();
            _monitoringModeSettings = new MonitoringModeSettings();

            CreateAvailableChannels();

            ConfigureScopeModeCommand = new DelegateCommand<object>(OnConfigureScopeMode);
            NewChartCommand = new DelegateCommand<object>(OnNewChart);
            ConfigureChartCommand = new DelegateCommand<object>(OnConfigureChart);
            AddChannelCommand = new DelegateCommand<object>(OnAddChannel);
            AddDelegateCommand = new DelegateCommand<object>(OnAddDelegate);
            CallDelegateCommand = new DelegateCommand<object>(OnCallDelegate);
            StartCommand = new DelegateCommand<object>(OnStart);
            StopCommand = new DelegateCommand<object>(OnStop);

            _bWorkerAcquisition = new BackgroundWorker();
            _bWorkerAcquisition.DoWork += new DoWorkEventHandler(AcquisitionWorkerDoWork);
            _bWorkerAcquisition.WorkerSupportsCancellation = true;
            _bWorkerAcquisition.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AcquisitionWorkerCompleted);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The scope window; owner of the dialogs, and holder of the charts' split container.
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

        public RadDocking Dock
        {
            get { return _dock; }
            set { _dock = value; }
        }

        /// <summary>
        /// Channels of the channel grid, drawn on the charts.
        /// </summary>
        public ObservableCollection<IScopeChannel> Channels
        {
            get { return _channels; }
        }

        /// <summary>
        /// Registers offered by the add-channel dialog.
        /// </summary>
        public ObservableCollection<AvailableChannel> AvailableChannels
        {
            get { return _availableChannels; }
        }

        /// <summary>
        /// True when every channel is enabled; setting it enables or disables them all.
        /// </summary>
        public bool AllChannelsEnabled
        {
            get { return (_channels.Count > 0) && _channels.All(channel => channel.ChannelEnabled); }
            set
            {
                foreach (IScopeChannel channel in _channels)
                {
                    channel.ChannelEnabled = value;
                }
                OnPropertyChanged("AllChannelsEnabled");
            }
        }

        public IEnumerable<ScopeModes> ScopeModeValues
        {
            get { return Enum.GetValues(typeof(ScopeModes)).Cast<ScopeModes>(); }
        }

        /// <summary>
        /// Polling or monitoring; a change stops a running acquisition.
        /// </summary>
        public ScopeModes ScopeMode
        {
            get { return _scopeMode; }
            set
            {
                OnStop(null);
                _scopeMode = value;
                OnPropertyChanged("ScopeMode");
            }
        }

        public ScopeState ScopeState
        {
            get { return _scopeState; }
            private set
            {
                _scopeState = value;
                OnPropertyChanged("ScopeState");
                CallChartDelegates(ChartDelegates.ScopeStateChanged, _scopeState);
            }
        }

        public ICommand ConfigureScopeModeCommand { get; private set; }

        public ICommand NewChartCommand { get; private set; }

        public ICommand ConfigureChartCommand { get; private set; }

        public ICommand AddChannelCommand { get; private set; }

        /// <summary>
        /// Given to each chart: registers one of its callbacks (a DelegateParam).
        /// </summary>
        public ICommand AddDelegateCommand { get; private set; }

        /// <summary>
        /// Given to each chart and channel: calls the charts' callbacks of a kind, with a value
        /// (a DelegateParam) or with the scope's own value (a bare ChartDelegates).
        /// </summary>
        public ICommand CallDelegateCommand { get; private set; }

        public ICommand StartCommand { get; private set; }

        public ICommand StopCommand { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Keeps the four chart toggles and shows the first chart.
        /// </summary>
        public void InitCharts(RadToggleButton chart1, RadToggleButton chart2, RadToggleButton chart3, RadToggleButton chart4)
        {
            _chartSwitches = new RadToggleButton[] { chart1, chart2, chart3, chart4 };
            chart1.IsChecked = true;
            OnNewChart(new ChartSelection { IsActive = true, ChartNumber = (string)chart1.Tag });
        }

        /// <summary>
        /// Commands sent by other tools: "Stop" stops the acquisition, "MonitoringMode" selects the
        /// monitoring mode.
        /// </summary>
        public void executeCommand(string command)
        {
            switch (command)
            {
                case "Stop":
                    OnStop(null);
                    break;
                case "MonitoringMode":
                    ScopeMode = ScopeModes.Monitoring;
                    break;
            }
        }

        /// <summary>
        /// The window is closing: the acquisition stops, the charts are told, and the drive's
        /// window list forgets the scope.
        /// </summary>
        public void OnWindowClosed()
        {
            OnStop(null);
            CallChartDelegates(ChartDelegates.CloseScope, null);
            _myMC.WindowClosed("Scope");
        }

        /// <summary>
        /// A channel's enable box was clicked: the all-enabled box follows.
        /// </summary>
        public void UpdateAllSelected()
        {
            OnPropertyChanged("AllChannelsEnabled");
        }

        public void OnDeleteChannel(IScopeChannel channel)
        {
            _channels.Remove(channel);
            UpdateAllSelected();
            CallChartDelegates(ChartDelegates.UpdateChannels, _channels);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Opens the settings dialog of the current mode; the dialog takes the settings from, and
        /// on OK gives them back through, the Context of "MainRegion".
        /// </summary>
        public void OnConfigureScopeMode(object arg)
        {
            try
            {
                IRegion mainRegion = _regionManager.Regions["MainRegion"];
                RadWindow dialog;
                if (_scopeMode == ScopeModes.Polling)
                {
                    mainRegion.Context = _pollingModeSettings;
                    dialog = new ConfigurePollingModeWindow();
                }
                else
                {
                    mainRegion.Context = _monitoringModeSettings;
                    dialog = new ConfigureMonitoringModeWindow();
                }
                dialog.Owner = _window;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();

                if (mainRegion.Context is PollingModeSettings)
                {
                    _pollingModeSettings = (PollingModeSettings)mainRegion.Context;
                }
                else if (mainRegion.Context is MonitoringModeSettings)
                {
                    _monitoringModeSettings = (MonitoringModeSettings)mainRegion.Context;
                }
                mainRegion.Context = null;
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }
        }

        /// <summary>
        /// Shows the chart of an active selection, or removes the chart of an inactive one.
        /// </summary>
        public void OnNewChart(object arg)
        {
            ChartSelection selection = (ChartSelection)arg;
            string sChartName = sCChartName + selection.ChartNumber;

            if (selection.IsActive && !_chartPanes.ContainsKey(sChartName))
            {
                ChartView chart = new ChartView(sChartName, AddDelegateCommand, CallDelegateCommand);
                RadPane pane = new RadPane();
                pane.Header = sChartName;
                pane.Content = chart;
                RadPaneGroup group = new RadPaneGroup();
                group.Items.Add(pane);
                ((ScopeWindow)_window).ChartsSplitContainer.Items.Add(group);
                _chartPanes[sChartName] = pane;

                CallChartDelegates(ChartDelegates.SetXAxisLabel, sCXAxisLabel);
                CallChartDelegates(ChartDelegates.UpdateChannels, _channels);
                CallChartDelegates(ChartDelegates.ScopeStateChanged, _scopeState);
            }
            else if (!selection.IsActive && _chartPanes.ContainsKey(sChartName))
            {
                RadPane pane = _chartPanes[sChartName];
                object chartViewModel = ((ChartView)pane.Content).DataContext;
                foreach (List<Delegate> delegates in _chartDelegates.Values)
                {
                    delegates.RemoveAll(callback => callback.Target == chartViewModel);
                }
                ((ScopeWindow)_window).ChartsSplitContainer.Items.Remove(pane.PaneGroup);
                _chartPanes.Remove(sChartName);
            }
        }

        /// <summary>
        /// Opens the axis editor of an active chart.
        /// </summary>
        public void OnConfigureChart(object arg)
        {
            ChartSelection selection = (ChartSelection)arg;
            if (selection.IsActive)
            {
                CallChartDelegates(ChartDelegates.EditAxis, sCChartName + selection.ChartNumber);
            }
        }

        /// <summary>
        /// Opens the add-channel dialog; on OK each picked register becomes a channel.
        /// </summary>
        public void OnAddChannel(object arg)
        {
            AddChannelWindow dialog = new AddChannelWindow();
            dialog.Owner = _window;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();

            if (dialog.DialogResult == true)
            {
                foreach (AvailableChannel available in _availableChannels.Where(a => a.IsSelected))
                {
                    ScopeRegisterChannel channel = new ScopeRegisterChannel(available.MCObj, available.ChannelColor, available.RegType, available.Units, available.TimeUnits);
                    channel.SelectedChart = available.SelectedChart;
                    channel.CallChartViewDelegateCommand = CallDelegateCommand;
                    _channels.Add(channel);
                    available.IsSelected = false;
                }
                UpdateAllSelected();
                CallChartDelegates(ChartDelegates.UpdateChannels, _channels);
            }
        }

        public void OnAddDelegate(object arg)
        {
            DelegateParam delegateParam = (DelegateParam)arg;
            _chartDelegates[delegateParam.Type].Add((Delegate)delegateParam.DelegateObject);
        }

        public void OnCallDelegate(object arg)
        {
            if (arg is ChartDelegates)
            {
                ChartDelegates type = (ChartDelegates)arg;
                CallChartDelegates(type, (type == ChartDelegates.UpdateChannels) ? _channels : null);
            }
            else
            {
                DelegateParam delegateParam = (DelegateParam)arg;
                CallChartDelegates(delegateParam.Type, delegateParam.Value);
            }
        }

        /// <summary>
        /// Starts an acquisition of the enabled channels, their earlier points cleared.
        /// </summary>
        public void OnStart(object arg)
        {
            if (_bWorkerAcquisition.IsBusy)
            {
                return;
            }

            List<ScopeRegisterChannel> channels = _channels.Where(channel => channel.ChannelEnabled).OfType<ScopeRegisterChannel>().ToList();
            if (channels.Count == 0)
            {
                return;
            }
            foreach (ScopeRegisterChannel channel in channels)
            {
                channel.ChartPoints.Clear();
                channel.IsHidden = false;
            }

            ScopeState = (_scopeMode == ScopeModes.Polling) ? ScopeState.Running : ScopeState.Recording;
            _bWorkerAcquisition.RunWorkerAsync(channels);
        }

        public void OnStop(object arg)
        {
            if (_bWorkerAcquisition.IsBusy)
            {
                _bWorkerAcquisition.CancelAsync();
            }
        }

        #endregion

        #region Acquisition worker

        private void AcquisitionWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            List<ScopeRegisterChannel> channels = (List<ScopeRegisterChannel>)e.Argument;
            Dispatcher dispatcher = Application.Current.Dispatcher;

            try
            {
                ScopeAcquisition acquisition = new ScopeAcquisition(_myMC, channels.Select(channel => channel.Object));

                if (_scopeMode == ScopeModes.Polling)
                {
                    acquisition.RunPolling(_pollingModeSettings.SampleRate, () => worker.CancellationPending,
                        sample => dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => AddSample(channels, sample))));
                }
                else
                {
                    do
                    {
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => ScopeState = ScopeState.Recording));
                        List<ScopeChartPoint>[] record = acquisition.RunMonitoring(_monitoringModeSettings, () => worker.CancellationPending);
                        if (record == null)
                        {
                            break;
                        }
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => ShowRecord(channels, record)));
                        if (!_monitoringModeSettings.AutoRearmEnabled)
                        {
                            break;
                        }
                        Thread.Sleep(_monitoringModeSettings.AutoRearmDelay);
                    }
                    while (!worker.CancellationPending);
                }
            }
            catch (Exception ex)
            {
                dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => ShowError("Error found", ex.Message)));
            }
        }

        private void AcquisitionWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ScopeState = ScopeState.Stopped;
        }

        /// <summary>
        /// One polling sample: a point per channel, and the time axis up to the sample.
        /// </summary>
        private void AddSample(List<ScopeRegisterChannel> channels, List<ScopeChartPoint> sample)
        {
            for (int i = 0; i < channels.Count; i++)
            {
                channels[i].ChartPoints.Add(ToUserUnits(channels[i], sample[i]));
            }
            CallChartDelegates(ChartDelegates.SetXLimits, (decimal)sample[0].Time, 0m);
        }

        /// <summary>
        /// A monitoring record: the channels of the kinds the settings show get their points.
        /// </summary>
        private void ShowRecord(List<ScopeRegisterChannel> channels, List<ScopeChartPoint>[] record)
        {
            ScopeState = ScopeState.FetchingData;
            for (int i = 0; i < channels.Count; i++)
            {
                channels[i].ChartPoints.Clear();
                channels[i].ChartPoints.AddRange(record[i].Select(point => ToUserUnits(channels[i], point)));
                switch (channels[i].Type)
                {
                    case RegisterType.Position:
                        channels[i].IsHidden = !_monitoringModeSettings.ShowPositionChannelsMonitoring;
                        break;
                    case RegisterType.Velocity:
                        channels[i].IsHidden = !_monitoringModeSettings.ShowVelocityChannelsMonitoring;
                        break;
                    case RegisterType.Torque:
                        channels[i].IsHidden = !_monitoringModeSettings.ShowTorqueChannelsMonitoring;
                        break;
                }
            }
            if (record[0].Count > 0)
            {
                CallChartDelegates(ChartDelegates.SetXLimits, (decimal)record[0].Last().Time, 0m);
            }
            CallChartDelegates(ChartDelegates.UpdateChannels, _channels);
            ScopeState = ScopeState.Stopped;
        }

        /// <summary>
        /// A drive value in the channel's user units (when the drive has units settings).
        /// </summary>
        private ScopeChartPoint ToUserUnits(ScopeRegisterChannel channel, ScopeChartPoint point)
        {
            if (_myMC.ConfigHelper.UnitsSettings == null)
            {
                return point;
            }
            switch (channel.Type)
            {
                case RegisterType.Position:
                    return new ScopeChartPoint(point.Time, _myMC.UnitsConverter.positionNativeToUser(point.Value, channel.Units));
                case RegisterType.Velocity:
                    return new ScopeChartPoint(point.Time, _myMC.UnitsConverter.velocityNativeToUser(point.Value, channel.Units));
                case RegisterType.Acceleration:
                    return new ScopeChartPoint(point.Time, _myMC.UnitsConverter.accelerationNativeToUser(point.Value, channel.Units));
                case RegisterType.Torque:
                    return new ScopeChartPoint(point.Time, _myMC.UnitsConverter.torqueNativeToUser(point.Value, channel.Units));
                default:
                    return point;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The drive's actual position, velocity and torque and its statusword, as offered channels.
        /// </summary>
        private void CreateAvailableChannels()
        {
            _availableChannels = new ObservableCollection<AvailableChannel>();

            SettingsUnits units = _myMC.ConfigHelper.UnitsSettings;
            string sPositionUnits = (units != null) ? units.PositionUnit : "";
            string sVelocityUnits = (units != null) ? units.VelocityUnit : "";
            string sTorqueUnits = "";
            if (units != null)
            {
                SettingsMotor motor = _myMC.ConfigHelper.MotorSettings;
                sTorqueUnits = motor.isLinear(motor.MotorType) ? units.LinearForceUnit : units.RotaryTorqueUnit;
            }

            AddAvailableChannel("0x6064", RegisterType.Position, sPositionUnits, Colors.GreenYellow);
            AddAvailableChannel("0x606C", RegisterType.Velocity, sVelocityUnits, Colors.CornflowerBlue);
            AddAvailableChannel("0x6077", RegisterType.Torque, sTorqueUnits, Colors.Orange);
            AddAvailableChannel("0x6041", RegisterType.Regular, "", Colors.Violet);
        }

        private void AddAvailableChannel(string sIndex, RegisterType type, string sUnits, Color color)
        {
            MCObject register = _myMC.getObjectByIndex(sIndex, "0x00");
            if (register != null)
            {
                _availableChannels.Add(new AvailableChannel(register, "", type, sUnits, sCTimeUnits, color));
            }
        }

        /// <summary>
        /// Calls every chart callback of a kind; the value is what that kind of callback takes
        /// (SetXLimits takes the maximum and the minimum).
        /// </summary>
        private void CallChartDelegates(ChartDelegates type, params object[] values)
        {
            object[] arguments;
            switch (type)
            {
                case ChartDelegates.CloseScope:
                    arguments = new object[0];
                    break;
                case ChartDelegates.SetXLimits:
                    arguments = values;
                    break;
                default:
                    arguments = new object[] { values[0] };
                    break;
            }
            foreach (Delegate callback in _chartDelegates[type].ToList())
            {
                callback.DynamicInvoke(arguments);
            }
        }

        private void ShowError(string sHeader, string sMessage)
        {
            UserInteractionWindow uiwMessage = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
            uiwMessage.Owner = _window;
            uiwMessage.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            uiwMessage.ShowDialog();
        }

        #endregion
    }
}
