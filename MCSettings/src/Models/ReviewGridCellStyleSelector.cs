/*
 * Picks a style for each review grid cell from its row item. A ValueInfo item gets one of the two
 * assigned styles depending on its IsSync flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace MCSettings.Models
{
    public class ReviewGridCellStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is ValueInfo)
            {
                ValueInfo vi = (ValueInfo)item;
                if (vi.IsSync)
                {
                    return SyncrhonizedCellStyle;
                }
                else
                {
                    return NotSyncrhonizedCellStyle;
                }
            }
            // Items of any other type get no style from this selector.
            return null;
        }

        public Style SyncrhonizedCellStyle { get; set; }
        public Style NotSyncrhonizedCellStyle { get; set; }
    }
}
