/*
 * Hosts the units settings screen with a view model bound as its data context. Clicking the help
 * text opens a fixed help page.
 */
using System.Windows.Controls;
using MCSettings.Models;
using MCSettings.ViewModels;
using System.Diagnostics;
using System.Windows.Input;

namespace MCSettings.Views
{
    public partial class UnitsSettingsView : UserControl
    {
        private UnitsSettingsViewModel _vm;

        public UnitsSettingsView()
        {
            InitializeComponent();
            // Each view instance creates its own view model instance.
            _vm = new UnitsSettingsViewModel();
            this.DataContext = _vm;
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://docs.example/display/i02201/Units");
        }
    }
}
