/*
 * The Units Converter tool window of the drive whose pages are shown. Its closing is told to the
 * drive, which tells the window manager.
 */
using MCManager.Models;
using MCManager.ViewModels;
using Telerik.Windows.Controls;

namespace MCManager.Views
{
    public partial class UnitsConverterView : RadWindow
    {
        private readonly MotionController _mc;

        public UnitsConverterView()
        {
            InitializeComponent();

            _mc = MCManagerClass.Instance.getOnlineMCByName(MCManagerClass.Instance.CurrentDriveInfo.Name);
            DataContext = new UnitsConverterViewModel(_mc);
        }

        protected override void OnClosed(WindowClosedEventArgs args)
        {
            base.OnClosed(args);
            _mc.WindowClosed("UnitsConverter");
        }
    }
}
