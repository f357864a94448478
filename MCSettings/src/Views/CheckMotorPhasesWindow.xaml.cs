/*
 * Code-behind for a Telerik window that creates its own view model, binds it as the DataContext
 * and gives the view model a reference back to this window. It also commits numeric up-down
 * entries when Return is pressed, parsing the typed text with DataTransformer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows;
using MCSettings.ViewModels;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for CheckMotorPhasesWindow.xaml
    /// </summary>
    public partial class MotorPhasesWindow : RadWindow
    {
        private CheckMotorPhasesWindowViewModel _vm;
        public MotorPhasesWindow()
            : base()
        {
            InitializeComponent();

            _vm = new CheckMotorPhasesWindowViewModel();
            this.DataContext = _vm;
            _vm.Window = this;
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
                // Every other key passes through untouched and is left unhandled.
                if (e.Key != Key.Return)
                {
                    return;
                }

                // Empty text clears Value to null without parsing. Any other text goes through
                // getNumericValueDouble, and the resulting double is assigned to Value.
                if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                {
                    (sender as RadNumericUpDown).Value = null;
                }
                else
                {
                    MCManager.Models.DataTransformer converter = new MCManager.Models.DataTransformer();
                    (sender as RadNumericUpDown).Value = converter.getNumericValueDouble((sender as RadNumericUpDown).ContentText);    
                }
                // After the commit, all text in the inner TextBox is selected, so the next typing
                // replaces the value. Marking the key handled stops the Return here. Any exception
                // raised in the handler is caught and ignored.
                RadNumericUpDown b = (RadNumericUpDown)sender;
                TextBox myTextBox = b.ChildrenOfType<TextBox>().FirstOrDefault();

                myTextBox.SelectAll();
                e.Handled = true;

            }
            catch (Exception)
            {
            }
        }
    }
}
