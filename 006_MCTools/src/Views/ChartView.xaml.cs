/*
 * Hosts a chart whose view model is built from the chart name, the XAML vertical axis and two
 * commands passed in by the caller. The code-behind handles mouse interaction: it shows a hand
 * cursor while the right button drives zoom, lets Escape cancel a drag-zoom while a button is
 * down, and opens the axis setup window when an axis is clicked.
 */
using System.Windows;
using System.Windows.Controls;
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
            _vm.Window = this.ParentOfType<RadWindow>();

            this.DataContext = _vm;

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
                // zoom only while a button is held; each down adds one subscription and each up
                // removes one, so the two must pair.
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

        private void LinearAxis_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose sender is a LinearAxis open the axis dialog; the same handler
            // ignores any other sender.
            if (sender is Telerik.Windows.Controls.ChartView.LinearAxis)
            {
                _vm.ShowAxisConfigureWindow();
            }
        }
    }
}
