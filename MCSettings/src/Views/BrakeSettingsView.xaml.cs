/*
 * Code-behind for the brake settings view. It creates a BrakeSettingsViewModel as the data context
 * and handles input events. Pressing Enter in a numeric field commits the typed text, or clears
 * the value when the text is empty, and then selects the text again. The help text opens a
 * documentation page, and the configure text runs the view model's navigation command.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MCSettings.ViewModels;
using Telerik.Windows.Controls;
using System.Diagnostics;
using MCManager.Models;

namespace MCSettings.Views
{
    public partial class BrakeSettingsView : UserControl
    {
        BrakeSettingsViewModel _vm;
        public BrakeSettingsView()
        {
            InitializeComponent();
            _vm = new BrakeSettingsViewModel();
            DataContext = _vm;

            
        }
       
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            // Any exception raised in this block, from parsing or from the text box lookup, is
            // swallowed, so a bad key press leaves the field as it is.
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Empty text sets Value to null, clearing the field instead of keeping the old
                    // number.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        // The parsed result is written to Value, committing the entry without the
                        // user leaving the field.
                        DataTransformer dt = new DataTransformer();
                        (sender as RadNumericUpDown).Value = dt.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    RadNumericUpDown a = (RadNumericUpDown)(sender);
                    // Selecting the inner TextBox's text lets the user type over the value at
                    // once, and Handled stops the Enter key from going any further.
                    var item = a.ChildrenOfType<TextBox>().FirstOrDefault();
                    item.SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
        #region EventHandlers
         #region HelpTextBlock_MouseUp
        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(@"http://docs.example/display/i02201/Brake");
        }
        #endregion
        #region Configure_MouseUp
        private void Configure_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Runs the command with a null parameter, so the command alone decides where
            // navigation goes.
            _vm.IONavigationCommand.Execute(null);
        }
        #endregion
        #endregion
    }
}
