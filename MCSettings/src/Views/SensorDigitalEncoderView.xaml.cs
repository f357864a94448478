/*
 * Code-behind that creates a SensorDigitalEncoderViewModel as its DataContext. Pressing Return in
 * a numeric up-down commits its text as the value and reselects the text, and the help text opens
 * a page.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows;
using MCManager.Models;
using MCSettings.ViewModels;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for SensorDigitalEncoderView.xaml
    /// </summary>
    public partial class SensorDigitalEncoderView : UserControl
    {
        private SensorDigitalEncoderViewModel _vm;

        public SensorDigitalEncoderView()
        {
            InitializeComponent();

            this._vm = new SensorDigitalEncoderViewModel();
            this.DataContext = this._vm;
        }

        /// <summary>
        /// On Return, empty text sets the value to null; other text is parsed by DataTransformer
        /// and assigned.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText) == true)
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        DataTransformer dataTrans = new DataTransformer();
                        (sender as RadNumericUpDown).Value = dataTrans.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    RadNumericUpDown _numUpDown = (RadNumericUpDown)sender;
                    TextBox _textBox = _numUpDown.ChildrenOfType<TextBox>().FirstOrDefault();
                    // Selecting the inner TextBox's text lets new typing replace it. Marking the
                    // event handled ends Return's routing here.
                    _textBox.SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start opens the address in the system's default handler for URLs.
            System.Diagnostics.Process.Start("http://docs.example/display/i02201/Digital+Encoder");
        }
    }
}
