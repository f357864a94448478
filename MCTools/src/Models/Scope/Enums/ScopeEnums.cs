/*
 * Option lists for the scope: monitoring trigger, acquisition mode and run state. Trigger and mode
 * values carry LocalizableDescription keys that are looked up in ResourceTexts for display.
 */
using MCManager.ViewModels.ViewHelpers;
using MCLocalization.Resources;

namespace MCTools.Models.Scope.Enums
{
    public enum MonitoringTriggers
    {
        [LocalizableDescription("ScopeMonitoringTriggersOnMotion", typeof(ResourceTexts))]
        OnMotion
    };

    public enum ScopeModes
    {
        [LocalizableDescription("ScopeModesPolling", typeof(ResourceTexts))]
        Polling,
        [LocalizableDescription("ScopeModesMonitoring", typeof(ResourceTexts))]
        Monitoring
    };

    public enum ScopeState
    {
        Stopped,
        Running,
        Recording,
        FetchingData
    };
}
