/*
 * Code-behind for a window that lets the user review saved motion values row by row and restore
 * them. It builds its view model, gives it a back-reference to the window and forwards
 * radio-button clicks and window closing to it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Telerik.Windows.Controls;
using MCTools;
using MCTools.ViewModels;

namespace MCTools.Views
{
    public partial class RestoreMotionValuesWindow : RadWindow
    {
		private RestoreMotionValuesWindowViewModel _vm;
		
        public RestoreMotionValuesWindow()
        {
            InitializeComponent();

            _vm = new RestoreMotionValuesWindowViewModel();
            _vm.Window = this;
            DataContext = _vm;
            FocusManager.SetFocusedElement(this, ApplyButton);
        }


        #region Events
        /// <summary>
        /// Cancels the operation when the window is closed while the view model is not already closing.
        /// </summary>  
        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            if (!_vm.IsClosing)
            {
                _vm.OnCancel(null);
            }

            base.OnPreviewClosed(args);
        }

        private void RadioButton_Click(Object sender, RoutedEventArgs e)
        {
            // Any radio button in any row triggers a full recount of the all-selected state, not
            // an update for that row alone.
            _vm.UpdateAllSelected();
        }
        #endregion
    }
}
