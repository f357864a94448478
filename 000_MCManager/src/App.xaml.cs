/*
 * The program's start. The stored UI language is applied first, since the views read the
 * localized texts when they are built; then the bootstrapper builds the container, the shell
 * and the modules.
 */
using System.Globalization;
using System.Threading;
using System.Windows;

using MCLocalization;
using MCLocalization.Resources;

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

            new Bootstrapper().Run();
        }
    }
}
