/*
 * Code-behind for the status page. Each view creates its own MCStatusViewModel as its DataContext,
 * and clicking the help text opens the online help page.
 */
using System.Windows;
using System.Windows.Controls;

namespace MCStatus.Views
{
    /// <summary>
    /// Defines the view, the class that is the module's interface with the user.
    /// </summary>
    public partial class MCStatusView 
    {
        private MCStatus.ViewModels.MCStatusViewModel vm;

        /// <summary>
        /// Constructor method.
        /// It creates a ViewModel instance and assigns the view DataContext to this model.
        /// </summary>
        public MCStatusView()
        {
            InitializeComponent();

            // Each view gets a fresh view model, which starts empty until Prism calls
            // OnNavigatedTo on it.
            vm = new MCStatus.ViewModels.MCStatusViewModel();
            this.DataContext = vm;
        }

        /// <summary>
        /// Defines an action to be executed when the help button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpTextBlock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Starts the help page through the shell, which opens it in the default browser.
            System.Diagnostics.Process.Start("http://doc.drivemaker.example/display/i02201/Drive+Status");
        }
    }
}
