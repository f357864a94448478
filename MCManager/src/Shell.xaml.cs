/*
 * The main window. Its controls are the regions that the modules fill: menu, toolbar, tree,
 * status bar, warnings pane, register watcher and the main page.
 */
using System.Windows;

namespace MCManager
{
    /// <summary>
    /// The shell window holding the program's regions.
    /// </summary>
    public partial class Shell : Window
    {
        /// <summary>
        /// Builds the window; each region joins the region manager here.
        /// </summary>
        public Shell()
        {
            InitializeComponent();
        }
    }
}
