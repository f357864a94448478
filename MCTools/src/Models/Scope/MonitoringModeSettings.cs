/*
 * Holds the monitoring-mode settings: capture length, trigger choice and delay, which channel
 * kinds to show, automatic rearm, and sampling. The default constructor fills every field from the
 * constants except MonitoringTimeBetweenSamples, which stays 0.0. The copy constructor copies all
 * eleven values through the properties. Setters store values as given, and the monitoring-time
 * limits are only published through MinMonitoringTime and MaxMonitoringTime.
 */
using System;

namespace MCTools.Models.Scope
{
    /// <summary>
    /// Class that represents monitoring mode settings.
    /// </summary>
    public class MonitoringModeSettings
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public MonitoringModeSettings()
        {
            // Defaults are 1000 ms of monitoring and an OnMotion trigger. The trigger delay is 1
            // and disabled, position, velocity and torque channels are all shown, and auto-rearm
            // is off with a 1000 ms delay.
            _u32MonitoringTime = DEFAULT_MONITORING_TIME_MILLISECONDS;
            _monitoringTrigger = Enums.MonitoringTriggers.OnMotion;
            _u32TriggerDelay = DEFAULT_TRIGGER_DELAY;
            _bIsTriggerDelayEnabled = false;
            _bShowPositionChannelsMonitoring = true;
            _bShowVelocityChannelsMonitoring = true;
            _bShowTorqueChannelsMonitoring = true;
            _bAutoRearmEnabled = false;
            _u16AutoRearmDelay = DEFAULT_AUTO_REARM_DELAY_MILLISECONDS;
            // _dMonitoringTimeBetweenSamples is not assigned here, so a new instance reports 0.0
            // until a caller sets it.
            _u16MonitoringSamplingRate = DEFAULT_MONITORING_SAMPLING_RATE_MILLISECONDS;
        }
        /// <summary>
        /// Passing null throws NullReferenceException at the first property read. Going through the
        /// setters gives the same result as writing the fields, since none of them does more than
        /// store.
        /// </summary>
        public MonitoringModeSettings(MonitoringModeSettings monitoringModeSettings)
        {
            MonitoringTime = monitoringModeSettings.MonitoringTime;
            TriggerValue = monitoringModeSettings.TriggerValue;
            TriggerDelay= monitoringModeSettings.TriggerDelay;
            IsTriggerDelayEnabled = monitoringModeSettings.IsTriggerDelayEnabled;
            ShowPositionChannelsMonitoring = monitoringModeSettings.ShowPositionChannelsMonitoring;
            ShowVelocityChannelsMonitoring = monitoringModeSettings.ShowVelocityChannelsMonitoring;
            ShowTorqueChannelsMonitoring = monitoringModeSettings.ShowTorqueChannelsMonitoring;
            AutoRearmEnabled = monitoringModeSettings.AutoRearmEnabled;
            AutoRearmDelay = monitoringModeSettings.AutoRearmDelay;
            MonitoringSamplingRate = monitoringModeSettings.MonitoringSamplingRate;
            // Copied as stored, not recalculated from MonitoringSamplingRate, so the two values
            // are exactly as consistent as they were in the source.
            MonitoringTimeBetweenSamples = monitoringModeSettings.MonitoringTimeBetweenSamples;
        }
        #endregion

        #region Private Constants
        private const UInt32 DEFAULT_MONITORING_TIME_MILLISECONDS = 1000;
        private const UInt32 MINIMUM_MONITORING_TIME_MILLISECONDS = 1;
        /// <summary>
        /// Monitoring time spans 1 ms to 60000 ms, that is, up to one minute; only
        /// MinMonitoringTime and MaxMonitoringTime read these bounds.
        /// </summary>
        private const UInt32 MAXIMUM_MONITORING_TIME_MILLISECONDS = 60000;
        /// <summary>
        /// Held as UInt16, which caps the auto-rearm delay at 65535 ms, about 65.5 s.
        /// </summary>
        private const UInt16 DEFAULT_AUTO_REARM_DELAY_MILLISECONDS = 1000;
        private const UInt32 DEFAULT_TRIGGER_DELAY = 1; // For monitoring mode only
        private const UInt16 DEFAULT_MONITORING_SAMPLING_RATE_MILLISECONDS = 50; // For monitoring mode only
        #endregion

        #region Attributes
        private UInt32 _u32MonitoringTime;
        private Enums.MonitoringTriggers _monitoringTrigger;
        private UInt32 _u32TriggerDelay;
        private bool _bIsTriggerDelayEnabled;
        private bool _bShowPositionChannelsMonitoring;
        private bool _bShowVelocityChannelsMonitoring;
        private bool _bShowTorqueChannelsMonitoring;
        private bool _bAutoRearmEnabled;
        private UInt16 _u16AutoRearmDelay;
        private UInt16 _u16MonitoringSamplingRate;
        private double _dMonitoringTimeBetweenSamples;
        #endregion

        #region Properties
        /// <summary>
        /// Scope monitoring time interval.
        /// </summary>
        public UInt32 MonitoringTime
        {
            get { return _u32MonitoringTime; }
            set { _u32MonitoringTime = value; }
        }
        /// <summary>
        /// Scope monitoring time interval minimum limit.
        /// </summary>
        public UInt32 MinMonitoringTime
        {
            get { return MINIMUM_MONITORING_TIME_MILLISECONDS; }
        }
        /// <summary>
        /// Scope monitoring time interval maximum limit.
        /// </summary>
        public UInt32 MaxMonitoringTime
        {
            get { return MAXIMUM_MONITORING_TIME_MILLISECONDS; }
        }
        /// <summary>
        /// UInt16, so at most 65535. It starts at 50 and is stored independently of
        /// MonitoringTimeBetweenSamples; neither is derived from the other here.
        /// </summary>
        public UInt16 MonitoringSamplingRate
        {
            get { return _u16MonitoringSamplingRate; }
            set { _u16MonitoringSamplingRate = value; }
        }
        public double MonitoringTimeBetweenSamples
        {
            get { return _dMonitoringTimeBetweenSamples; }
            set { _dMonitoringTimeBetweenSamples = value; }
        }
        public Enums.MonitoringTriggers TriggerValue
        {
            get { return _monitoringTrigger; }
            set { _monitoringTrigger = value; }
        }
        public UInt32 TriggerDelay
        {
            get { return _u32TriggerDelay; }
            set { _u32TriggerDelay = value; }
        }
        public bool IsTriggerDelayEnabled
        {
            get { return _bIsTriggerDelayEnabled; }
            set { _bIsTriggerDelayEnabled = value; }
        }
        public bool ShowPositionChannelsMonitoring
        {
            get { return _bShowPositionChannelsMonitoring; }
            set { _bShowPositionChannelsMonitoring = value; }
        }
        public bool ShowVelocityChannelsMonitoring
        {
            get { return _bShowVelocityChannelsMonitoring; }
            set { _bShowVelocityChannelsMonitoring = value; }
        }
        public bool ShowTorqueChannelsMonitoring
        {
            get { return _bShowTorqueChannelsMonitoring; }
            set { _bShowTorqueChannelsMonitoring = value; }
        }
        public bool AutoRearmEnabled
        {
            get { return _bAutoRearmEnabled; }
            set { _bAutoRearmEnabled = value; }
        }
        public UInt16 AutoRearmDelay
        {
            get { return _u16AutoRearmDelay; }
            set { _u16AutoRearmDelay = value; }
        }
        #endregion        
    }
}
