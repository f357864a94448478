/*
 * Code-behind for a Telerik dialog: it caps the review grid's height by screen size, binds to a
 * view model that holds a reference back to this window, sends check box clicks to the view model
 * and closes on Escape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Telerik.Windows.Controls;

using MCSettings.ViewModels;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for LeaveSettingWindow.xaml
    /// </summary>
    public partial class LeaveSettingWindow : RadWindow
    {
        #region Private Vars
        private LeaveSettingWindowViewModel _vm;
        #endregion

        public LeaveSettingWindow()
        {
            InitializeComponent();
            // On a 1080-pixel-high primary screen the cap works out to 1080 * 3 / 4 = 810.
            ReviewValuesGrid.MaxHeight = SystemParameters.PrimaryScreenHeight * 3 / 4; // 3/4 of a page should always fit
            _vm = new LeaveSettingWindowViewModel();
            _vm.Window = this;
            DataContext = _vm;

            // Set OK as the default focused component of the Window
            FocusManager.SetFocusedElement(this, OkButton);
        }

        #region Event Functions
        private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _vm.UpdateAllSelected();
        }

        private void RadWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                _vm.Window.Close();
        }
        #endregion
    }
}
