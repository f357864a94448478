/*
 * Hosts the power settings screen with a new PowerSettingsViewModel as data context, commits
 * numeric entries on Return, opens the power help page on mouse-up, and forwards a configure click
 * to the view model's navigation command.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCSettings.ViewModels;
using MCManager.Models;
using System.Diagnostics;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for PowerSettingsView.xaml
    /// </summary>
    public partial class PowerSettingsView : UserControl
    {
        private PowerSettingsViewModel _vm;

        public PowerSettingsView()
        {
            this.InitializeComponent();
            _vm = new PowerSettingsViewModel();
            DataContext = _vm;
        }

        /// <summary>
        /// Same Return handling as the control settings view: empty text clears Value, other text
        /// goes through DataTransformer, the text is selected and the key marked handled, and any
        /// exception is swallowed.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                RadNumericUpDown numeric = null;

                if (e.Key != Key.Return)
                    return;

                if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    (sender as RadNumericUpDown).Value = null;
                else
                {
                    DataTransformer _dataTransformer = new DataTransformer();
                    (sender as RadNumericUpDown).Value = _dataTransformer.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                }

                numeric = (RadNumericUpDown)sender;
                numeric.ChildrenOfType<TextBox>().FirstOrDefault().SelectAll();
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://doc.example/display/i02201/Power");
        }

        private void Configure_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Executes with a null parameter and without checking CanExecute first.
            _vm.IONavigationCommand.Execute(null);
        }
    }
}
