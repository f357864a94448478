/*
 * Builds the settings view, binds it to a view model it creates itself, and starts the help
 * address through the shell when the mouse is released over the help text.
 */
namespace MCSettings.Views
{
	using System.Diagnostics;
	using System.Windows.Controls;
	using System.Windows.Input;

	using MCSettings.ViewModels;

	public partial class MainSettingsView : UserControl
    {
		private MainSettingsViewModel _vm;

		public MainSettingsView()
        {
            InitializeComponent();

			_vm = new MainSettingsViewModel();

			this.DataContext = this._vm;
        }

		private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Process.Start(@"http://docs.example/display/i02201/Configuring+Settings"); 
		}

	}
}
