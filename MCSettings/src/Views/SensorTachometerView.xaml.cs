/*
 * Code-behind for the tachometer sensor view: it binds a new view model, commits numeric box text
 * on Enter and opens the tachometer documentation page from the help text.
 */
using MCSettings.ViewModels;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    public partial class SensorTachometerView : UserControl
    {
        #region Attributes

        private SensorTachometerViewModel _vm;

        #endregion

        #region Constructor

        public SensorTachometerView()
        {
            InitializeComponent();
            _vm = new SensorTachometerViewModel();
            DataContext = _vm;
        }

        #endregion


        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Empty text sets the value to null, and other text is parsed through
                // DataTransformer. The text is then reselected and the key handled; any exception
                // is swallowed and leaves the key unhandled.
                if (e.Key == Key.Return)
                {
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        MCManager.Models.DataTransformer dt = new MCManager.Models.DataTransformer();
                        (sender as RadNumericUpDown).Value = dt.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    // Remove text selection
                    RadNumericUpDown box = (RadNumericUpDown)sender;
                    TextBox textBox = box.ChildrenOfType<TextBox>().FirstOrDefault();
                    textBox.SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception) { }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start with a web address opens it in the system's default handler.
            System.Diagnostics.Process.Start("http://docs.example/display/i02201/Tachometer");
        }
    }
}
