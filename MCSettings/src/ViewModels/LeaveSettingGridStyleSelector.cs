/*
 * Picks each row's style: a ValueInfo item gets ActiveStyle when its IsActive flag is true,
 * otherwise NotActiveStyle; both styles are set from outside.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MCSettings.Models;

namespace MCSettings.ViewModels
{
    // This class is for the KeyValue list in Leave Settings page.
    public class LeaveSettingGridStyleSelector : StyleSelector
    {
        public Style NotActiveStyle { get; set; }
        public Style ActiveStyle { get; set; }
        public override Style SelectStyle(Object item, DependencyObject container)
        {
            if (item is ValueInfo)
            {
                ValueInfo info = item as ValueInfo;
                if (info.IsActive) return ActiveStyle;
                else return NotActiveStyle;
            }
            // Items that are not ValueInfo, including null, get no style from this selector, so
            // the default style applies.
            return null;
        }
    }
}
