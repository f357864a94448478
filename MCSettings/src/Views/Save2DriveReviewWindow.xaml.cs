/*
 * Sets up the review window: it caps the value grid height and creates a view model bound as its
 * data context. The view model also gets a reference back to this window.
 */
using System.Windows;
using System.Windows.Input;
using MCSettings.ViewModels;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    public partial class Save2DriveReviewWindow : RadWindow
    {
        private Save2DriveReviewWindowViewModel _vm;

        public Save2DriveReviewWindow()
        {
            this.InitializeComponent();
            // For a primary screen 1080 pixels high, the grid is capped at 810 pixels.
            this.ReviewValuesGrid.MaxHeight = (SystemParameters.PrimaryScreenHeight*3)/4;
            this._vm = new Save2DriveReviewWindowViewModel();
            this._vm.Window = this;
            this.DataContext = this._vm;

            FocusManager.SetFocusedElement(this, this.OkButton);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Every checkbox click hands off to the view model's UpdateAllSelected, so selection
            // bookkeeping stays there.
            _vm.UpdateAllSelected();
        }
    }
}
