/*
 * Code-behind for the I/O settings screen. The constructor restores the open or closed state of
 * four expanders from ConfigurationManager, then binds a new IOSettingsViewModel as DataContext.
 * The event handlers forward combo box, radio button and analog value changes to that view model.
 * Once the view is loaded, expanding or collapsing any expander writes all four states back and
 * saves the configuration. Pressing Enter in a numeric box commits its typed text as the value.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MCSettings.ViewModels;
using Telerik.Windows.Controls;
using MCManager.Models;

namespace MCSettings.Views
{
    public partial class IOSettingsView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Created in the constructor and used by every handler below that refreshes values or
        /// colors.
        /// </summary>
        private IOSettingsViewModel _vm = null;

        public IOSettingsView()
        {
            // InitializeComponent creates the named expanders, so it must run before their states
            // are read. A null stored value converts to false, leaving that expander collapsed.
            this.InitializeComponent();
            //==================================|| INICIALIZAMOS EL ESTADO DE LAS EXPANDER SEGÚN LA CONFIGURACIÓN ||==========================================
            analogInputExpander.IsExpanded = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AnalogInputExpanderExpandedState"));
            analogOutputExpander.IsExpanded = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("AnalogOutputExpanderExpandedState"));
            digitalInputExpander.IsExpanded = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("DigitalInputExpanderExpandedState"));
            digitalOutputExpander.IsExpanded = Convert.ToBoolean(ConfigurationManager.Instance.GetValue("DigitalOutputExpanderExpandedState"));
            //===============================================================================================================================================

            _vm = new IOSettingsViewModel();
            this.DataContext = _vm;
           
	}

        // Very ugly --> Le digo que para cada tecla hecha un comprobación 
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter is intercepted, and other keys reach the control unchanged. Empty
                // text clears the value to null; otherwise DataTransformer converts the text to a
                // double and assigns it, which commits the entry without leaving the field.
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        DataTransformer dataTransformer = new DataTransformer();
                        (sender as RadNumericUpDown).Value = dataTransformer.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    // Para que se seleccione tooodo el texo del numeric
                    RadNumericUpDown radNumUpDw = (RadNumericUpDown)sender;
                    // After the value is committed, all text in the control's inner TextBox (found
                    // with Telerik's ChildrenOfType) is selected so the next typed entry replaces
                    // it.
                    if (radNumUpDw != null)
                    {
                        TextBox textBox = radNumUpDw.ChildrenOfType<TextBox>().FirstOrDefault();

                        textBox.SelectAll();
                    }

                    //3866:Returning focus to DataGrid when change a value using [Enter]
                    // Asignating "Handled" event to True we avoid others process to continue with this key action.
                    // For example, when we push Enter in a DataGrid 
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }

        }
		
		private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://docs.example/display/i02201/IO");
        }

        /// <summary>
        /// These handlers carry no logic of their own: each UI change asks the view model to
        /// recompute the related digital values, polarity colors or analog output colors.
        /// </summary>
        private void RadComboBox_SelectionChanged_DigInput(object sender, SelectionChangedEventArgs e)
        {
            _vm.UpdateDigInputsValues();
        }

        private void RadComboBox_SelectionChanged_DigOutput(object sender, SelectionChangedEventArgs e)
        {
            _vm.UpdateDigOutputsValues();
        }

        private void RadioButton_Inputs_Click(object sender, RoutedEventArgs e)
        {
            _vm.UpdateDigitalInputsPolarityColor();
        }

        private void RadioButton_Outputs_Click(object sender, RoutedEventArgs e)
        {
            _vm.UpdateDigitalOutputsPolarityColor();
        }

        private void AnalogOutputRadNumericUpDown_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            _vm.UpdateAnalogOutputsColor();
        }

        private void IOExpander_Expanded(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            this.SaveExpanderState();
        }

        private void IOExpander_Collapsed(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            this.SaveExpanderState();
        }

        /// <summary>
        /// Both expander events land here, and every call stores all four states, not just the
        /// changed one. The IsLoaded check matters because setting IsExpanded in the constructor
        /// can raise these events before the view is loaded. Without the check, restoring the
        /// states would rewrite and save the configuration.
        /// </summary>
        private void SaveExpanderState()
        {
            if (this.IsLoaded == true)
            {
                ConfigurationManager.Instance.SetValue("AnalogInputExpanderExpandedState", analogInputExpander.IsExpanded);
                ConfigurationManager.Instance.SetValue("AnalogOutputExpanderExpandedState", analogOutputExpander.IsExpanded);
                ConfigurationManager.Instance.SetValue("DigitalInputExpanderExpandedState", digitalInputExpander.IsExpanded);
                ConfigurationManager.Instance.SetValue("DigitalOutputExpanderExpandedState", digitalOutputExpander.IsExpanded);
                ConfigurationManager.Instance.SaveConfiguration();
            }
        }
    }
}
