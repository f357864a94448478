/*
 * Code-behind for the options dialog: the constructor creates its own OptionsWindowViewModel, sets
 * it as DataContext and gives it a back-reference to the window. A list selection passes the
 * chosen item's Tag to the view model, and Return in a numeric box commits the typed text at once.
 */
using System;
using System.Linq;
using Telerik.Windows.Controls;
using MCManager.Models;

namespace MCTools.Views
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : RadWindow
    {
        private ViewModels.OptionsWindowViewModel _vm;

        public OptionsWindow()
        {
            InitializeComponent();
            // Only when the RadWindow is hosted directly in a WPF Window does that host get a
            // taskbar entry and take the header text as its title.
            if (this.Parent is System.Windows.Window)
            {
                var TempWindow = this.Parent as System.Windows.Window;
                TempWindow.ShowInTaskbar = true;
                TempWindow.Title = this.Header.ToString();
            }
            _vm = new ViewModels.OptionsWindowViewModel();
            this.DataContext = _vm;
            _vm.Window = this;
            // Keyboard focus starts on Cancel.
            System.Windows.Input.FocusManager.SetFocusedElement(this, this.CancelButton);
        }

        private void Numeric_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // On Return the typed text is committed: empty text clears the value, anything
                // else is parsed by DataTransformer; the text is then selected for the next entry
                // and Handled stops further handling of the key.
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        var dataTransformer = new DataTransformer();
                        (sender as RadNumericUpDown).Value = dataTransformer.getNumericValueDouble((sender as RadNumericUpDown).ContentText);
                    }
                    RadNumericUpDown numericControl = (RadNumericUpDown)sender;
                    var numericTextBox = numericControl.ChildrenOfType<System.Windows.Controls.TextBox>().FirstOrDefault();
                    numericTextBox.SelectAll();
                    e.Handled = true;
                }
            }
            catch (Exception) { }
        }

        private void optionsListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    // Items whose Tag is null leave CurrentItem unchanged.
                    string curItem = (string)((RadListBoxItem)e.AddedItems[0]).Tag;
                    if (curItem != null)
                    {
                        _vm.CurrentItem = curItem;
                    }
                }
            }
            catch (Exception) { }    
        }

    }
}
