/*
 * Picks a grid row style for each ComposerInterruption item according to its IsActive flag,
 * choosing between the two styles set on the selector.
 */
using System.Windows;
using System.Windows.Controls;
using MCComposer.Models;

namespace MCComposer.ViewModels
{
    /// <summary>
    /// For applying different text color to something inside the Grid
    /// </summary>
    public class InterruptionsGridRowStyleSelector : StyleSelector
    {

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is ComposerInterruption)
            {
                ComposerInterruption interrupt = (ComposerInterruption)item;

                if (interrupt.IsActive)
                {
                    return this.ActiveStyle;
                } else
                {
                    return this.NotActiveStyle;
                }
                
 
            }

            // Any other item gets null, so this selector supplies no style for it; an unset style
            // property also yields null.
            return null;
        }

        public Style NotActiveStyle
        { get; set; }

        public Style ActiveStyle
        { get; set; }

        
    }
}
