/*
 * Picks a style for one macro-slot button from the button's number and the current online
 * controller's macro info. A slot counts as used when its entry has more than zero instructions,
 * and slot 0 gets its own start variants of the used and free styles. In design mode the free
 * start style is returned and no controller is looked up.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MCComposer.Models;
using MCLocalization;
using MCManager.Models;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace MCComposer.ViewModels
{
    internal class DriveMacrosGridStyleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            RadButton rb = values[0] as RadButton;

            if ((Boolean)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                return rb.TryFindResource("MacroSelectionStartFreeButtonStyle") as Style;
            }

            MotionController mcc = MCManagerClass.Instance.getOnlineMCByName(MCManagerClass.Instance.CurrentDriveInfo.Name);
            // The button text must be a decimal number that fits in UInt16. For example, "3"
            // selects entry 3, and non-numeric text throws.
            UInt16 index = System.Convert.ToUInt16((string)rb.Content);
            
            // An index past the end of the list throws, while a null entry is shown as free.
            DriveMacroInfo info = mcc.MacrosInfoData.ElementAt(index);
            if (info != null && info.MacroInstructionsCount > 0)
            {

                if (index == 0)
                {
                    return rb.TryFindResource("MacroSelectionStartUsedButtonStyle") as Style;
                }
                else
                {
                    return rb.TryFindResource("MacroSelectionUsedButtonStyle") as Style;
                }
            }
            else
            {
                if (index == 0)
                {
                    return rb.TryFindResource("MacroSelectionStartFreeButtonStyle") as Style;
                }
                else
                {
                    return rb.TryFindResource("MacroSelectionFreeButtonStyle") as Style;
                }
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion runs in one direction only.
            throw new NotSupportedException();
        }
    }
}
