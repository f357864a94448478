/*
 * The main menu's model. The open settings page registers how it reloads its values from the
 * drive's objects and how it stores its edits in them (null when it is left); the menu's
 * Parameters items run them. Documentation opens the online help.
 */
using System.Diagnostics;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace MCManager.Models
{
    /// <summary>
    /// Reloads the open page's values from the drive's objects.
    /// </summary>
    public delegate void GetParametersDelegate();

    /// <summary>
    /// Stores the open page's edits in the drive's objects.
    /// </summary>
    public delegate void SaveParametersDelegate();

    public class MCMenu
    {
        private const string DocumentationUrl = "http://docs.example/display/i02201";

        private static readonly MCMenu _instance = new MCMenu();

        private GetParametersDelegate _getParameters;
        private SaveParametersDelegate _saveParameters;

        private MCMenu()
        {
            GetParametersCommand = new DelegateCommand<object>(OnGetParameters);
            SaveParametersCommand = new DelegateCommand<object>(OnSaveParameters);
            DocumentationCommand = new DelegateCommand<object>(OnDocumentation);
        }

        public static MCMenu Instance
        {
            get { return _instance; }
        }

        public ICommand GetParametersCommand { get; private set; }

        public ICommand SaveParametersCommand { get; private set; }

        public ICommand DocumentationCommand { get; private set; }

        /// <summary>
        /// The open page's reload; it replaces the previous page's one, null removes it.
        /// </summary>
        public void addGetParametersDelegate(GetParametersDelegate getParameters)
        {
            _getParameters = getParameters;
        }

        /// <summary>
        /// The open page's store; it replaces the previous page's one, null removes it.
        /// </summary>
        public void addSaveParametersDelegate(SaveParametersDelegate saveParameters)
        {
            _saveParameters = saveParameters;
        }

        /// <summary>
        /// Reloads the open page's values; nothing without an open settings page.
        /// </summary>
        public void OnGetParameters(object arg)
        {
            GetParametersDelegate getParameters = _getParameters;
            if (getParameters != null)
            {
                getParameters();
            }
        }

        /// <summary>
        /// Stores the open page's edits; nothing without an open settings page.
        /// </summary>
        public void OnSaveParameters(object arg)
        {
            SaveParametersDelegate saveParameters = _saveParameters;
            if (saveParameters != null)
            {
                saveParameters();
            }
        }

        /// <summary>
        /// Opens the online help in the default browser.
        /// </summary>
        public void OnDocumentation(object arg)
        {
            Process.Start(DocumentationUrl);
        }
    }
}
