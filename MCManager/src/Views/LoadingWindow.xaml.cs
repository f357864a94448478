/*
 * The modal "please wait" window shown while a background job runs.
 */
using MCManager.ViewModels;
using Telerik.Windows.Controls;

namespace MCManager.Views
{
    /// <summary>
    /// Shows a LoadingViewModel's message; the view model's OnClose closes it.
    /// </summary>
    public partial class LoadingWindow : RadWindow
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the view model and lets it close this window.
        /// </summary>
        public void setDataContext(LoadingViewModel viewModel)
        {
            DataContext = viewModel;
            viewModel.CloseWindow = Close;
        }
    }
}
