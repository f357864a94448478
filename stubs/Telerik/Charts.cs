// Stands in for Telerik UI for WPF (charts, axes, chart behaviours) and Telerik.Charting; this is not Telerik's code.
// Written from the callers: the charts draw nothing and hold what the callers give them.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Cartesian chart; it holds its behaviours.
    /// </summary>
    public class RadCartesianChart : Control
    {
        private readonly Collection<ChartPanAndZoomBehavior> _behaviors = new Collection<ChartPanAndZoomBehavior>();

        /// <summary>
        /// The vertical axis (the scope's ChartView names it to edit its limits).
        /// </summary>
        public LinearAxis VerticalAxis { get; set; }

        public Collection<ChartPanAndZoomBehavior> Behaviors
        {
            get { return _behaviors; }
        }
    }

    public class RadPieChart : Control
    {
    }
}

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>
    /// Pan and zoom of a chart by dragging.
    /// </summary>
    public class ChartPanAndZoomBehavior : DependencyObject
    {
        /// <summary>
        /// Ends a zoom drag in progress; the stand-in chart draws no zoom rectangle, so none is ever in progress.
        /// </summary>
        public void CancelDragToZoom()
        {
        }
    }

    /// <summary>
    /// A numeric axis. Minimum and Maximum are -infinity and +infinity when the range is automatic.
    /// </summary>
    public class LinearAxis : FrameworkElement
    {
        public LinearAxis()
        {
            Minimum = double.NegativeInfinity;
            Maximum = double.PositiveInfinity;
        }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public AxisHorizontalLocation HorizontalLocation { get; set; }

        public Brush ElementBrush { get; set; }

        /// <summary>
        /// The range shown: the set limits, with an automatic end at 0 as no series gives it data.
        /// </summary>
        public ValueRange<double> ActualRange
        {
            get
            {
                double minimum = double.IsInfinity(Minimum) ? 0 : Minimum;
                double maximum = double.IsInfinity(Maximum) ? 0 : Maximum;
                return new ValueRange<double>(minimum, System.Math.Max(minimum, maximum));
            }
        }
    }
}

namespace Telerik.Charting
{
    public enum AxisHorizontalLocation
    {
        Left,
        Right
    }

    public struct ValueRange<T>
    {
        public ValueRange(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Minimum { get; set; }

        public T Maximum { get; set; }
    }
}
