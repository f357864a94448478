/*
 * Code-behind for a fixed-size Telerik window: it builds its view model from the given path, makes
 * that the data context for the XAML bindings, and hides maximize and blocks resizing.
 */
using System.Windows;

using Telerik.Windows.Controls;

using MCSettings.ViewModels;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for ImageWindow.xaml
    /// </summary>
    public partial class ImageWindow : RadWindow
    {
        private ImageWindowViewModel _vm;

        public ImageWindow(string sImagePath)
        {
            InitializeComponent();
            _vm = new ImageWindowViewModel(sImagePath);
            DataContext = _vm;
            HideMaximizeButton = true;
            ResizeMode = ResizeMode.NoResize;
        }
    }
}
