/*
 * Hosts the analog signal check dialog as a RadWindow whose DataContext is a new view model that
 * also receives this window. Pressing Return in a numeric up-down commits its typed text, parsing
 * it through DataTransformer, then selects the text for overwriting.
 */
namespace MCSettings.Views
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using Telerik.Windows.Controls;
    using MCManager.Models;

    /// <summary>
    /// Lógica de interacción para CheckAnalogSignalWindow.xaml
    /// </summary>
    public partial class CheckAnalogSignalWindow : RadWindow
    {
        private MCSettings.ViewModels.CheckAnalogSignalWindowViewModel _vm;

        /// <summary>
        /// CheckAnalogSignalWindow constructor
        /// </summary>
        public CheckAnalogSignalWindow()
        {
            InitializeComponent();

            _vm = new MCSettings.ViewModels.CheckAnalogSignalWindowViewModel();
            this.DataContext = _vm;

            _vm.Window = this;
        }

        /// <summary>
        /// numeric up-down KeyDown event handler
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Return is intercepted; other keys reach the control unchanged.
                if (e.Key == Key.Return)
                {
                    // Empty text clears the value to null; otherwise DataTransformer parses the
                    // text into a double.
                    if (String.IsNullOrEmpty(((RadNumericUpDown)sender).ContentText))
                    {
                        ((RadNumericUpDown)sender).Value = null;
                    }
                    else
                    {
                        //Convert the content to a numeric value

                        DataTransformer value = new DataTransformer();
                        ((RadNumericUpDown)sender).Value = value.getNumericValueDouble(((RadNumericUpDown)sender).ContentText);
                    }

                    RadNumericUpDown numericUpDown = (RadNumericUpDown)sender;
                    // Selecting the inner TextBox content lets the next keystrokes replace the
                    // number, and setting Handled stops Return going further; any exception skips
                    // this.
                    TextBox txtBox = numericUpDown.ChildrenOfType<TextBox>().FirstOrDefault();
                    txtBox.SelectAll();
                    e.Handled = true;
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
