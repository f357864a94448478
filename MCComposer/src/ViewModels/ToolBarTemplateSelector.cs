using System.Windows;
using System.Windows.Controls;

namespace MCComposer.ViewModels
{
    public class ToolBarTemplateSelector : DataTemplateSelector
    {

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            // The data context is a toolbar item object
            // depending on the type of the element being
            // added to the Toolbar control.

            if (item is MCManager.Models.ToolbarButton)
            {
                return ButtonTemplate;
            }

            if (item is MCManager.Models.ToolbarSeparator)
            {
                return SeparatorTemplate;
            }

            if (item is MCManager.Models.ToolbarCombobox)
            {
                return ComboboxTemplate;
            }

            if (item is MCManager.Models.ToolbarNumericBox)
            {
                return NumericBoxTemplate;
            }

            if (item is MCManager.Models.ToolbarTextBox)
            {
                return TextBoxTemplate;
            }
            // Null is returned if item is none of these.
            return null;
        }

        public DataTemplate ButtonTemplate
        { get; set; }

        public DataTemplate SeparatorTemplate
        { get; set; }

        public DataTemplate ComboboxTemplate
        { get; set; }

        public DataTemplate NumericBoxTemplate
        { get; set; }

        public DataTemplate TextBoxTemplate
        { get; set; }


    }
}
