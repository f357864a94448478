/*
 * A wait window for a long task that the user may cancel: the message and a Cancel button that
 * runs the task's cancel command. The task's owner closes it with OnClose when the task ends.
 */
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCManager.Views
{
    public partial class LoadingViewWithCancelWindow : RadWindow
    {
        public LoadingViewWithCancelWindow(string message, ICommand cancelCommand)
        {
            InitializeComponent();

            messageText.Text = message;
            cancelButton.Command = cancelCommand;
        }

        /// <summary>
        /// Closes the window (the task has ended).
        /// </summary>
        public void OnClose(object arg)
        {
            Close();
        }
    }
}
