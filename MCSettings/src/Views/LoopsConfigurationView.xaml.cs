/*
 * Code-behind for a user control that builds its own view model and uses it as the data context,
 * and opens a help page when the help text is clicked.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using MCSettings.ViewModels;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for LoopsConfigurationView.xaml
    /// </summary>
    public partial class LoopsConfigurationView : UserControl
    {
        private LoopsConfigurationViewModel _vm;

        public LoopsConfigurationView()
        {
            InitializeComponent();

            _vm = new LoopsConfigurationViewModel();
            // Bindings in the markup resolve against this instance, so each control gets its own
            // view model.
            this.DataContext = _vm;

        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://docs.vendor.example/display/manual/Loops+configuration");
        }
    }
}
