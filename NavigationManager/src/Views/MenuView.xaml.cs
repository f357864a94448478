/*
 * Hosts the main menu, bound to the shared MCMenu model. Each tool entry asks WindowsManager for a
 * window of that kind for the drive currently selected in the toolbar. A second click for the same
 * drive therefore brings the existing window forward instead of opening another.
 */
using System.Windows;
using System.Windows.Controls;

using MCLocalization.Resources;
using Telerik.Windows;

using NavigationManager.Models;
using MCManager.Models;

namespace NavigationManager.Views
{
    /// <summary>
    /// Interaction logic for MenuView
    /// </summary>
    public partial class MenuView : UserControl
    {
        public MenuView()
        {
            InitializeComponent();
            // The About entry is labelled with the localized About text, then the application name
            // from configuration, then an ellipsis.
            this.aboutMenuItem.Header = ResourceTexts.AboutWindowHeaderText + " "+ ConfigParametersManager.Instance.GetValue("app_name_text") + "...";
            this.DataContext = MCMenu.Instance;
        }

        /// <summary>
        /// The drive is read from Toolbar.Instance when the item is clicked, so the window belongs
        /// to whatever drive is selected at that moment.
        /// </summary>
        private void RadMenuItem_Scope(object sender, RadRoutedEventArgs e)
        {
            WindowsManager.Instance.createWindow("Scope", Toolbar.Instance.CurrentDrive);
        }

        private void RadMenuItem_Motion(object sender, RadRoutedEventArgs e)
        {
            WindowsManager.Instance.createWindow("Motion", Toolbar.Instance.CurrentDrive);
        }

        private void RadMenuItem_UnitsConverter(object sender, RadRoutedEventArgs e)
        {
            WindowsManager.Instance.createWindow("UnitsConverter", Toolbar.Instance.CurrentDrive);
        }

        private void RadMenuItem_Composer(object sender, RadRoutedEventArgs e)
        {
            WindowsManager.Instance.createWindow("Composer", Toolbar.Instance.CurrentDrive);
        }

        private void RadMenuItem_Options(object sender, RadRoutedEventArgs e)
        {
            WindowsManager.Instance.createWindow("Options", Toolbar.Instance.CurrentDrive);
        }
    }
}
