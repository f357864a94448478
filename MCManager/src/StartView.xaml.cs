/*
 * The page MainRegion shows at start and when the tree has no selection.
 */
using System.Windows.Controls;

namespace MCManager
{
    /// <summary>
    /// The empty start page.
    /// </summary>
    public partial class StartView : UserControl
    {
        /// <summary>
        /// Builds the page.
        /// </summary>
        public StartView()
        {
            InitializeComponent();
        }
    }
}
