/*
 * Code-behind for the analog halls sensor view: it creates its view model and sets it as the data
 * context, with no change handling of its own. Numeric boxes commit their typed text when Enter is
 * pressed, and the help text opens a documentation page.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCManager.Models;
using MCManager.Models.Enums;
using MCSettings.ViewModels;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    public partial class SensorAnalogHallsView : UserControl
    {

        private SensorAnalogHallsViewModel _vm;
        public SensorAnalogHallsView()
        {
            InitializeComponent();
            _vm = new SensorAnalogHallsViewModel();
            this.DataContext = _vm;
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter commits the text, and other keys are left to the control.
                if (e.Key == Key.Return)
                {
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        // Non-empty text is converted by DataTransformer and the result becomes
                        // the control's Value.
                        DataTransformer dataTransformer = new DataTransformer();
                        (sender as RadNumericUpDown).Value = dataTransformer.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    RadNumericUpDown senderObject = (RadNumericUpDown)sender;
                    var textBox = senderObject.ChildrenOfType<TextBox>().FirstOrDefault();
                    textBox.SelectAll();
                    // Marking the key handled stops Enter from routing further once the value is
                    // committed and the text selected.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://doc.motorsuite.example/display/i02201/Analog+Halls");
        }
    }
}
