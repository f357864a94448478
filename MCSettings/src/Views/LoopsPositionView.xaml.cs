/*
 * Code-behind that makes its own LoopsPositionViewModel the DataContext and gives it the position
 * pane container. It reports which named pane is selected. Return in a numeric up-down commits the
 * typed text and reselects it, and the help text opens a page.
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
    /// Interaction logic for LoopsPositionView.xaml
    /// </summary>
    public partial class LoopsPositionView : UserControl
    {
        private LoopsPositionViewModel _vm;

        public LoopsPositionView()
        {
            InitializeComponent();

            this._vm = new LoopsPositionViewModel();
            this.DataContext = this._vm;
           
            // Pass reference to view model
            this._vm.LoopsPanes = this.PositionLoopPanes;
        }

        /// <summary>
        /// Only the first added pane counts. Names other than the two design and modelling panes
        /// leave SelectedPane as it was, and an event with nothing added does nothing.
        /// </summary>
        private void PositionLoopPanes_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                RadPane rdPane = (RadPane)e.AddedItems[0];
                if (rdPane.Name == "PositionLoopDesignPane")
                {
                    this._vm.SelectedPane = "PositionLoopDesignPane";
                } 
                else if (rdPane.Name == "PositionLoopModellingPane")
                {
                    this._vm.SelectedPane = "PositionLoopModellingPane";
                }
            }
        }

        /// <summary>
        /// On Return, empty text clears the value to null; otherwise the text is parsed to a double
        /// by DataTransformer and assigned.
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

                    // A direct cast here, unlike the as casts above, throws on a wrong sender. The
                    // throw is caught below, and the key is then not marked handled.
                    RadNumericUpDown _numUpDown = (RadNumericUpDown)sender;
                    TextBox _textBox = _numUpDown.ChildrenOfType<TextBox>().FirstOrDefault();
                    // Selecting all the text means the next typing replaces the committed number.
                    // Handled stops Return from reaching other handlers.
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
            // Process.Start passes the URL to whatever the system opens web addresses with.
            System.Diagnostics.Process.Start("http://docs.example/display/i02201/Position+Loop");
        }
    }

}
