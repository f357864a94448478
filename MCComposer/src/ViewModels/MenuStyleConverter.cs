using System;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using MCComposer.Models;

namespace MCComposer.ViewModels
{
    class MenuStyleConverter : IMultiValueConverter
    {
        /*  ==============================
         *  Description: Method to links the buttons styles in the view with the
         *  interface depends on they are used or not
         *  @return an appropiate style
         *  ==============================
         */
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //get the target button
            RadButton macroButton = values[0] as RadButton;
            UInt16 u16MacroNumber = System.Convert.ToUInt16((String)macroButton.Content);
            // if files is loaded
            if (macroButton.Tag != null)
            {
                // if macro function returns anything the style must be the freebutton style
                ObservableCollection<IComposerFunction> macroFunctions = ((ComposerFile)macroButton.Tag).GetMacro(u16MacroNumber).Functions;
                if (macroFunctions != null && macroFunctions.Count > 0)
                {
                    if (u16MacroNumber == 0)
                        return macroButton.TryFindResource("MacroSelectionStartUsedButtonStyle");
                    else
                        return macroButton.TryFindResource("MacroSelectionUsedButtonStyle");
                }
                // The function is empty, set selection free button
                else if (u16MacroNumber == 0)
                        return macroButton.TryFindResource("MacroSelectionStartFreeButtonStyle");
                else
                      return macroButton.TryFindResource("MacroSelectionFreeButtonStyle");
            }
            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
