/*
 * A message window: the header as its title, the message, and the buttons of its kind. OK and
 * Yes close it with DialogResult true, No with false.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace MCManager.Views
{
    public partial class UserInteractionWindow : RadWindow
    {
        public UserInteractionWindow(UserWindowType type, string header, string message)
        {
            InitializeComponent();

            Header = header;
            messageText.Text = message;

            bool bQuestion = (type == UserWindowType.YesNo);
            okButton.Visibility = bQuestion ? Visibility.Collapsed : Visibility.Visible;
            yesButton.Visibility = bQuestion ? Visibility.Visible : Visibility.Collapsed;
            noButton.Visibility = bQuestion ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
