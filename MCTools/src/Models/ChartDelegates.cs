/*
 * Names the callbacks between the scope view model and its charts and gives each a delegate
 * signature. The enum lists nine callback names; RecalcYLimits and SetYLimits have a signature
 * here but no enum entry.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MCTools.Models.Scope.Enums;

namespace MCTools.Models
{
    public enum ChartDelegates
    {
        SetXAxisLabel,
        SetCursor,
        SetZoomBarSelectionStart,
        SetZoomBarSelectionEnd,
        SetXLimits,
        UpdateChannels,
        CloseScope,
        ScopeStateChanged,
        EditAxis
    };

    public delegate void CloseScopeDelegate();

    public delegate void EditAxisDelegate(string chartName);

    public delegate void RecalcYLimitsDelegate();

    public delegate void ScopeStateChangedDelegate(ScopeState newScopeState);

    public delegate void SetCursorDelegate(Cursor cursor);

    public delegate void SetXAxisLabelDelegate(string sXAxisLabel);

    /// <summary>
    /// Limits are passed maximum first, then minimum.
    /// </summary>
    public delegate void SetXLimitsDelegate(decimal decMaxX, decimal decMinX);

    public delegate void SetYLimitsDelegate(decimal decMaxY, decimal decMinY);

    public delegate void SetZoomBarSelectionEndDelegate(double dSelectionEnd);

    public delegate void SetZoomBarSelectionStartDelegate(double dSelectionStart);

    public delegate void UpdateChannelsDelegate(ObservableCollection<IScopeChannel> channels);
}
