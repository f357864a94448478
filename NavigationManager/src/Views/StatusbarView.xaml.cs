/*
 * Status bar view whose bindings read from the shared Statusbar model.
 */
using System.Windows.Controls;

using MCManager.Models;

namespace NavigationManager.Views
{
    /// <summary>
    /// Interaction logic for StatusbarView
    /// </summary>
    public partial class StatusbarView : UserControl
    {
        public StatusbarView()
        {
            InitializeComponent();
            this.DataContext = Statusbar.Instance;
        }
    }
}
