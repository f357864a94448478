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
            RadButton bAux = values[0] as RadButton;
            UInt16 u16Mcro = System.Convert.ToUInt16((String)bAux.Content);
            // if files is loaded
            if (bAux.Tag != null)
            {
                // if macro function returns anything the style must be the freebutton style
                ObservableCollection<IComposerFunction> funCol = ((ComposerFile)bAux.Tag).GetMacro(u16Mcro).Functions;
                if (funCol != null && funCol.Count > 0)
                {
                    if (u16Mcro == 0)
                        return bAux.TryFindResource("MacroSelectionStartUsedButtonStyle");
                    else
                        return bAux.TryFindResource("MacroSelectionUsedButtonStyle");
                }
                // The function is empty, set selection free button
                else if (u16Mcro == 0)
                        return bAux.TryFindResource("MacroSelectionStartFreeButtonStyle");
                else
                      return bAux.TryFindResource("MacroSelectionFreeButtonStyle");
            }
            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
