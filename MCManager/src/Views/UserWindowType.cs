/*
 * The kinds of message window: one OK button for an error, an information or a warning, or
 * Yes and No for a question.
 */
namespace MCManager.Views
{
    public enum UserWindowType
    {
        /// <summary>
        /// An error, with an OK button.
        /// </summary>
        Error,

        /// <summary>
        /// An information, with an OK button.
        /// </summary>
        Information,

        /// <summary>
        /// A warning, with an OK button.
        /// </summary>
        Warning,

        /// <summary>
        /// A question, with Yes and No buttons; Yes closes with DialogResult true.
        /// </summary>
        YesNo
    }
}
