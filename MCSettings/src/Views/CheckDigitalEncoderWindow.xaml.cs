/*
 * Code-behind for the digital-encoder check dialog. It creates its view model, makes it the
 * DataContext and hands it the window through its Window property, while the Apply and Cancel
 * buttons bind to that model's commands. Return in a numeric box commits the typed text at once,
 * clearing the value when the box is empty or parsing it through DataTransformer otherwise, and
 * then selects the text. Closing is refused while the view model's ButtonsEnabled is false;
 * otherwise the view model's OnClose runs before the window closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Regions;

using MCManager;
using MCManager.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

using MCSettings.ViewModels;

namespace MCSettings.Views
{
    /// <summary>
    /// Interaction logic for CheckDigitalEncoderWindow.xaml
    /// </summary>
    public partial class CheckDigitalEncoderWindow : RadWindow
    {
        private CheckDigitalEncoderWindowViewModel _vm;

        public CheckDigitalEncoderWindow()
        {
            InitializeComponent();

            // The window cannot be maximised or minimised from its header.
            this.HideMaximizeButton = true;
            this.HideMinimizeButton = true;

            _vm = new CheckDigitalEncoderWindowViewModel();
            this.DataContext = _vm;
            _vm.Window = this;

            // Initial keyboard focus goes to Cancel rather than Apply.
            FocusManager.SetFocusedElement(this, CancelButton);
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            // Any exception in this handler, such as a failed parse, is caught and ignored, and
            // Return is then left unhandled.
            try
            {
                if (e.Key == Key.Return)
                {
                    // An empty box sets Value to null; otherwise the typed text is parsed and
                    // committed without leaving the control.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        DataTransformer _dt = new DataTransformer();
                        (sender as RadNumericUpDown).Value = _dt.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }

                    // Select input text
                    RadNumericUpDown ctl = (RadNumericUpDown)sender;
                    TextBox txt = ctl.ChildrenOfType<TextBox>().FirstOrDefault();
                    txt.SelectAll();

                    // Marks Return as handled only after the value was committed and the text
                    // selected.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs before every close, including the header button. The close is cancelled while
        /// ButtonsEnabled is false; otherwise OnClose runs before the base handling.
        /// </summary>
        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            if (!_vm.ButtonsEnabled)
            {
                args.Cancel = true;
            }
            else
            {
                _vm.OnClose();
            }
            base.OnPreviewClosed(args);
        }
    }
}
