/*
 * Wires a Telerik window to a ComposerViewModel created for a drive name. The constructor passes
 * the view model this window, the property grid and the macro pane group, then sets it as the
 * DataContext. Pane activation and pane-group selection are forwarded to it as macro selections,
 * F1 and F12 run help and panic commands, and closing the window notifies the view model. Other
 * handlers select editor text after Return.
 */
using MCManager;
using MCManager.Models;
using MCComposer.ViewModels;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Data.PropertyGrid;
using System.Collections.Generic;

namespace MCComposer.Views
{
    public partial class ComposerView : RadWindow 
    {
        #region members
        /// <summary>
        /// Set once in the constructor; every handler forwards to it.
        /// </summary>
        private ViewModels.ComposerViewModel _vm;
        #endregion

        #region constructor
        public ComposerView(string sDriveName)
        {
            //
            // Required to initialize variables
            //
            InitializeComponent();

            //
            // Set icon in window title
            //
            this.IconTemplate = this.Resources["WindowIconTemplate"] as DataTemplate;

            //
            // Set the title and show it in the taskbar
            //
            if (Parent is Window)
            {
                ((Window)Parent).ShowInTaskbar = true;
                ((Window)Parent).Title = Header.ToString();
            }
            
            //
            // Create the viewmodel
            //
            _vm = new ViewModels.ComposerViewModel(sDriveName);
            // These references need InitializeComponent to have run first, because the named
            // controls are created there.
            _vm.Window = this;
            _vm.PropertyGrid = FunctionsPropertyGrid;
            _vm.MacroPanes = MacroEditorPaneGroup;
            MacroEditorPaneGroup.SelectionChanged += new RadSelectionChangedEventHandler(onPaneSelectionChanged);

            //
            // Configure the data context
            //
            DataContext = _vm;
        }
        #endregion

        #region events
        protected override void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
            base.OnPreviewClosed(args);
            // The view model is notified after the base preview handling, without checking whether
            // the args cancelled the close.
            _vm.onWindowClosed();
        }
        
        private void View_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                _vm.InfoLinkCommand.Execute(null);
                e.Handled = true;
            }
            else if (e.Key == Key.F12)
            {
                // F12 goes to the shared Toolbar instance rather than to this window's view model;
                // other keys stay unhandled so they reach their usual targets.
                Toolbar.Instance.OnPanic(null);
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }
        
        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            // The casts throw if the sender is not a Button or its Tag is not a ToolbarButton; a
            // null Tag is skipped.
            ToolbarButton command = (ToolbarButton)(((Button)sender).Tag);
            if (command != null)
            {
                command.ToolbarCommand.Execute(null);
            }

        }

        private void ComposerDocking_ActivePaneChanged(object sender, ActivePangeChangedEventArgs e)
        {
            try
            {
                RadPane pane = e.NewPane;
                if (pane != null)
                {
                    string sPaneName = (string)pane.Header;
                    // Headers other than the three fixed tool panes name macro panes by number.
                    // For example, '12' becomes macro 12 in a two-item list whose second item is
                    // null. A non-numeric header throws, and the catch swallows the exception.
                    if (sPaneName != null && sPaneName != "Menu" && sPaneName != "Functions" && sPaneName != "Current Function Properties")
                    {
                        _vm.AddPaneGroup(pane.PaneGroup);
                        List<object> list = new List<object>();
                        list.Add(Convert.ToUInt16(sPaneName)); list.Add(null);
                        _vm.MacroSelectionCommand.Execute(list);
                        list.Clear();
                    }
                }
            }
            catch (System.Exception)
            {
                // nothing to do
            }
        }

        public void onPaneSelectionChanged(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            IList list = e.AddedItems;
            if (list.Count > 0)
            {
                // Unlike the active-pane path, this passes the header to the view model without
                // converting it to a number.
                RadPane pane = (RadPane)list[0];
                _vm.OnMacroSelection(pane.Header);
            }
        }

        private void FunctionsPropertyGrid_KeyUp(object sender, KeyEventArgs e)
        {
            RadPropertyGrid grid = sender as RadPropertyGrid;
            if (e.Key == Key.Return)
            {
                IEnumerable<PropertyGridField> fields = grid.ChildrenOfType<PropertyGridField>();
                PropertyDefinition propertyDefinition = grid.SelectedPropertyDefinition;
                // Matches the field whose DataContext is the selected property definition, then
                // selects all the text in its first TextBox so that typing replaces the value.
                var selectedField = fields.FirstOrDefault(f => f.DataContext.Equals(propertyDefinition));
                if (selectedField != null)
                {
                    TextBox textBox = selectedField.ChildrenOfType<TextBox>().FirstOrDefault();
                    textBox.SelectAll();
                }
            }
        }

        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (string.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))
                    {
                        (sender as RadNumericUpDown).Value = null;
                    }
                    else
                    {
                        (sender as RadNumericUpDown).Value = Convert.ToDouble((sender as RadNumericUpDown).ContentText);
                    }
                    RadNumericUpDown rad = (RadNumericUpDown)sender;
                    TextBox textBox = rad.ChildrenOfType<TextBox>().FirstOrDefault();
                    textBox.SelectAll();
                    // Marking the key handled keeps Return from also reaching other handlers after
                    // the commit.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        // Close the window on double click of the title icon
        private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton.Equals(MouseButton.Left) && e.ClickCount == 2)
            {
                Close();
            }
        }
        #endregion
    }
}
