/*
 * Code-behind for a toolbar view bound to the shared Toolbar singleton. A button click reads the
 * ToolbarButton stored in the button's Tag. It then either asks the WindowsManager singleton to
 * open a named tool window for the toolbar's current drive, or runs that button's own command.
 * Numeric fields commit their typed text on Enter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MCManager.Models;
using System.Windows.Input;
using Telerik.Windows.Controls;




 

namespace NavigationManager.Views
{
    /// <summary>
    /// Interaction logic for ToolbarView.xaml
    /// </summary>
    public partial class ToolbarView : UserControl
    {
        
        /// <summary>
        /// Initialize the component.
        /// </summary>
        public ToolbarView()
        {
            
            InitializeComponent();
           
  
                var obj = MCManager.Models.Toolbar.Instance;
                // Bindings in the view resolve against this one shared instance, so every toolbar
                // view shows the same state.
                this.DataContext = obj;
        }

        
      
         





        /// <summary>
        /// Toolbar buttons
        /// </summary>
        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must hold a ToolbarButton, or this cast throws.
            var tool = (ToolbarButton)((Button)sender).Tag;
            // Names are checked before the command, so a matching name opens its window even when
            // ToolbarCommand is set; an unmatched name with no command does nothing.
            if (tool.Name == "ScopeButton")
                NavigationManager.Models.WindowsManager.Instance.createWindow("Scope", Toolbar.Instance.CurrentDrive);
            else if (tool.Name == "MotionButton")
                NavigationManager.Models.WindowsManager.Instance.createWindow("Motion", Toolbar.Instance.CurrentDrive);
            else if (tool.Name == "ComposerButton")
                NavigationManager.Models.WindowsManager.Instance.createWindow("Composer", Toolbar.Instance.CurrentDrive);
            else if (tool.Name == "UnitsButton")
                NavigationManager.Models.WindowsManager.Instance.createWindow("UnitsConverter", Toolbar.Instance.CurrentDrive);


   
            else if (tool.ToolbarCommand != null)
                tool.ToolbarCommand.Execute(null); 
        }




        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            // A parse or lookup exception is swallowed, so the value stays as it was.
            try
            {

                if (e.Key == Key.Return) 
                {
                    // Empty text clears the value to null; otherwise the text is parsed in the
                    // current culture, so "2.5" gives 2.5 where the decimal separator is a dot.
                    if (String.IsNullOrEmpty((sender as RadNumericUpDown).ContentText))           
                        (sender as RadNumericUpDown).Value = null;
                    else
                        (sender as RadNumericUpDown).Value = System.Convert.ToDouble((sender as RadNumericUpDown).ContentText);




                    RadNumericUpDown numeric = (RadNumericUpDown)sender;
                    TextBox tempTextBox = numeric.ChildrenOfType<TextBox>().FirstOrDefault();
                    tempTextBox.SelectAll();
                    // Marks Enter as consumed so the control does no further handling of it.
                    e.Handled = true;
                    

                }

            }
            catch (Exception )
            { }
        }

       
   



    }
}
