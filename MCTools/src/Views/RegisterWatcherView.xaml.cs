/*
 * The register watcher in the shell's RegisterWatcherRegion: a grid of watched registers bound to
 * a RegisterWatcherViewModel. An index, subindex or value typed into a row is checked by the view
 * model when its box loses focus; a row that names a register gets a new blank row after it, and
 * a rejected entry is shown in an error window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MCManager.Views;
using MCTools.Models;
using MCTools.ViewModels;

namespace MCTools.Views
{
    public partial class RegisterWatcherView : UserControl
    {
        private RegisterWatcherViewModel _vm;

        public RegisterWatcherView()
        {
            InitializeComponent();

            _vm = new RegisterWatcherViewModel();
            this.DataContext = _vm;
        }

        private void IndexTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Validate(sender, _vm.ValidateIndex);
        }

        private void SubIndexTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Validate(sender, _vm.ValidateSubIndex);
        }

        private void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Validate(sender, _vm.ValidateValue);
        }

        /// <summary>
        /// Checks the text of a row's box, then keeps a blank row at the end of the grid.
        /// </summary>
        private void Validate(object sender, Action<RegisterWatchValue, string> validate)
        {
            TextBox textBox = (TextBox)sender;
            RegisterWatchValue rowItem = (RegisterWatchValue)textBox.DataContext;
            try
            {
                validate(rowItem, textBox.Text);
                _vm.NewGridRow();
            }
            catch (Exception ex)
            {
                UserInteractionWindow errorMsg = new UserInteractionWindow(UserWindowType.Error, "Error found", ex.Message);
                errorMsg.Owner = Application.Current.MainWindow;
                errorMsg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                errorMsg.ShowDialog();
            }
        }
    }
}
