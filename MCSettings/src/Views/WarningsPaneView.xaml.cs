/*
 * Shows the warnings pane bound to its own WarningsPaneViewModel. When a warning text block is
 * clicked, it passes the WarningMessage stored in that block's Tag to the view model's GoToPage.
 */
using MCSettings.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCManager.Models;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for WarningsPaneView.xaml
    /// </summary>
    public partial class WarningsPaneView : UserControl
    {
        WarningsPaneViewModel _vm;

        public WarningsPaneView()
        {
            InitializeComponent();
            this._vm = new WarningsPaneViewModel();
            DataContext = _vm;
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBlock item = sender as TextBlock;
                // Any failure, such as a sender that is not a TextBlock or a Tag that is not a
                // WarningMessage, is swallowed, so the click does nothing.
                WarningMessage msg = (WarningMessage)item.Tag;
                _vm.GoToPage(msg);
            }
            catch (Exception){ }
        }
    }
}
