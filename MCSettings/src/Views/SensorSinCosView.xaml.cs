/*
 * Code-behind for the SinCos sensor settings view. It creates and binds its own
 * SensorSinCosViewModel and commits numeric entries on Return. It also opens a help page on click
 * and re-executes the view model's trajectory command whenever a configuration up-down value
 * changes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows;
using System.Diagnostics;
using MCManager.Models;
using MCSettings.ViewModels;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for SensorSinCosView.xaml
    /// </summary>
    public partial class SensorSinCosView : UserControl
    {
        private SensorSinCosViewModel _vm;

        public SensorSinCosView()
        {
            InitializeComponent();

            _vm = new SensorSinCosViewModel();

            this.DataContext = _vm;
        }

        /// <summary>
        /// Event that allows the value edited to be sent to Mocis Settings
        /// </summary>
        /// <param name="sender">
        /// Sender Object
        /// </param>
        /// <param name="e">
        /// Key Event Args
        /// </param>
        private void Numeric_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Only Return commits. Empty text sets Value to null, and any other text is
                // converted by DataTransformer.getNumericValueDouble.
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        DataTransformer converter = new DataTransformer();

                        (sender as RadNumericUpDown).Value = converter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    // Selects the inner TextBox's text and marks the key handled, so the Return
                    // goes no further. Exceptions from the cast, the parse or the selection are
                    // swallowed.
                    RadNumericUpDown b = (RadNumericUpDown)sender;
                    TextBox myTextBox = b.ChildrenOfType<TextBox>().FirstOrDefault();

                    myTextBox.SelectAll();

                    e.Handled = true;


                }

            }
            catch (Exception)
            {
            }
        }

        private void HelpTextBlock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the sensor help page with the system's default handler for the address.
            Process.Start("http://doc.example/display/i02201/SinCos+Encoder");
        }

        private void ConfigurationUpDownBox_ValueChanged(object sender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs e)
        {
            // Each value change re-executes CreateTrajectoryCommand with a null parameter, so the
            // trajectory is recreated from the current configuration.
            _vm.CreateTrajectoryCommand.Execute(null);
        }

    }
}
