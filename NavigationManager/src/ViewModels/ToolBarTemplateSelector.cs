/*
 * Picks the data template for each toolbar entry from its model type, checking ToolbarButton,
 * ToolbarSeparator, ToolbarNumericBox and then ToolbarTextBox. The templates come from the four
 * properties, which are set from XAML.
 */
using System.Windows;
using System.Windows.Controls;

using MCManager.Models;

namespace NavigationManager.ViewModels
{
    public class ToolBarTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ToolbarButton)
                return ButtonTemplate;
            else if (item is ToolbarSeparator)
                return SeparatorTemplate;
            else if (item is ToolbarNumericBox)
                return NumericBoxTemplate;
            else if (item is ToolbarTextBox)
                return TextBoxTemplate;

            // Any other item type returns null, which leaves WPF to display the item without one
            // of these templates.
            return null;
        }

        public DataTemplate ButtonTemplate { get; set; }
        public DataTemplate SeparatorTemplate { get; set; }
        public DataTemplate NumericBoxTemplate { get; set; }
        public DataTemplate TextBoxTemplate { get; set; }
    }
}
