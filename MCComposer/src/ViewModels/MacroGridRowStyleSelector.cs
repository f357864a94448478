/*
 * Chooses the row style for the macro grid. A composer function gets the active or inactive style
 * according to its Active flag. Any other item gets null, leaving the grid's default style.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MCComposer.Models;

namespace MCComposer.ViewModels
{
    public class MacroGridRowStyleSelector : StyleSelector
    {
        /// <summary>
        /// If a style property is left unset, rows of that state also get null.
        /// </summary>
        public Style NotExpandableNotActiveStyle { get; set; }
        public Style NotExpandableActiveStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            

            if (item is IComposerFunction)
            {
                IComposerFunction function = (IComposerFunction)item;
                EFunctionType type = function.Type;

                

                    if (function.Active)
                    {
                        return NotExpandableActiveStyle;
                    }
                    else
                    {
                        return NotExpandableNotActiveStyle;
                    }
                
                
            }
            return null;

        }

    }
}
