/*
 * Runs the hall check window. The constructor creates the view model, gives it this window, and
 * focuses Cancel. Enter in a numeric box commits the typed text and selects it. A close is refused
 * while the view model reports its buttons disabled; otherwise the view model's close handling
 * runs before the base close.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MCSettings.ViewModels;
using MCManager.Models;
using Telerik.Windows.Controls.GridView;

namespace MCSettings.Views
{
    public partial class CheckDigitalHallsWindow : RadWindow
    {
        private CheckDigitalHallsWindowViewModel _vm;

        public CheckDigitalHallsWindow()
        {
            InitializeComponent();
            this.HideMaximizeButton = true;
            this.HideMinimizeButton = true;
            _vm = new CheckDigitalHallsWindowViewModel();
            DataContext = _vm;
            _vm.Window = this;
            FocusManager.SetFocusedElement(this, CancelButton);
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Empty text clears the value to null instead of parsing, so the box can hold
                    // no number at all.
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                        (sender as RadNumericUpDown).Value = null;
                    else
                    {
                        // Otherwise the typed text is parsed by getNumericValueDouble and written
                        // back as the value, which commits it on Enter.
                        DataTransformer dataTransformer = new DataTransformer();
                        (sender as RadNumericUpDown).Value = dataTransformer.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    RadNumericUpDown radNumericSender = (RadNumericUpDown)sender;
                    var textBox = radNumericSender.ChildrenOfType<TextBox>().FirstOrDefault();
                    // Selecting all lets the next typing replace the committed number, and marking
                    // the key handled keeps Enter from going further.
                    textBox.SelectAll();
                    e.Handled = true;
                }
            }
            catch(Exception)
            { }
        }

        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            // With the buttons locked the close is cancelled and OnClose is skipped; the base
            // handler still runs either way.
            if (_vm.ButtonsEnabled == false)
                args.Cancel = true;
            else
                _vm.OnClose();

            base.OnPreviewClosed(args);
        }
    }
}
