/*
 * The program's start. The stored UI language is applied first, since the views read the
 * localized texts when they are built; then the bootstrapper builds the container, the shell
 * and the modules; last the drives on the network are scanned.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;

using MCLocalization;
using MCLocalization.Resources;
using MCManager.Models;

namespace MCManager
{
    /// <summary>
    /// The WPF application: applies the stored language and runs the bootstrapper.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Starts the program.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            CultureInfo culture = new CultureInfo(LanguageManager.GetCurrentLanguage());
            Thread.CurrentThread.CurrentUICulture = culture;
            ResourceTexts.Culture = culture;

            // The configuration files are read before the views that use them are built.
            ConfigParametersManager configParameters = ConfigParametersManager.Instance;
            ConfigurationManager configuration = ConfigurationManager.Instance;

            new Bootstrapper().Run();

            // The drives found on the network become the online drives.
            try
            {
                MCManagerClass.Instance.ScanOnlineDrives();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ResourceTexts.AboutWindowHeaderText, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
