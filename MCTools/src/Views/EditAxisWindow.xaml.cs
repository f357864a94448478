/*
 * Dialog that edits a chart's vertical axis limits through an EditAxisViewModel. The axis follows
 * every edit at once; closing the dialog other than with OK puts the limits it had back.
 */
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using MCTools.ViewModels;

namespace MCTools.Views
{
    public partial class EditAxisWindow : RadWindow
    {
        private EditAxisViewModel _vm;

        public EditAxisWindow(LinearAxis editedLinearAxis, string sChartName)
        {
            InitializeComponent();

            _vm = new EditAxisViewModel(editedLinearAxis);
            _vm.Window = this;
            this.DataContext = _vm;

            this.Header = sChartName + " - Y axis";
            FocusManager.SetFocusedElement(this, CancelButton);
        }

        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            if (!_vm.SaveParameters)
            {
                _vm.RestoreInitialValues();
            }
            base.OnPreviewClosed(args);
        }
    }
}
