/*
 * Code-behind for a fixed-size dialog that copies or moves macro instructions. It builds a
 * MacroCopyWindowViewModel for the given file and macro number, gives the view model a reference
 * to the window, sets it as DataContext and focuses the Cancel button. Numeric_KeyDown commits the
 * text typed into a numeric box when Enter is pressed.
 */
using MCComposer.Models;
using MCComposer.ViewModels;
using MCLocalization;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace MCComposer.Views
{
    public partial class MacroCopyWindow : RadWindow
    {

        private MacroCopyWindowViewModel _vm;

        public MacroCopyWindow(ComposerFile composerFile, UInt16 u16MacroNumber)
        {
            InitializeComponent();
            this.HideMaximizeButton = true;
            this.HideMinimizeButton = true;
            this.CanClose = true;

            Header = "Copy/Move Macro Instructions";

            this.ResizeMode = System.Windows.ResizeMode.NoResize;

            //Load ViewModel
            _vm = new MacroCopyWindowViewModel(composerFile, u16MacroNumber);
            _vm.Window = this;
            this.DataContext = _vm;


            //Focus Cancel Button
            FocusManager.SetFocusedElement(this, CancelButton);

        }

        /// <summary>
        /// On Enter, empty text sets Value to null; otherwise the text is parsed with
        /// DataTransformer. Then the text is selected and the key is marked handled. Any exception
        /// is swallowed, and a failed parse leaves Value as it was and the key unhandled.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (String.IsNullOrEmpty(((RadNumericUpDown)sender).ContentText))
                    {
                        ((RadNumericUpDown)sender).Value = null;
                    }
                    else
                    {
                        MCManager.Models.DataTransformer dt = new MCManager.Models.DataTransformer();
                        (sender as RadNumericUpDown).Value = dt.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    //Select text on keyboard
                    RadNumericUpDown numeric = (RadNumericUpDown)sender;
                    var textbox = numeric.ChildrenOfType<TextBox>().FirstOrDefault();
                    textbox.SelectAll();

                    e.Handled = true;

                }

            }
            catch (Exception)
            {
            }
        }

    }
}
