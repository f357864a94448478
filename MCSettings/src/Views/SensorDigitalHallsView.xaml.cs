/*
 * Binds a new SensorDigitalHallsViewModel as the view's DataContext and opens the Digital Halls
 * help page in the default browser when the help text is clicked.
 */
namespace MCSettings.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public partial class SensorDigitalHallsView : UserControl
    {
        private MCSettings.ViewModels.SensorDigitalHallsViewModel _vm = new MCSettings.ViewModels.SensorDigitalHallsViewModel();
        public SensorDigitalHallsView()
        {
            InitializeComponent();

            // The DataContext gets this instance, not the one from the field initializer.
            _vm = new MCSettings.ViewModels.SensorDigitalHallsViewModel();
            this.DataContext = _vm;
        }

        private void HelpTextBlock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://docs.example/display/i02201/Digital+Halls");
        }
    }
}
