/*
 * Builds the add-channel dialog. It creates its own view model and hands it this window so OK and
 * Cancel can close it. It then makes the view model the DataContext for the command bindings, sets
 * the localized header and gives the Cancel button initial focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCManager.Models;
using MCManager.Views;
using MCManager.ViewModels.ViewHelpers;
using MCTools.ViewModels;
using UserControl = System.Windows.Controls.UserControl;
using MCLocalization.Resources;
using Telerik.Windows.Controls;

namespace MCTools.Views
{
    public partial class AddChannelWindow : RadWindow
    {
        private AddChannelWindowViewModel _vm;

        public AddChannelWindow()
        {
            InitializeComponent();

            _vm = new AddChannelWindowViewModel();
            _vm.Window = this;
            this.DataContext = _vm;

            this.Header = ResourceTexts.ScopeAddChannelWindowHeaderText;
            FocusManager.SetFocusedElement(this, this.CancelButton);
        }
    }
}
