/*
 * Code-behind for the analog signal sensor view: the constructor binds a new
 * SensorAnalogSignalViewModel as DataContext, and clicking the help text opens the Analog Signal
 * help page in the default browser.
 */
namespace MCSettings.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public partial class SensorAnalogSignalView : UserControl
    {
        private MCSettings.ViewModels.SensorAnalogSignalViewModel _vm;

        public SensorAnalogSignalView()
        {
            InitializeComponent();

            _vm = new MCSettings.ViewModels.SensorAnalogSignalViewModel();
            this.DataContext = _vm;
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://docs.example/display/i02201/Analog+Signal");
        }
    }
}
