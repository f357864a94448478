/*
 * Process-wide chart settings that each ChartView sets when it is built.
 */
namespace MCTools.Views
{
    public static class ChartUtilities
    {
        /// <summary>
        /// Whether chart annotations hide when the mouse leaves the chart.
        /// </summary>
        public static bool HidesAnnotationsOnMouseLeave { get; set; }
    }
}
