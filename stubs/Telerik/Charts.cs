// Stands in for Telerik UI for WPF (charts, axes, chart behaviours) and Telerik.Charting; this is not Telerik's code.
// Written from the callers: the charts draw their series plainly on their axes (ChartSeries.cs holds the series).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Base of the charts: holds its series and axes as visual children, takes the space it is given (300 x 200
    /// where that is unbounded, as in a StackPanel) and lays them out and draws them again when their data
    /// changes. Series without a brush of their own, and pie slices, take the colours of a fixed palette in turn.
    /// </summary>
    public abstract class RadChartBase : Control
    {
        private static readonly Brush[] Palette =
        {
            Brushes.SteelBlue, Brushes.OrangeRed, Brushes.SeaGreen, Brushes.Goldenrod, Brushes.MediumPurple, Brushes.Teal
        };

        private List<FrameworkElement> _children = new List<FrameworkElement>();
        private bool _measuring;
        private bool _refreshAgain;

        static RadChartBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadChartBase), new FrameworkPropertyMetadata(typeof(RadChartBase)));
        }

        protected override int VisualChildrenCount
        {
            get { return _children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _children[index];
        }

        internal static Brush PaletteBrush(int index)
        {
            return Palette[index % Palette.Length];
        }

        /// <summary>
        /// Lays the chart out and draws it again; safe from any thread.
        /// </summary>
        internal void Refresh()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(Refresh));
                return;
            }
            if (_measuring)
            {
                _refreshAgain = true;
                return;
            }
            InvalidateMeasure();
            InvalidateArrange();
            foreach (FrameworkElement child in _children)
            {
                child.InvalidateVisual();
            }
        }

        /// <summary>
        /// Puts the series and axes to show into the tree (SetChildren), reads the series' data and computes the
        /// axes' ranges.
        /// </summary>
        internal abstract void Prepare();

        internal abstract void Place(Size size);

        /// <summary>
        /// Makes the given elements this chart's visual children (so that they inherit its DataContext), after the
        /// present ones when those are kept. An element that already belongs to another chart stays there.
        /// </summary>
        internal void SetChildren(IEnumerable<FrameworkElement> elements, bool keepPresent = false)
        {
            List<FrameworkElement> wanted = keepPresent ? new List<FrameworkElement>(_children) : new List<FrameworkElement>();
            foreach (FrameworkElement element in elements)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(element);
                if (!wanted.Contains(element) && (parent == null || parent == this))
                {
                    wanted.Add(element);
                }
            }
            foreach (FrameworkElement old in _children.Where(c => !wanted.Contains(c)).ToList())
            {
                _children.Remove(old);
                RemoveVisualChild(old);
            }
            foreach (FrameworkElement added in wanted.Where(c => !_children.Contains(c)).ToList())
            {
                _children.Add(added);
                AddVisualChild(added);
            }
            _children = wanted;
        }

        internal bool Shows(FrameworkElement element)
        {
            return _children.Contains(element);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _measuring = true;
            try
            {
                Prepare();
                foreach (FrameworkElement child in _children)
                {
                    child.Measure(availableSize);
                }
            }
            finally
            {
                _measuring = false;
            }
            if (_refreshAgain)
            {
                _refreshAgain = false;
                Dispatcher.BeginInvoke(new Action(Refresh));
            }
            return new Size(double.IsInfinity(availableSize.Width) ? 300 : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? 200 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Place(finalSize);
            return finalSize;
        }

        /// <summary>
        /// The Background (transparent if none), so that the whole chart takes mouse clicks.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
        }
    }

    /// <summary>
    /// Cartesian chart: its series (and those its SeriesProvider makes, one per source item) drawn over a horizontal
    /// axis and one or more vertical axes. A series is drawn against its own VerticalAxis, else the chart's; series
    /// on one vertical axis share its range. Without axes set, a linear horizontal axis (categorical when the chart
    /// has bars) and a linear vertical axis are used. Of a numerical horizontal axis, the chart shows the part its
    /// horizontal zoom range gives. It hands its mouse input to its behaviours.
    /// </summary>
    public class RadCartesianChart : RadChartBase
    {
        public static readonly DependencyProperty HorizontalAxisProperty = DependencyProperty.Register(
            "HorizontalAxis", typeof(CartesianAxis), typeof(RadCartesianChart), new PropertyMetadata(null, OnShownPropertyChanged));

        public static readonly DependencyProperty VerticalAxisProperty = DependencyProperty.Register(
            "VerticalAxis", typeof(CartesianAxis), typeof(RadCartesianChart), new PropertyMetadata(null, OnShownPropertyChanged));

        public static readonly DependencyProperty SeriesProviderProperty = DependencyProperty.Register(
            "SeriesProvider", typeof(ChartSeriesProvider), typeof(RadCartesianChart), new PropertyMetadata(null, OnSeriesProviderChanged));

        public static readonly DependencyProperty HorizontalZoomRangeStartProperty = DependencyProperty.Register(
            "HorizontalZoomRangeStart", typeof(double), typeof(RadCartesianChart), new PropertyMetadata(0.0, OnShownPropertyChanged));

        public static readonly DependencyProperty HorizontalZoomRangeEndProperty = DependencyProperty.Register(
            "HorizontalZoomRangeEnd", typeof(double), typeof(RadCartesianChart), new PropertyMetadata(1.0, OnShownPropertyChanged));

        private readonly Collection<ChartPanAndZoomBehavior> _behaviors = new Collection<ChartPanAndZoomBehavior>();
        private readonly ObservableCollection<CartesianSeries> _series = new ObservableCollection<CartesianSeries>();
        private readonly List<CartesianSeries> _providedSeries = new List<CartesianSeries>();
        private readonly LinearAxis _defaultHorizontalAxis = new LinearAxis();
        private readonly CategoricalAxis _defaultCategoricalAxis = new CategoricalAxis();
        private readonly LinearAxis _defaultVerticalAxis = new LinearAxis();
        private INotifyCollectionChanged _providerSource;
        private bool _providedSeriesOutdated;
        private CartesianAxis _horizontalAxis;
        private List<CartesianAxis> _verticalAxes = new List<CartesianAxis>();
        private List<CartesianSeries> _allSeries = new List<CartesianSeries>();
        private Rect? _zoomRectangle;

        public RadCartesianChart()
        {
            _series.CollectionChanged += (sender, e) => Refresh();
        }

        public CartesianAxis HorizontalAxis
        {
            get { return (CartesianAxis)GetValue(HorizontalAxisProperty); }
            set { SetValue(HorizontalAxisProperty, value); }
        }

        /// <summary>
        /// The vertical axis of the series that name none (the scope's ChartView names it to edit its limits).
        /// </summary>
        public CartesianAxis VerticalAxis
        {
            get { return (CartesianAxis)GetValue(VerticalAxisProperty); }
            set { SetValue(VerticalAxisProperty, value); }
        }

        public ObservableCollection<CartesianSeries> Series
        {
            get { return _series; }
        }

        public ChartSeriesProvider SeriesProvider
        {
            get { return (ChartSeriesProvider)GetValue(SeriesProviderProperty); }
            set { SetValue(SeriesProviderProperty, value); }
        }

        public Collection<ChartPanAndZoomBehavior> Behaviors
        {
            get { return _behaviors; }
        }

        /// <summary>
        /// Where the shown part of the horizontal axis starts, as a fraction of the axis's whole range (0 to 1).
        /// </summary>
        public double HorizontalZoomRangeStart
        {
            get { return (double)GetValue(HorizontalZoomRangeStartProperty); }
            set { SetValue(HorizontalZoomRangeStartProperty, value); }
        }

        /// <summary>
        /// Where the shown part of the horizontal axis ends, as a fraction of the axis's whole range (0 to 1).
        /// </summary>
        public double HorizontalZoomRangeEnd
        {
            get { return (double)GetValue(HorizontalZoomRangeEndProperty); }
            set { SetValue(HorizontalZoomRangeEndProperty, value); }
        }

        /// <summary>
        /// The horizontal zoom range shown: the set one, kept within 0 and 1; the whole range when its end is not
        /// after its start.
        /// </summary>
        internal ValueRange<double> ShownZoomRange
        {
            get
            {
                double start = Math.Max(0, HorizontalZoomRangeStart);
                double end = Math.Min(1, HorizontalZoomRangeEnd);
                return end > start ? new ValueRange<double>(start, end) : new ValueRange<double>(0, 1);
            }
        }

        /// <summary>
        /// Where the series are drawn, in the chart's coordinates.
        /// </summary>
        internal Rect PlotArea { get; private set; }

        /// <summary>
        /// The zoom rectangle being dragged, in the chart's coordinates; null when none.
        /// </summary>
        internal Rect? ZoomRectangle
        {
            get { return _zoomRectangle; }
            set
            {
                _zoomRectangle = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The background, and the zoom rectangle being dragged as a plain outline.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (_zoomRectangle.HasValue)
            {
                dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), _zoomRectangle.Value);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            foreach (ChartPanAndZoomBehavior behavior in _behaviors)
            {
                behavior.OnMouseDown(this, e);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            foreach (ChartPanAndZoomBehavior behavior in _behaviors)
            {
                behavior.OnMouseMove(this, e);
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            foreach (ChartPanAndZoomBehavior behavior in _behaviors)
            {
                behavior.OnMouseUp(this, e);
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            foreach (ChartPanAndZoomBehavior behavior in _behaviors)
            {
                behavior.OnMouseWheel(this, e);
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            foreach (ChartPanAndZoomBehavior behavior in _behaviors)
            {
                behavior.OnLostMouseCapture(this);
            }
        }

        private static void OnShownPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadCartesianChart)d).Refresh();
        }

        private static void OnSeriesProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadCartesianChart chart = (RadCartesianChart)d;
            if (e.OldValue == e.NewValue)
            {
                return;
            }
            if (e.OldValue != null)
            {
                ((ChartSeriesProvider)e.OldValue).SourceChanged -= chart.OnProviderSourceChanged;
            }
            if (e.NewValue != null)
            {
                ((ChartSeriesProvider)e.NewValue).SourceChanged += chart.OnProviderSourceChanged;
            }
            chart.OnProviderSourceChanged(null, EventArgs.Empty);
        }

        private void OnProviderSourceChanged(object sender, EventArgs e)
        {
            if (_providerSource != null)
            {
                _providerSource.CollectionChanged -= OnProviderCollectionChanged;
            }
            _providerSource = SeriesProvider == null ? null : SeriesProvider.Source as INotifyCollectionChanged;
            if (_providerSource != null)
            {
                _providerSource.CollectionChanged += OnProviderCollectionChanged;
            }
            OnProviderCollectionChanged(null, null);
        }

        private void OnProviderCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _providedSeriesOutdated = true;
            Refresh();
        }

        /// <summary>
        /// One series per item of the provider's source, made by its first descriptor (when the chart is laid out,
        /// so that the provider has its descriptors).
        /// </summary>
        private void MakeProvidedSeries()
        {
            _providedSeriesOutdated = false;
            foreach (CartesianSeries old in _providedSeries)
            {
                BindingOperations.ClearAllBindings(old);
                old.Style = null;
                old.DataContext = null;
            }
            _providedSeries.Clear();
            ChartSeriesProvider provider = SeriesProvider;
            System.Collections.IEnumerable source = provider == null ? null : provider.Source as System.Collections.IEnumerable;
            ScatterSeriesDescriptor descriptor = provider == null ? null : provider.SeriesDescriptors.FirstOrDefault();
            if (source != null && descriptor != null)
            {
                foreach (object item in source)
                {
                    _providedSeries.Add(descriptor.CreateSeries(item));
                }
            }
        }

        internal override void Prepare()
        {
            if (_providedSeriesOutdated)
            {
                MakeProvidedSeries();
            }
            // The series go into the tree first, so that their bindings have a DataContext before they are read.
            _allSeries = _series.Concat(_providedSeries).ToList();
            SetChildren(_allSeries, true);
            bool hasBars = _allSeries.Any(s => s is BarSeries);
            _horizontalAxis = HorizontalAxis ?? (hasBars ? (CartesianAxis)_defaultCategoricalAxis : _defaultHorizontalAxis);
            CartesianAxis defaultVertical = VerticalAxis ?? _defaultVerticalAxis;
            foreach (CartesianSeries series in _allSeries)
            {
                series.PlotHorizontalAxis = _horizontalAxis;
                series.PlotVerticalAxis = series.VerticalAxis ?? defaultVertical;
            }

            List<CartesianSeries> shown = _allSeries.Where(s => s.Visibility == Visibility.Visible).ToList();
            List<CartesianAxis> verticalAxes = new List<CartesianAxis>();
            if (VerticalAxis != null)
            {
                verticalAxes.Add(VerticalAxis);
            }
            foreach (CartesianSeries series in shown)
            {
                if (!verticalAxes.Contains(series.PlotVerticalAxis))
                {
                    verticalAxes.Add(series.PlotVerticalAxis);
                }
            }
            if (verticalAxes.Count == 0)
            {
                verticalAxes.Add(defaultVertical);
            }
            SetChildren(_allSeries.Cast<FrameworkElement>().Concat(verticalAxes).Concat(new[] { _horizontalAxis }));
            _verticalAxes = verticalAxes;
            foreach (CartesianAxis axis in verticalAxes)
            {
                axis.Placement = axis.HorizontalLocation == AxisHorizontalLocation.Right ? AxisPlacement.Right : AxisPlacement.Left;
            }
            _horizontalAxis.Placement = AxisPlacement.Bottom;

            for (int i = 0; i < _allSeries.Count; i++)
            {
                _allSeries[i].DefaultBrush = PaletteBrush(i);
                _allSeries[i].EnsureData();
            }
            shown = _allSeries.Where(s => s.Visibility == Visibility.Visible).ToList();

            CategoricalAxis categorical = _horizontalAxis as CategoricalAxis;
            if (categorical != null)
            {
                categorical.SetCategories(shown.OfType<BarSeries>().SelectMany(s => s.Points.Select(p => p.Category)));
            }
            NumericalAxis horizontal = _horizontalAxis as NumericalAxis;
            if (horizontal != null)
            {
                horizontal.SetRange(shown.OfType<ScatterPointSeries>().SelectMany(s => s.Points.Select(p => p.X)));
                horizontal.ZoomRange = ShownZoomRange;
            }

            // Stacked bars start where the previous stacked series of the same category ended.
            Dictionary<object, double> stackTops = new Dictionary<object, double>();
            foreach (BarSeries bars in shown.OfType<BarSeries>())
            {
                bars.Bases.Clear();
                foreach (ChartDataPoint point in bars.Points)
                {
                    double start = 0;
                    if (bars.CombineMode == ChartSeriesCombineMode.Stack)
                    {
                        stackTops.TryGetValue(point.Category, out start);
                        stackTops[point.Category] = start + point.Y;
                    }
                    bars.Bases.Add(start);
                }
            }

            foreach (NumericalAxis axis in verticalAxes.OfType<NumericalAxis>())
            {
                axis.SetRange(shown.Where(s => s.PlotVerticalAxis == axis).SelectMany(s => s.RangeValues()));
            }
        }

        internal override void Place(Size size)
        {
            List<CartesianAxis> left = _verticalAxes.Where(a => a.Placement == AxisPlacement.Left && Shows(a)).ToList();
            List<CartesianAxis> right = _verticalAxes.Where(a => a.Placement == AxisPlacement.Right && Shows(a)).ToList();
            bool horizontalShown = _horizontalAxis != null && Shows(_horizontalAxis);
            double leftWidth = left.Sum(a => a.Thickness());
            double rightWidth = right.Count == 0 ? 10 : right.Sum(a => a.Thickness());
            double bottomHeight = horizontalShown ? _horizontalAxis.Thickness() : 0;
            Rect plot = new Rect(leftWidth, 8, Math.Max(0, size.Width - leftWidth - rightWidth),
                Math.Max(0, size.Height - 8 - bottomHeight));
            PlotArea = plot;

            foreach (CartesianSeries series in _allSeries)
            {
                series.Arrange(plot);
            }
            double x = plot.Left;
            foreach (CartesianAxis axis in left)
            {
                x -= axis.Thickness();
                axis.Arrange(new Rect(x, plot.Top, axis.Thickness(), plot.Height));
            }
            x = plot.Right;
            foreach (CartesianAxis axis in right)
            {
                axis.Arrange(new Rect(x, plot.Top, axis.Thickness(), plot.Height));
                x += axis.Thickness();
            }
            if (horizontalShown)
            {
                _horizontalAxis.Arrange(new Rect(plot.Left, plot.Bottom, plot.Width, bottomHeight));
            }
        }
    }

    /// <summary>
    /// Pie chart: each of its pie series drawn as wedges over the whole chart.
    /// </summary>
    public class RadPieChart : RadChartBase
    {
        private readonly ObservableCollection<PieSeries> _series = new ObservableCollection<PieSeries>();

        public RadPieChart()
        {
            _series.CollectionChanged += (sender, e) => Refresh();
        }

        public ObservableCollection<PieSeries> Series
        {
            get { return _series; }
        }

        internal override void Prepare()
        {
            SetChildren(_series);
            foreach (PieSeries series in _series)
            {
                series.EnsureData();
            }
        }

        internal override void Place(Size size)
        {
            foreach (PieSeries series in _series)
            {
                series.Arrange(new Rect(size));
            }
        }
    }
}

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>
    /// Horizontal zoom and pan of the chart whose Behaviors hold it, through the chart's HorizontalZoomRangeStart and
    /// End: a left-button drag over the plot draws a zoom rectangle, and on release the chart shows only its span; a
    /// right-button drag pans the shown span; the mouse wheel zooms in (forward) and out around the pointer. The
    /// chart never shows beyond its axis's whole range, nor less than a thousandth of it. The chart keeps the mouse
    /// during a drag; its button events are left unhandled, for the chart's own handlers.
    /// </summary>
    public class ChartPanAndZoomBehavior : DependencyObject
    {
        private const double MinimumSpan = 0.001;
        private const double WheelNotchSpan = 0.8;
        private const double MinimumRectangleWidth = 4;

        private RadCartesianChart _chart;
        private MouseButton _button;
        private double _dragStartX;
        private ValueRange<double> _dragStartZoom;

        /// <summary>
        /// Drops the zoom rectangle being drawn, without zooming.
        /// </summary>
        public void CancelDragToZoom()
        {
            if (_chart != null && _button == MouseButton.Left)
            {
                EndDrag();
            }
        }

        /// <summary>
        /// A left press over the plot starts a zoom rectangle, a right press a pan.
        /// </summary>
        internal void OnMouseDown(RadCartesianChart chart, MouseButtonEventArgs e)
        {
            Point place = e.GetPosition(chart);
            if (_chart != null || !OverPlot(chart, place)
                || (e.ChangedButton != MouseButton.Left && e.ChangedButton != MouseButton.Right))
            {
                return;
            }
            _chart = chart;
            _button = e.ChangedButton;
            _dragStartX = place.X;
            _dragStartZoom = chart.ShownZoomRange;
            chart.CaptureMouse();
        }

        internal void OnMouseMove(RadCartesianChart chart, MouseEventArgs e)
        {
            if (chart != _chart)
            {
                return;
            }
            Rect plot = chart.PlotArea;
            double x = e.GetPosition(chart).X;
            if (_button == MouseButton.Left)
            {
                x = Math.Max(plot.Left, Math.Min(plot.Right, x));
                chart.ZoomRectangle = new Rect(new Point(_dragStartX, plot.Top), new Point(x, plot.Bottom));
            }
            else
            {
                double span = _dragStartZoom.Maximum - _dragStartZoom.Minimum;
                Show(chart, _dragStartZoom.Minimum - (x - _dragStartX) / plot.Width * span, span);
            }
        }

        /// <summary>
        /// Releasing the button that started the drag ends it; the chart then shows the zoom rectangle's span,
        /// unless it is only a few pixels wide.
        /// </summary>
        internal void OnMouseUp(RadCartesianChart chart, MouseButtonEventArgs e)
        {
            if (chart != _chart || e.ChangedButton != _button)
            {
                return;
            }
            Rect? rectangle = chart.ZoomRectangle;
            EndDrag();
            if (rectangle.HasValue && rectangle.Value.Width >= MinimumRectangleWidth)
            {
                Rect plot = chart.PlotArea;
                double span = _dragStartZoom.Maximum - _dragStartZoom.Minimum;
                Show(chart, _dragStartZoom.Minimum + (rectangle.Value.Left - plot.Left) / plot.Width * span,
                    rectangle.Value.Width / plot.Width * span);
            }
        }

        /// <summary>
        /// Each notch of the wheel over the plot shows 0.8 times the span (1.25 times backwards), the value under
        /// the pointer staying in place.
        /// </summary>
        internal void OnMouseWheel(RadCartesianChart chart, MouseWheelEventArgs e)
        {
            Point place = e.GetPosition(chart);
            if (_chart != null || !OverPlot(chart, place))
            {
                return;
            }
            Rect plot = chart.PlotArea;
            ValueRange<double> zoom = chart.ShownZoomRange;
            double span = zoom.Maximum - zoom.Minimum;
            double newSpan = Math.Min(1, Math.Max(MinimumSpan, span * Math.Pow(WheelNotchSpan, e.Delta / 120.0)));
            Show(chart, zoom.Minimum + (place.X - plot.Left) / plot.Width * (span - newSpan), newSpan);
            e.Handled = true;
        }

        internal void OnLostMouseCapture(RadCartesianChart chart)
        {
            if (chart == _chart)
            {
                EndDrag();
            }
        }

        private static bool OverPlot(RadCartesianChart chart, Point place)
        {
            return chart.PlotArea.Width > 0 && chart.PlotArea.Contains(place);
        }

        private void EndDrag()
        {
            RadCartesianChart chart = _chart;
            _chart = null;
            chart.ZoomRectangle = null;
            chart.ReleaseMouseCapture();
        }

        /// <summary>
        /// Shows the span from start (fractions of the axis's whole range), kept within the whole range.
        /// </summary>
        private static void Show(RadCartesianChart chart, double start, double span)
        {
            span = Math.Min(1, Math.Max(MinimumSpan, span));
            start = Math.Max(0, Math.Min(1 - span, start));
            chart.HorizontalZoomRangeStart = start;
            chart.HorizontalZoomRangeEnd = start + span;
        }
    }

    internal enum AxisPlacement
    {
        Left,
        Right,
        Bottom
    }

    /// <summary>
    /// An axis of a cartesian chart: a line with tick marks, labels and its Title, drawn beside the plot area in
    /// ElementBrush (else the inherited foreground). It takes mouse clicks over its whole area.
    /// </summary>
    public abstract class CartesianAxis : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(object), typeof(CartesianAxis), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnChanged));

        private AxisHorizontalLocation _horizontalLocation;
        private Brush _elementBrush;

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The side of the plot a vertical axis is drawn on.
        /// </summary>
        public AxisHorizontalLocation HorizontalLocation
        {
            get { return _horizontalLocation; }
            set { _horizontalLocation = value; Changed(); }
        }

        public Brush ElementBrush
        {
            get { return _elementBrush; }
            set { _elementBrush = value; Changed(); }
        }

        internal AxisPlacement Placement { get; set; }

        /// <summary>
        /// Where value or category number goes along the axis, 0 at its start and 1 at its end; NaN if nowhere.
        /// </summary>
        internal abstract double ToFraction(double value);

        /// <summary>
        /// The labelled ticks: their places (as ToFraction gives) and texts.
        /// </summary>
        internal abstract IEnumerable<KeyValuePair<double, string>> Ticks();

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CartesianAxis)d).Changed();
        }

        internal void Changed()
        {
            RadChartBase chart = VisualTreeHelper.GetParent(this) as RadChartBase;
            if (chart != null)
            {
                chart.Refresh();
            }
        }

        private bool HasTitle
        {
            get { return Title != null || BindingOperations.IsDataBound(this, TitleProperty); }
        }

        private FormattedText Text(string text)
        {
            Brush brush = ElementBrush ?? (Brush)GetValue(TextElement.ForegroundProperty) ?? Brushes.Black;
            Typeface typeface = new Typeface((FontFamily)GetValue(TextElement.FontFamilyProperty), FontStyles.Normal,
                FontWeights.Normal, FontStretches.Normal);
            return new FormattedText(text ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
                (double)GetValue(TextElement.FontSizeProperty), brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        /// <summary>
        /// The width of a vertical axis or the height of a horizontal one: labels, tick marks and title.
        /// </summary>
        internal double Thickness()
        {
            double title = HasTitle ? Text("X").Height + 4 : 0;
            if (Placement == AxisPlacement.Bottom)
            {
                return Text("0").Height + 8 + title;
            }
            double labels = Ticks().Select(t => Text(t.Value).Width).DefaultIfEmpty(0).Max();
            return labels + 10 + title;
        }

        protected override void OnRender(DrawingContext dc)
        {
            Size size = RenderSize;
            Brush brush = ElementBrush ?? (Brush)GetValue(TextElement.ForegroundProperty) ?? Brushes.Black;
            Pen pen = new Pen(brush, 1);
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(size));
            FormattedText title = Title == null ? null : Text(Title.ToString());
            switch (Placement)
            {
                case AxisPlacement.Bottom:
                    dc.DrawLine(pen, new Point(0, 0), new Point(size.Width, 0));
                    double labelHeight = 0;
                    foreach (KeyValuePair<double, string> tick in Ticks())
                    {
                        double x = tick.Key * size.Width;
                        FormattedText label = Text(tick.Value);
                        labelHeight = label.Height;
                        dc.DrawLine(pen, new Point(x, 0), new Point(x, 4));
                        dc.DrawText(label, new Point(x - label.Width / 2, 6));
                    }
                    if (title != null)
                    {
                        dc.DrawText(title, new Point((size.Width - title.Width) / 2, 8 + labelHeight));
                    }
                    break;
                default:
                    bool onLeft = Placement == AxisPlacement.Left;
                    double edge = onLeft ? size.Width : 0;
                    double direction = onLeft ? -1 : 1;
                    dc.DrawLine(pen, new Point(edge, 0), new Point(edge, size.Height));
                    foreach (KeyValuePair<double, string> tick in Ticks())
                    {
                        double y = (1 - tick.Key) * size.Height;
                        FormattedText label = Text(tick.Value);
                        dc.DrawLine(pen, new Point(edge, y), new Point(edge + 4 * direction, y));
                        dc.DrawText(label, new Point(onLeft ? edge - 6 - label.Width : edge + 6, y - label.Height / 2));
                    }
                    if (title != null)
                    {
                        // Read from bottom to top, at the outer side of the axis.
                        double x = onLeft ? 0 : size.Width - title.Height;
                        dc.PushTransform(new RotateTransform(-90, x, (size.Height + title.Width) / 2));
                        dc.DrawText(title, new Point(x, (size.Height + title.Width) / 2));
                        dc.Pop();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// A numeric axis. Minimum and Maximum (bindable) are -infinity and +infinity when that end is automatic: it then
    /// takes the data range of the series drawn on the axis, rounded out to a tick. ActualRange is the axis's whole
    /// range; ShownRange, the part of it drawn.
    /// </summary>
    public abstract class NumericalAxis : CartesianAxis
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(NumericalAxis), new PropertyMetadata(double.NegativeInfinity, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(NumericalAxis), new PropertyMetadata(double.PositiveInfinity, OnLimitChanged));

        private ValueRange<double>? _actualRange;

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// The whole range (unzoomed); before the axis is drawn, the set limits with an automatic end at 0.
        /// </summary>
        public ValueRange<double> ActualRange
        {
            get
            {
                if (_actualRange.HasValue)
                {
                    return _actualRange.Value;
                }
                double minimum = double.IsInfinity(Minimum) ? 0 : Minimum;
                double maximum = double.IsInfinity(Maximum) ? 0 : Maximum;
                return new ValueRange<double>(minimum, Math.Max(minimum, maximum));
            }
        }

        /// <summary>
        /// The part of ActualRange drawn, as fractions of it: the chart's zoom range on a horizontal axis, all of it
        /// on a vertical one.
        /// </summary>
        internal ValueRange<double> ZoomRange { get; set; } = new ValueRange<double>(0, 1);

        /// <summary>
        /// The range drawn: the zoom range's part of ActualRange.
        /// </summary>
        internal virtual ValueRange<double> ShownRange
        {
            get
            {
                ValueRange<double> range = ActualRange;
                double span = range.Maximum - range.Minimum;
                return new ValueRange<double>(range.Minimum + ZoomRange.Minimum * span,
                    range.Minimum + ZoomRange.Maximum * span);
            }
        }

        internal void SetRange(IEnumerable<double> values)
        {
            _actualRange = Fit(values.Where(IsValid).ToList());
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericalAxis)d).Changed();
        }

        internal virtual bool IsValid(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        internal abstract ValueRange<double> Fit(List<double> values);

        internal static double Step(double span)
        {
            double raw = span / 5;
            if (!(raw > 0) || double.IsInfinity(raw))
            {
                return 1;
            }
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double scaled = raw / magnitude;
            return (scaled < 1.5 ? 1 : scaled < 3 ? 2 : scaled < 7 ? 5 : 10) * magnitude;
        }

        internal static string Format(double value)
        {
            return value.ToString("G6", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// A linear numeric axis.
    /// </summary>
    public class LinearAxis : NumericalAxis
    {
        internal override ValueRange<double> Fit(List<double> values)
        {
            bool autoMinimum = double.IsInfinity(Minimum) || double.IsNaN(Minimum);
            bool autoMaximum = double.IsInfinity(Maximum) || double.IsNaN(Maximum);
            double low = autoMinimum ? (values.Count > 0 ? values.Min() : 0) : Minimum;
            double high = autoMaximum ? (values.Count > 0 ? values.Max() : 1) : Maximum;
            if (high <= low)
            {
                if (autoMinimum && autoMaximum)
                {
                    low -= 1;
                    high += 1;
                }
                else if (autoMinimum)
                {
                    low = high - 1;
                }
                else
                {
                    high = low + 1;
                }
            }
            double step = Step(high - low);
            return new ValueRange<double>(autoMinimum ? Math.Floor(low / step) * step : low,
                autoMaximum ? Math.Ceiling(high / step) * step : high);
        }

        internal override double ToFraction(double value)
        {
            ValueRange<double> range = ShownRange;
            return range.Maximum > range.Minimum ? (value - range.Minimum) / (range.Maximum - range.Minimum) : double.NaN;
        }

        internal override IEnumerable<KeyValuePair<double, string>> Ticks()
        {
            ValueRange<double> range = ShownRange;
            if (!(range.Maximum > range.Minimum))
            {
                yield break;
            }
            double step = Step(range.Maximum - range.Minimum);
            double first = Math.Ceiling(range.Minimum / step);
            for (int i = 0; i <= 20 && (first + i) * step <= range.Maximum + step * 1e-9; i++)
            {
                double tick = (first + i) * step;
                yield return new KeyValuePair<double, string>(ToFraction(tick), Format(tick));
            }
        }
    }

    /// <summary>
    /// A logarithmic numeric axis (base 10): automatic ends are whole decades; values of 0 and below are not drawn.
    /// </summary>
    public class LogarithmicAxis : NumericalAxis
    {
        internal override bool IsValid(double value)
        {
            return base.IsValid(value) && value > 0;
        }

        internal override ValueRange<double> Fit(List<double> values)
        {
            double low = Minimum > 0 && !double.IsInfinity(Minimum) ? Minimum
                : Math.Pow(10, Math.Floor(Math.Log10(values.Count > 0 ? values.Min() : 1)));
            double high = Maximum > 0 && !double.IsInfinity(Maximum) ? Maximum
                : Math.Pow(10, Math.Ceiling(Math.Log10(values.Count > 0 ? values.Max() : 10)));
            return new ValueRange<double>(low, high > low ? high : low * 10);
        }

        /// <summary>
        /// The zoom range's part of ActualRange, measured in decades.
        /// </summary>
        internal override ValueRange<double> ShownRange
        {
            get
            {
                ValueRange<double> range = ActualRange;
                double ratio = range.Maximum / range.Minimum;
                return new ValueRange<double>(range.Minimum * Math.Pow(ratio, ZoomRange.Minimum),
                    range.Minimum * Math.Pow(ratio, ZoomRange.Maximum));
            }
        }

        internal override double ToFraction(double value)
        {
            ValueRange<double> range = ShownRange;
            if (value <= 0 || range.Minimum <= 0 || !(range.Maximum > range.Minimum))
            {
                return double.NaN;
            }
            return Math.Log10(value / range.Minimum) / Math.Log10(range.Maximum / range.Minimum);
        }

        internal override IEnumerable<KeyValuePair<double, string>> Ticks()
        {
            ValueRange<double> range = ShownRange;
            if (range.Minimum <= 0 || !(range.Maximum > range.Minimum))
            {
                yield break;
            }
            for (double decade = Math.Ceiling(Math.Log10(range.Minimum) - 1e-9); decade <= Math.Log10(range.Maximum) + 1e-9; decade++)
            {
                double tick = Math.Pow(10, decade);
                yield return new KeyValuePair<double, string>(ToFraction(tick), Format(tick));
            }
        }
    }

    /// <summary>
    /// An axis of categories, in the order the bar series give them, each in an equal slot.
    /// </summary>
    public class CategoricalAxis : CartesianAxis
    {
        private List<object> _categories = new List<object>();

        internal IList<object> Categories
        {
            get { return _categories; }
        }

        internal void SetCategories(IEnumerable<object> categories)
        {
            _categories = categories.Where(c => c != null).Distinct().ToList();
        }

        /// <summary>
        /// The middle of the category's slot, for the category's number.
        /// </summary>
        internal override double ToFraction(double value)
        {
            return _categories.Count == 0 ? double.NaN : (value + 0.5) / _categories.Count;
        }

        internal override IEnumerable<KeyValuePair<double, string>> Ticks()
        {
            return _categories.Select((category, i) => new KeyValuePair<double, string>(ToFraction(i), category.ToString()));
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

    /// <summary>
    /// How bar series of one chart share a category: None draws each from 0, Stack puts each on the previous one.
    /// </summary>
    public enum ChartSeriesCombineMode
    {
        None,
        Stack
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
