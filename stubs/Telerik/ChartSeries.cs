// Stands in for Telerik UI for WPF (chart series, series provider and data point bindings); this is not Telerik's code.
// Written from the callers: each series reads its items' values by property name and draws them plainly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Charting;

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>
    /// Chart series here read each item of their ItemsSource into ChartDataPoint values through
    /// PropertyNameDataPointBinding, which looks the property up by reflection and caches it per
    /// item type, and they keep those points until a change marks them dirty and EnsureData reads
    /// them all again. Collection and item change events, moved onto the dispatcher when raised on
    /// another thread, either read items added at the end alone or mark the data dirty, and then
    /// ask the parent RadChartBase to refresh. Scatter and bar series place their values as
    /// fractions of the axes the chart assigns them and scale these to their render size, while a
    /// pie series divides 360 degrees by each positive value's share of the total.
    /// ScatterSeriesDescriptor builds a scatter series for one item of a ChartSeriesProvider, with
    /// that item as its DataContext.
    /// </summary>
    internal struct ChartDataPoint
    {
        public double X;
        public double Y;
        public object Category;
    }

    /// <summary>
    /// A series: the values it reads from the items of its ItemsSource, read again when the collection or an item
    /// changes (from any thread; the chart is redrawn on its own).
    /// </summary>
    public abstract class ChartSeries : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(ChartSeries), new PropertyMetadata(null, OnItemsSourceChanged));

        internal readonly List<ChartDataPoint> Points = new List<ChartDataPoint>();
        private readonly HashSet<INotifyPropertyChanged> _observedItems = new HashSet<INotifyPropertyChanged>();
        private int _readCount;
        private bool _dirty = true;

        protected ChartSeries()
        {
            ClipToBounds = true;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// The brush of a series that sets none, given by its chart.
        /// </summary>
        internal Brush DefaultBrush { get; set; }

        /// <summary>
        /// Reads the item's values; false for an item this series doesn't draw (a value is null or not a number).
        /// </summary>
        internal abstract bool TryRead(object item, out ChartDataPoint point);

        internal void EnsureData()
        {
            if (!_dirty)
            {
                return;
            }
            Points.Clear();
            _readCount = 0;
            IEnumerable source = ItemsSource;
            if (source != null)
            {
                foreach (object item in source)
                {
                    Read(item);
                }
            }
            _dirty = false;
        }

        private void Read(object item)
        {
            ChartDataPoint point;
            if (TryRead(item, out point))
            {
                Points.Add(point);
            }
            _readCount++;
        }

        internal void Changed()
        {
            RadChartBase chart = VisualTreeHelper.GetParent(this) as RadChartBase;
            if (chart != null)
            {
                chart.Refresh();
            }
        }

        internal void DataChanged()
        {
            _dirty = true;
            Changed();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
            {
                Changed();
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChartSeries series = (ChartSeries)d;
            INotifyCollectionChanged old = e.OldValue as INotifyCollectionChanged;
            if (old != null)
            {
                old.CollectionChanged -= series.OnCollectionChanged;
            }
            INotifyCollectionChanged current = e.NewValue as INotifyCollectionChanged;
            if (current != null)
            {
                current.CollectionChanged += series.OnCollectionChanged;
            }
            series.Reload();
        }

        private void Reload()
        {
            foreach (INotifyPropertyChanged item in _observedItems)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
            _observedItems.Clear();
            Observe(ItemsSource);
            DataChanged();
        }

        private void Observe(IEnumerable items)
        {
            if (items == null)
            {
                return;
            }
            foreach (INotifyPropertyChanged item in items.OfType<INotifyPropertyChanged>())
            {
                if (_observedItems.Add(item))
                {
                    item.PropertyChanged += OnItemPropertyChanged;
                }
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(Reload));
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Reset || sender != ItemsSource)
            {
                Reload();
                return;
            }
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems.OfType<INotifyPropertyChanged>())
                {
                    if (_observedItems.Remove(item))
                    {
                        item.PropertyChanged -= OnItemPropertyChanged;
                    }
                }
            }
            Observe(e.NewItems);
            if (e.Action == NotifyCollectionChangedAction.Add && !_dirty && e.NewStartingIndex == _readCount)
            {
                // Items added at the end are read alone.
                foreach (object item in e.NewItems)
                {
                    Read(item);
                }
                Changed();
            }
            else
            {
                DataChanged();
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(DataChanged));
                return;
            }
            DataChanged();
        }
    }

    /// <summary>
    /// A series drawn on a horizontal and a vertical axis: its own VerticalAxis, else the chart's.
    /// </summary>
    public abstract class CartesianSeries : ChartSeries
    {
        public static readonly DependencyProperty VerticalAxisProperty = DependencyProperty.Register(
            "VerticalAxis", typeof(CartesianAxis), typeof(CartesianSeries), new PropertyMetadata(null, OnVerticalAxisChanged));

        public CartesianAxis VerticalAxis
        {
            get { return (CartesianAxis)GetValue(VerticalAxisProperty); }
            set { SetValue(VerticalAxisProperty, value); }
        }

        /// <summary>
        /// The axes the chart draws this series on.
        /// </summary>
        internal CartesianAxis PlotHorizontalAxis { get; set; }

        internal CartesianAxis PlotVerticalAxis { get; set; }

        /// <summary>
        /// The values the vertical axis's range must hold.
        /// </summary>
        internal abstract IEnumerable<double> RangeValues();

        private static void OnVerticalAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CartesianSeries)d).Changed();
        }
    }

    /// <summary>
    /// Points at (X, Y), drawn as dots in Stroke.
    /// </summary>
    public class ScatterPointSeries : CartesianSeries
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Brush), typeof(ScatterPointSeries), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private PropertyNameDataPointBinding _xValueBinding;
        private PropertyNameDataPointBinding _yValueBinding;

        public PropertyNameDataPointBinding XValueBinding
        {
            get { return _xValueBinding; }
            set { _xValueBinding = value; DataChanged(); }
        }

        public PropertyNameDataPointBinding YValueBinding
        {
            get { return _yValueBinding; }
            set { _yValueBinding = value; DataChanged(); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        internal Brush ActualStroke
        {
            get { return Stroke ?? DefaultBrush ?? Brushes.Black; }
        }

        internal override bool TryRead(object item, out ChartDataPoint point)
        {
            point = new ChartDataPoint();
            return XValueBinding != null && YValueBinding != null
                && XValueBinding.TryGetDouble(item, out point.X) && YValueBinding.TryGetDouble(item, out point.Y);
        }

        internal override IEnumerable<double> RangeValues()
        {
            return Points.Select(p => p.Y);
        }

        /// <summary>
        /// The points' places in this series' area, those the axes can place.
        /// </summary>
        internal List<Point> PlotPoints()
        {
            List<Point> places = new List<Point>();
            if (PlotHorizontalAxis == null || PlotVerticalAxis == null)
            {
                return places;
            }
            foreach (ChartDataPoint point in Points)
            {
                double x = PlotHorizontalAxis.ToFraction(point.X);
                double y = PlotVerticalAxis.ToFraction(point.Y);
                if (!double.IsNaN(x) && !double.IsNaN(y))
                {
                    places.Add(new Point(x * RenderSize.Width, (1 - y) * RenderSize.Height));
                }
            }
            return places;
        }

        protected override void OnRender(DrawingContext dc)
        {
            Brush brush = ActualStroke;
            foreach (Point place in PlotPoints())
            {
                dc.DrawEllipse(brush, null, place, 2, 2);
            }
        }
    }

    /// <summary>
    /// Points at (X, Y) joined in their order by a line in Stroke.
    /// </summary>
    public class ScatterLineSeries : ScatterPointSeries
    {
        protected override void OnRender(DrawingContext dc)
        {
            List<Point> places = PlotPoints();
            if (places.Count < 2)
            {
                return;
            }
            StreamGeometry line = new StreamGeometry();
            using (StreamGeometryContext context = line.Open())
            {
                context.BeginFigure(places[0], false, false);
                context.PolyLineTo(places.Skip(1).ToList(), true, false);
            }
            line.Freeze();
            dc.DrawGeometry(null, new Pen(ActualStroke, 1.5), line);
        }
    }

    /// <summary>
    /// A bar per item, in its category's slot of a categorical horizontal axis, from 0 (or, stacked, from the
    /// previous stacked series' bar) to its value.
    /// </summary>
    public class BarSeries : CartesianSeries
    {
        internal readonly List<double> Bases = new List<double>();
        private PropertyNameDataPointBinding _categoryBinding;
        private PropertyNameDataPointBinding _valueBinding;
        private ChartSeriesCombineMode _combineMode;

        public PropertyNameDataPointBinding CategoryBinding
        {
            get { return _categoryBinding; }
            set { _categoryBinding = value; DataChanged(); }
        }

        public PropertyNameDataPointBinding ValueBinding
        {
            get { return _valueBinding; }
            set { _valueBinding = value; DataChanged(); }
        }

        public ChartSeriesCombineMode CombineMode
        {
            get { return _combineMode; }
            set { _combineMode = value; Changed(); }
        }

        internal override bool TryRead(object item, out ChartDataPoint point)
        {
            point = new ChartDataPoint();
            if (CategoryBinding == null || ValueBinding == null)
            {
                return false;
            }
            point.Category = CategoryBinding.GetValue(item);
            return point.Category != null && ValueBinding.TryGetDouble(item, out point.Y);
        }

        internal override IEnumerable<double> RangeValues()
        {
            for (int i = 0; i < Points.Count && i < Bases.Count; i++)
            {
                yield return Bases[i];
                yield return Bases[i] + Points[i].Y;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            CategoricalAxis categories = PlotHorizontalAxis as CategoricalAxis;
            if (categories == null || PlotVerticalAxis == null || categories.Categories.Count == 0)
            {
                return;
            }
            Size size = RenderSize;
            double slot = size.Width / categories.Categories.Count;
            for (int i = 0; i < Points.Count && i < Bases.Count; i++)
            {
                int index = categories.Categories.IndexOf(Points[i].Category);
                double from = PlotVerticalAxis.ToFraction(Bases[i]);
                double to = PlotVerticalAxis.ToFraction(Bases[i] + Points[i].Y);
                if (index < 0 || double.IsNaN(from) || double.IsNaN(to))
                {
                    continue;
                }
                double top = (1 - Math.Max(from, to)) * size.Height;
                double bottom = (1 - Math.Min(from, to)) * size.Height;
                dc.DrawRectangle(DefaultBrush ?? Brushes.Black, null, new Rect(slot * (index + 0.2), top, slot * 0.6, bottom - top));
            }
        }
    }

    /// <summary>
    /// A wedge per item, its share of the items' total value, clockwise from the top; the wedges take the palette's
    /// colours in turn. Values of 0 and below get no wedge.
    /// </summary>
    public class PieSeries : ChartSeries
    {
        private PropertyNameDataPointBinding _valueBinding;

        public PropertyNameDataPointBinding ValueBinding
        {
            get { return _valueBinding; }
            set { _valueBinding = value; DataChanged(); }
        }

        internal override bool TryRead(object item, out ChartDataPoint point)
        {
            point = new ChartDataPoint();
            return ValueBinding != null && ValueBinding.TryGetDouble(item, out point.Y);
        }

        protected override void OnRender(DrawingContext dc)
        {
            double total = Points.Where(p => p.Y > 0).Sum(p => p.Y);
            Size size = RenderSize;
            double radius = Math.Min(size.Width, size.Height) / 2 - 4;
            if (total <= 0 || radius <= 0)
            {
                return;
            }
            Point center = new Point(size.Width / 2, size.Height / 2);
            double angle = 0;
            for (int i = 0; i < Points.Count; i++)
            {
                double sweep = Points[i].Y > 0 ? Points[i].Y / total * 360 : 0;
                if (sweep <= 0)
                {
                    continue;
                }
                Brush brush = RadChartBase.PaletteBrush(i);
                if (sweep >= 359.99)
                {
                    dc.DrawEllipse(brush, null, center, radius, radius);
                }
                else
                {
                    PathFigure wedge = new PathFigure { StartPoint = center, IsClosed = true };
                    wedge.Segments.Add(new LineSegment(OnCircle(center, radius, angle), false));
                    wedge.Segments.Add(new ArcSegment(OnCircle(center, radius, angle + sweep), new Size(radius, radius), 0,
                        sweep > 180, SweepDirection.Clockwise, false));
                    PathGeometry geometry = new PathGeometry(new[] { wedge });
                    geometry.Freeze();
                    dc.DrawGeometry(brush, null, geometry);
                }
                angle += sweep;
            }
        }

        private static Point OnCircle(Point center, double radius, double degreesFromTop)
        {
            double radians = degreesFromTop * Math.PI / 180;
            return new Point(center.X + radius * Math.Sin(radians), center.Y - radius * Math.Cos(radians));
        }
    }

    /// <summary>
    /// Makes a chart's series from a collection: one series per item of Source, by the first of SeriesDescriptors.
    /// A Freezable, so that its Source binds to the chart's DataContext.
    /// </summary>
    public class ChartSeriesProvider : Freezable
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(IEnumerable), typeof(ChartSeriesProvider), new PropertyMetadata(null, OnSourceChanged));

        private readonly Collection<ScatterSeriesDescriptor> _seriesDescriptors = new Collection<ScatterSeriesDescriptor>();

        public IEnumerable Source
        {
            get { return (IEnumerable)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Collection<ScatterSeriesDescriptor> SeriesDescriptors
        {
            get { return _seriesDescriptors; }
        }

        internal event EventHandler SourceChanged;

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EventHandler handler = ((ChartSeriesProvider)d).SourceChanged;
            if (handler != null)
            {
                handler(d, EventArgs.Empty);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new ChartSeriesProvider();
        }
    }

    /// <summary>
    /// Describes the scatter series made for an item: its points are the collection at ItemsSourcePath of the
    /// item, their X and Y the properties XValuePath and YValuePath. The series is of the Style's TargetType (a
    /// ScatterLineSeries for lines; ScatterPointSeries otherwise) and its DataContext is the item, for the Style's
    /// bindings.
    /// </summary>
    public class ScatterSeriesDescriptor
    {
        public string ItemsSourcePath { get; set; }

        public string XValuePath { get; set; }

        public string YValuePath { get; set; }

        public Style Style { get; set; }

        internal ScatterPointSeries CreateSeries(object item)
        {
            Type type = Style != null && typeof(ScatterPointSeries).IsAssignableFrom(Style.TargetType)
                ? Style.TargetType : typeof(ScatterPointSeries);
            ScatterPointSeries series = (ScatterPointSeries)Activator.CreateInstance(type);
            series.DataContext = item;
            if (!string.IsNullOrEmpty(ItemsSourcePath))
            {
                series.SetBinding(ChartSeries.ItemsSourceProperty, new Binding(ItemsSourcePath));
            }
            series.XValueBinding = new PropertyNameDataPointBinding(XValuePath);
            series.YValueBinding = new PropertyNameDataPointBinding(YValuePath);
            series.Style = Style;
            return series;
        }
    }

    /// <summary>
    /// Reads a value of a data item by property name (XValueBinding="Time" in XAML).
    /// </summary>
    [TypeConverter(typeof(PropertyNameDataPointBindingConverter))]
    public class PropertyNameDataPointBinding
    {
        private Type _itemType;
        private PropertyInfo _property;

        public PropertyNameDataPointBinding()
        {
        }

        public PropertyNameDataPointBinding(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }

        internal object GetValue(object item)
        {
            if (item == null || string.IsNullOrEmpty(PropertyName))
            {
                return null;
            }
            if (item.GetType() != _itemType)
            {
                _itemType = item.GetType();
                _property = _itemType.GetProperty(PropertyName);
            }
            return _property == null ? null : _property.GetValue(item, null);
        }

        /// <summary>
        /// The value as a number; false when it is null or not a finite number.
        /// </summary>
        internal bool TryGetDouble(object item, out double value)
        {
            value = 0;
            object raw = GetValue(item);
            if (raw == null)
            {
                return false;
            }
            try
            {
                value = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return false;
            }
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }

    /// <summary>
    /// Makes a PropertyNameDataPointBinding from the property name written in XAML.
    /// </summary>
    public class PropertyNameDataPointBindingConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string name = value as string;
            return name != null ? new PropertyNameDataPointBinding(name) : base.ConvertFrom(context, culture, value);
        }
    }
}
