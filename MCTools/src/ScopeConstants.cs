/*
 * Holds the scope's limit on chart panes, set to 4.
 */
using Telerik.Windows.Controls.ChartView;

namespace MCTools
{
    class ScopeConstants
    {
        internal const int i32CMaxChartPanes = 4;
    }
}
