/*
 * Hosts a chart whose view model is built from the chart name, the XAML vertical axis and two
 * commands passed in by the caller. The code-behind handles mouse interaction: it shows a hand
 * cursor while the right button drives zoom, lets Escape cancel a drag-zoom while a button is
 * down, and opens the axis setup window when an axis is clicked. The chart's zoom is the view
 * model's selection, which the scope shares between its charts.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls;

using MCTools.Models;
using MCTools.ViewModels;

namespace MCTools.Views
{
    public partial class ChartView : UserControl
    {
        private ChartViewModel _vm;

        public ChartView(string sChartName, ICommand addDelegateCommand, ICommand callDelegateCommand)
        {
            this.InitializeComponent();

            // The view model receives verticalLinearAxis, a named XAML element that is only
            // assigned inside InitializeComponent, so that call must come first or a null axis is
            // passed.
            _vm = new ChartViewModel(sChartName, this.verticalLinearAxis, addDelegateCommand, callDelegateCommand);
            this.Loaded += (s, e) => _vm.Window = this.ParentOfType<RadWindow>();

            this.DataContext = _vm;

            // The chart's horizontal zoom range is the view model's selection in seconds, as fractions of the
            // axis's range MinX to MaxX, both ways: a zoom or pan here sets the selection, which the view model
            // shares with the other charts, and a selection from them is shown here. A selection whose end is not
            // after its start shows the whole range.
            SelectionConverter selectionConverter = new SelectionConverter(_vm);
            this.channelsChart.SetBinding(RadCartesianChart.HorizontalZoomRangeStartProperty,
                new Binding("SelectionStart") { Mode = BindingMode.TwoWay, Converter = selectionConverter });
            this.channelsChart.SetBinding(RadCartesianChart.HorizontalZoomRangeEndProperty,
                new Binding("SelectionEnd") { Mode = BindingMode.TwoWay, Converter = selectionConverter });
            _vm.PropertyChanged += ChartViewModel_PropertyChanged;

            // This is a static setting on ChartUtilities, so each new chart sets it for every
            // chart in the process, not just this one.
            ChartUtilities.HidesAnnotationsOnMouseLeave = true;
        }

        // This is to avoid the pan and zoom rectangle to be rendered when the chart is used as a delegate chart.
        private void ChannelsChart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.panAndZoomBehavior.CancelDragToZoom();
        }
        // This allow displays a Hand cursor while the chart zoom/unzoom is actioned with the right key pressed
        private void ChannelsChart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window mainWindow = Window.GetWindow(this);
            if (mainWindow != null)
            {
                // The Escape handler lives only between MouseDown and MouseUp, so Escape cancels a
                // zoom only while a button is held; each down drops any earlier subscription before
                // adding one, so a release outside the chart never leaves more than one.
                mainWindow.KeyDown -= Window_KeyDown;
                mainWindow.KeyDown += Window_KeyDown;
            }

            if (e.RightButton == MouseButtonState.Pressed)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }
        private void ChannelsChart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Window mainWindow = Window.GetWindow(this);
            if (mainWindow != null)
            {
                mainWindow.KeyDown -= Window_KeyDown;
            }

            if (e.RightButton == MouseButtonState.Released)
            {
                Mouse.OverrideCursor = null;    // Reset the cursor
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.panAndZoomBehavior.CancelDragToZoom();    // Cancel the zoom out
            }
        }
        private void ChannelsChart_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;    // Reset the cursor
        }

        // A new axis range: the selection is shown again in the fractions of the new range.
        private void ChartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MinX" || e.PropertyName == "MaxX")
            {
                BindingOperations.GetBindingExpression(this.channelsChart,
                    RadCartesianChart.HorizontalZoomRangeStartProperty).UpdateTarget();
                BindingOperations.GetBindingExpression(this.channelsChart,
                    RadCartesianChart.HorizontalZoomRangeEndProperty).UpdateTarget();
            }
        }

        private void LinearAxis_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose sender is a LinearAxis open the axis dialog; the same handler
            // ignores any other sender.
            if (sender is Telerik.Windows.Controls.ChartView.LinearAxis)
            {
                _vm.ShowAxisConfigureWindow();
            }
        }

        /// <summary>
        /// A time of the selection, in seconds, to a fraction of the horizontal axis's range MinX to MaxX, and back.
        /// </summary>
        private class SelectionConverter : IValueConverter
        {
            private ChartViewModel _vm;

            public SelectionConverter(ChartViewModel vm)
            {
                _vm = vm;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return ((double)value - (double)_vm.MinX) / (double)(_vm.MaxX - _vm.MinX);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (double)_vm.MinX + (double)value * (double)(_vm.MaxX - _vm.MinX);
            }
        }
    }
}
