/*
 * Dialog for the polling-mode settings that binds to a new view model, gives that view model a
 * reference to this window, and starts with focus on the Cancel button. In the numeric fields,
 * Return commits the typed text at once and selects it for retyping.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using MCTools.ViewModels;
using MCTools.Views;

namespace MCTools.Views
{
    public partial class ConfigurePollingModeWindow : RadWindow
    {

        private ConfigurePollingModeViewModel _viewModel;

        public ConfigurePollingModeWindow()
        {
            this.InitializeComponent();
            _viewModel = new ConfigurePollingModeViewModel();
            _viewModel.Window = this;
            this.DataContext = _viewModel;

            FocusManager.SetFocusedElement(this, CancelButton);
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = Convert.ToDouble((sender as RadNumericUpDown).ContentText);
                    }
                    
                    RadNumericUpDown nud = (RadNumericUpDown)sender;
                    // The text box inside the numeric control is found by searching its children;
                    // selecting all of it means the next keystroke replaces the number.
                    TextBox tb = nud.ChildrenOfType<TextBox>().FirstOrDefault();
                    tb.SelectAll();
                    
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
