/*
 * Picks a WPF cell style per data item from that item's flags: one selector checks whether a
 * DigitalHallsState is active, the other whether a CurrentRangeValue is selected and synched. Both
 * hand other item types to the base selector. The styles are plain settable properties and stay
 * null until assigned, so an unassigned style yields no style for the cell.
 */
using System.Windows.Controls;
using System.Windows;
using MCSettings.Models;

namespace MCSettings.ViewModels
{
    public class SensorDigitalHallsStyleSelector : StyleSelector
    {
        public override System.Windows.Style SelectStyle(object item, DependencyObject container)
        {
            if(item is DigitalHallsState)
            {
                DigitalHallsState s = (item as DigitalHallsState);
                // Only IsActive is read, so any inactive state gets NormalCellStyle.
                if(s.IsActive)
                {
                    return this.ActiveStateCellStyle;
                }
                return this.NormalCellStyle;
            }
            // The base StyleSelector returns null, leaving the container's default style in place.
            return base.SelectStyle(item, container);
        }

        public System.Windows.Style NormalCellStyle
        {
            get;
            set;
        }

        public System.Windows.Style ActiveStateCellStyle
        {
            get;
            set;
        }
    }

    public class PowerRangeCellStyleSelector : StyleSelector
    {
        public override System.Windows.Style SelectStyle(object item, DependencyObject container)
        {
            if (item is CurrentRangeValue)
            {
                CurrentRangeValue r = (item as CurrentRangeValue);
                // An unselected value also falls to SynchedStyle, so NotSynchedStyle marks only a
                // value that is selected but not synched.
                if (r.IsSelected)
                {
                    if (r.IsSynched)
                        return this.SynchedStyle;
                    else
                        return this.NotSynchedStyle;
                }
                else
                {
                    return this.SynchedStyle;
                }
            }
            return base.SelectStyle(item, container);
        }

        public System.Windows.Style SynchedStyle
        {
            get;
            set;
        }

        public System.Windows.Style NotSynchedStyle
        {
            get;
            set;
        }
    }
}
