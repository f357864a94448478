/*
 * Hosts the sine/cosine calibration window: it creates its view model, gives it a reference to the
 * window and focuses Cancel. Numeric boxes commit typed text on Enter. Closing is refused while
 * the view model has its buttons disabled; otherwise the view model saves first. Chart mouse
 * handlers let a right click or Escape cancel a drag-to-zoom and set the cursor while the right
 * button is held.
 */
using CONTLIB;
using MCManager.Models;
using MCManager.Views;
using MCSettings.Models;
using MCSettings.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;

namespace MCSettings.Views
{
    public partial class CalibrateSinCosWindow : RadWindow
    {
        private CalibrateSinCosWindowViewModel _vm;

        public CalibrateSinCosWindow()
        {
            InitializeComponent();
            HideMaximizeButton = true;
            HideMinimizeButton = true;
            _vm = new CalibrateSinCosWindowViewModel();
            DataContext = _vm;
            _vm.Window = this;
            FocusManager.SetFocusedElement(this, CancelButton);
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // On Enter, empty text sets the value to null and other text is parsed through
                // DataTransformer; the whole text is then reselected and the key marked handled.
                // Any exception, such as a sender that is not a RadNumericUpDown or no inner
                // TextBox, is swallowed and the key stays unhandled.
                if (e.Key == Key.Return)
                {
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        DataTransformer dt = new DataTransformer();
                        (sender as RadNumericUpDown).Value = dt.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    // Remove text selection
                    RadNumericUpDown box = (RadNumericUpDown) sender;
                    TextBox textBox = box.ChildrenOfType<TextBox>().FirstOrDefault();
                    textBox.SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception) { }
        }


        protected override void OnPreviewClosed(Telerik.Windows.Controls.WindowPreviewClosedEventArgs args)
        {
            // While the view model reports its buttons disabled, closing is cancelled; otherwise
            // OnClose runs before the base handling.
            if (! _vm.ButtonsEnabled)
            {
                args.Cancel = true;
            }
            else
            {
                _vm.OnClose();
            }
            base.OnPreviewClosed(args);
        }


        private void ChannelsChart_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            panAndZoomBehavior.CancelDragToZoom();
        }

        private void ChannelsChart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The window's KeyDown is hooked only between mouse down and mouse up on the chart, so
            // Escape cancels drag-to-zoom only during a press.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.KeyDown -= Window_KeyDown;
                window.KeyDown += Window_KeyDown;
            }

            // A hand cursor is forced while the right button is held; it is cleared on release or
            // when the pointer leaves the chart.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void ChannelsChart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.KeyDown -= Window_KeyDown;
            }

            if (e.RightButton == MouseButtonState.Released)
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                panAndZoomBehavior.CancelDragToZoom();
            }
        }

        private void ChannelsChart_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
    }
}
