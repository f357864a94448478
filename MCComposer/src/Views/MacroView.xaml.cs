/*
 * Code-behind for a WPF control that lists one composer macro's functions in a Telerik RadGridView
 * and passes user actions to a MacroViewModel. The constructor builds that view model, hands it
 * the grid and makes it the DataContext, so bindings and handlers share one instance. The Left
 * Ctrl key state decides how selection and focus changes are handled.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MCComposer.Models;
using MCComposer.ViewModels;
using MCManager.Models;
using Telerik.Windows.Controls;
using System.Collections.ObjectModel;

namespace MCComposer.Views
{
    /// <summary>
    /// Interaction logic for MacroView.xaml
    /// </summary>
    public partial class MacroView : UserControl
    {
        private MacroViewModel _vm;

        public MacroView(RadWindow composerWindow, MotionController mc, ComposerMacro macro, ICommand macroSelectionCommand, ICommand sizeRecalcCommand, ICommand functionSelectionCommand, OnChangedValuesDelegate functionValesDelegate)
        {
            this.InitializeComponent();
            _vm = new MacroViewModel(composerWindow, mc, macro, macroSelectionCommand, sizeRecalcCommand, functionSelectionCommand, functionValesDelegate);
            _vm.GridView = this.MacroGridView;
            this.DataContext = _vm;
        }

        public void RefreshFunctions()
        {
            if (_vm!=null)
                _vm.UpdateFunctions();

        }

        public void OnClose()
        {
            _vm.OnClose();
        }

        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            // Each toolbar button holds its ToolbarButton model in Tag; if Tag holds another type,
            // tb is null and the click is ignored.
            ToolbarButton tb = ((sender as Button).Tag as ToolbarButton);
            if (tb != null)
            {
                
                    // The command parameter depends on the button: the view model's chosen
                    // function type for adding, the grid's selected rows for deleting, and null
                    // for every other button.
                    switch (tb.Name)
                    {
                        case "AddFunctionButton":
                            tb.ToolbarCommand.Execute(_vm.SelectedFunctionType);
                            break;
                    case "DeleteButton":
                        ObservableCollection<object> selectedItems = MacroGridView.SelectedItems;
                        if (selectedItems != null)
                            tb.ToolbarCommand.Execute(selectedItems);
                        break;

                    default:
                            tb.ToolbarCommand.Execute(null);
                            break;
                    }
            }
               
          
        }

        private void MacroGridView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _vm.SelectMacro();
        }

        private void MacroGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {

            // Only changes that add at least one row are handled; pure deselections do nothing
            // here.
            if (e.AddedItems != null && (e.AddedItems as System.Collections.ObjectModel.ReadOnlyCollection<object>).Count > 0)
            {
                // While Left Ctrl is held, the view model's function is updated only when the grid
                // reports no selected rows, so extending a multi-selection keeps the current
                // function.
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    if((sender as RadGridView).SelectedItems.Count==0)
                    {
                        IComposerFunction f = (e.AddedItems as System.Collections.ObjectModel.ReadOnlyCollection<object>).First() as IComposerFunction;
                        if (_vm.SelectedFunction != f)
                        {
                            _vm.SelectFunction(f);
                        }
                    }
                }
                else
                { 
                    IComposerFunction f= (e.AddedItems as System.Collections.ObjectModel.ReadOnlyCollection<object>).First() as IComposerFunction;
                    // Skips the call when the first added row is already the selected function.
                    if (_vm.SelectedFunction != f)
                    {
                        _vm.SelectFunction(f);
                    }
                }
            }
                
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the row's function; any other type passes null.
            if (_vm!=null)
            _vm.ActivateFunction((sender as CheckBox).Tag as IComposerFunction);
        }

        private void MacroGridView_LostFocus(object sender, RoutedEventArgs e)
        {
            // Holding Left Ctrl keeps the selection when focus leaves; otherwise every row is
            // unselected.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl))
                MacroGridView.UnselectAll();
        }

        private void MacroGridView_GotFocus(object sender, RoutedEventArgs e)
        {
           // Without Left Ctrl, focusing the grid selects the whole macro, as a mouse-up does.
           if (!Keyboard.IsKeyDown(Key.LeftCtrl))
            _vm.SelectMacro();

        }
    }
}
