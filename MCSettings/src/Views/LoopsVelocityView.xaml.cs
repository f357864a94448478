/*
 * Code-behind for the velocity loop view: it creates its view model, hands it the pane group and
 * reports which of the two panes is selected. Numeric boxes commit their typed text on Enter, and
 * the help text opens the velocity loop documentation page.
 */
using MCSettings.ViewModels;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCSettings.Views
{
    public partial class LoopsVelocityView : UserControl
    {
        #region Attributes

        private LoopsVelocityViewModel _vm;

        #endregion

        #region Constructor

        public LoopsVelocityView()
        {
            InitializeComponent();
            _vm = new LoopsVelocityViewModel();
            DataContext = _vm;
            // The view model receives the pane group itself, not only the selection reported
            // below.
            _vm.LoopsPanes = VelocityLoopPanes;
        }

        #endregion

        private void VelocityLoopPanes_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            // Only the first added pane is used; names other than the two known panes leave
            // SelectedPane unchanged.
            if (e.AddedItems.Count > 0)
            {
                RadPane selectedPane = (RadPane)e.AddedItems[0];
                if (selectedPane.Name == "VelocityLoopDesignPane")
                {
                    _vm.SelectedPane = "VelocityLoopDesignPane";
                }
                else if (selectedPane.Name == "VelocityLoopModellingPane")
                {
                    _vm.SelectedPane = "VelocityLoopModellingPane";
                }
            }
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter commits the text: empty text sets the value to null, and other text is
                // parsed through DataTransformer. The text is then reselected and the key handled;
                // exceptions are swallowed and leave the key unhandled.
                if (e.Key == Key.Return)
                {
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        MCManager.Models.DataTransformer dt = new MCManager.Models.DataTransformer();
                        (sender as RadNumericUpDown).Value = dt.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    // Remove text selection
                    RadNumericUpDown box = (RadNumericUpDown)sender;
                    TextBox textBox = box.ChildrenOfType<TextBox>().FirstOrDefault();
                    textBox.SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception) { }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start with a web address opens it in the system's default handler.
            System.Diagnostics.Process.Start("http://docs.example/display/i02201/Velocity+Loop");
        }
    }
}
