/*
 * Builds the monitoring mode dialog with its own view model as the binding source. It hands that
 * view model the window so the OK and Cancel commands can close it, and it commits spinner text
 * when Enter is pressed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCTools.ViewModels;
using MCTools.Models.Scope.Enums;
using Microsoft.Practices.Prism.Commands;
using Telerik.Windows.Controls;

namespace MCTools.Views
{
    /// <summary>
    /// Interaction logic for ConfigureMonitoringModeWindow.xaml
    /// </summary>
    public partial class ConfigureMonitoringModeWindow : RadWindow
    {
        private ConfigureMonitoringModeViewModel _viewModel;

        public ConfigureMonitoringModeWindow()
        {
            this.InitializeComponent();

            _viewModel = new ConfigureMonitoringModeViewModel();
            _viewModel.Window = this;

            this.DataContext = _viewModel;

            // Gives Cancel the initial logical focus within the window.
            System.Windows.Input.FocusManager.SetFocusedElement(this, CancelButton);
        }

        /// <summary>
        /// Event to handle the nummeric up & downs, when Enter is pressed.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    // An empty spinner becomes null; otherwise the text is parsed as a double, so
                    // typing 250 then Enter sets Value to 250 and the TwoWay binding passes it on
                    // at once.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value =
                            Convert.ToDouble((sender as RadNumericUpDown).ContentText);
                    }

                    var numeric = (RadNumericUpDown)sender;

                    var textbox = numeric.ChildrenOfType<TextBox>().FirstOrDefault();
                    // Selecting all lets the next keystrokes replace the committed number.
                    textbox.SelectAll();

                    e.Handled = true;
                }
            }
            catch (Exception)
            {

            }

        }

    }
}
