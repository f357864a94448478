/*
 * Code-behind for the scope window: it creates a ScopeWindowViewModel, gives it the window and the
 * docking control, then passes the four chart toggle buttons to InitCharts. Handlers turn toggle
 * activation, chart configuration, channel add and remove and mode clicks into view-model
 * commands, with each ChartSelection pairing the toggle's checked state and its Tag as the chart
 * number. Pinning or unpinning one pane is widened to its whole pane group, and two counters stop
 * the resulting events from repeating the action.
 */
using System;
using System.Linq;
using Telerik.Windows.Controls;
using System.Windows.Threading;
using MCManager.Models;
using MCManager.Views;
using MCTools.Models;
using MCTools.Models.Scope.Enums;
using Telerik.Windows.Controls.Docking;

namespace MCTools.Views
{
    /// <summary>
    /// Interaction logic for ScopeWindow.xaml
    /// </summary>
    public partial class ScopeWindow : RadWindow
    {
        private ViewModels.ScopeWindowViewModel _vm;
        /// <summary>
        /// At most one of count_unpin and count_pin is nonzero, since each handler resets the
        /// other, so only the first pin or unpin after a change of direction acts.
        /// </summary>
        private int count_unpin;
        private int count_pin;

        public ScopeWindow()
        {
            InitializeComponent();
            this.IconTemplate = this.Resources["WindowIconTemplate"] as System.Windows.DataTemplate;
            if (this.Parent is System.Windows.Window)
            {
                var TempWindow = this.Parent as System.Windows.Window;
                TempWindow.ShowInTaskbar = true;
                TempWindow.Title = this.Header.ToString();

            }
            _vm = new ViewModels.ScopeWindowViewModel();
            _vm.Window = this;
            _vm.Dock = this.ScopeDocking;
            this.DataContext = _vm;
            ChannelsGrid.BeginInsert();

            count_unpin = 0;
            count_pin = 0;
            _vm.InitCharts(Chart1Switch, Chart2Switch, Chart3Switch, Chart4Switch);
        }

        public void SendCommand(string command)
        {
            _vm.executeCommand(command);
        }

        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            base.OnPreviewClosed(args);
            _vm.OnWindowClosed();
        }

        private void Docking_Unpin(object sender, StateChangeEventArgs e)
        {
            // Example: the user unpins a pane, count_unpin goes from 0 to 1 and the queued
            // UnpinAllPanes raises Unpin for the other panes, which see 1 and do nothing; the next
            // Pin sets it back to 0.
            if (count_unpin == 0)
            {
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    e.Panes.FirstOrDefault().PaneGroup.UnpinAllPanes();
                }));

                count_unpin++;
                count_pin = 0;
            }
        }

        private void Docking_Pin(object sender, StateChangeEventArgs e)
        {
            if (count_pin == 0)
            {
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    // Also reselects the pane that was pinned so it stays the visible tab of its
                    // group.
                    e.Panes.FirstOrDefault().PaneGroup.PinAllPanes();
                    e.Panes.FirstOrDefault().PaneGroup.SelectedItem = e.Panes.FirstOrDefault();
                }));

                count_pin++;
                count_unpin = 0;
            }
        }

        private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A left double-click on this image closes the window.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left && e.ClickCount == 2)
            {
                this.Close();
            }
        }

        private void ScopeModeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _vm.ConfigureScopeModeCommand.Execute(null);
        }

        private void ScopeChartsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (sender is RadButton)
                {
                    RadButton theButton = (RadButton)sender;
                    // IsChecked.Value throws when the toggle has no checked state; the catch then
                    // shows the error and no command runs.
                    RadToggleButton toggle = theButton.ParentOfType<RadToggleButton>();
                    ViewModels.ChartSelection selection = new ViewModels.ChartSelection{ IsActive = toggle.IsChecked.Value, ChartNumber = (string)toggle.Tag };
                    _vm.NewChartCommand.Execute(selection);
                    _vm.ConfigureChartCommand.Execute(selection);
                }
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        private void View_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                // PreviewKeyDown tunnels from the window, so F1 and F12 reach the shared
                // documentation and panic actions whichever control has focus.
                MCMenu.Instance.OnDocumentation(null);
            }
            else if (e.Key == System.Windows.Input.Key.F12)
            {
                Toolbar.Instance.OnPanic(null);
            }
        }

        private void AddChannel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both group changes are queued on the Dispatcher, so AddChannelCommand runs before
            // the pin, and the unpin is queued after it; an unpinned pane therefore ends up
            // unpinned again.
            var pinThePane = ChannelsPane.IsPinned;
            if (!pinThePane)
            {
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    ChannelsPane.PaneGroup.PinAllPanes();
                }));
            }
            _vm.AddChannelCommand.Execute(null);
            if (!pinThePane)
            {
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    ChannelsPane.PaneGroup.UnpinAllPanes();
                }));
            }
        }

        private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _vm.UpdateAllSelected();
        }

        private void RemoveChannelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var theButton = (RadButton)sender;
            // The button's Tag must hold its row's IScopeChannel, or the cast throws.
            var theChannel = (IScopeChannel)theButton.Tag;
            _vm.OnDeleteChannel(theChannel);
        }

        private void RadToggleButton_Activate(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            try
            {
                RadToggleButton selectedChart = sender as RadToggleButton;
                // Builds the same selection as the configure button but only runs NewChartCommand.
                ViewModels.ChartSelection selection = new ViewModels.ChartSelection { IsActive = selectedChart.IsChecked.Value, ChartNumber = (string)selectedChart.Tag};
                _vm.NewChartCommand.Execute(selection);
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

    }
}
