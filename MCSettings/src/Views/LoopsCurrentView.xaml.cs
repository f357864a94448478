/*
 * Code-behind that makes its own LoopsCurrentViewModel the DataContext and hands it the pane
 * container. It then tells the view model which pane is selected, by name. Pressing Return in a
 * numeric up-down commits the typed text as its value and reselects the text, and the help text
 * opens a page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows;
using MCManager.Models;
using MCSettings.ViewModels;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for LoopsCurrentView.xaml
    /// </summary>
    public partial class LoopsCurrentView : UserControl
    {
        private LoopsCurrentViewModel _vm;

        public LoopsCurrentView() 
        {
            InitializeComponent();

            this._vm = new LoopsCurrentViewModel();
            this.DataContext = this._vm;

            // Pass reference to view model
            this._vm.LoopsPanes = this.CurrentLoopPanes;
        }

        /// <summary>
        /// Only the first newly added pane is checked. A pane with any other name leaves
        /// SelectedPane unchanged, and an event with nothing added is ignored.
        /// </summary>
        private void CurrentLoopPanes_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                RadPane rdPane = (RadPane)e.AddedItems[0];
                if (rdPane.Name == "CurrentLoopDesignPane")
                {
                    this._vm.SelectedPane = "CurrentLoopDesignPane";
                }
                else if (rdPane.Name == "CurrentLoopModellingPane")
                {
                    this._vm.SelectedPane = "CurrentLoopModellingPane";
                }
            }
        }

        /// <summary>
        /// On Return, empty text sets the value to null; otherwise DataTransformer parses the text
        /// and the result is assigned.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText) == true)
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        DataTransformer dataTrans = new DataTransformer();
                        (sender as RadNumericUpDown).Value = dataTrans.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    RadNumericUpDown _numUpDown = (RadNumericUpDown)sender;
                    TextBox _textBox = _numUpDown.ChildrenOfType<TextBox>().FirstOrDefault();
                    // Selecting the inner TextBox's text lets the next entry replace it. Marking
                    // the key handled keeps Return from going further.
                    _textBox.SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void HelpTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start with a URL hands it to the system's default handler.
            System.Diagnostics.Process.Start("http://docs.example/display/i02201/Current+Loop");
        }
    }
}
