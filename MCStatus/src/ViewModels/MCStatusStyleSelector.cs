/*
 * Picks a cell style for the state rows: ActiveStateCellStyle when the row's Active flag is set,
 * NormalCellStyle otherwise, and null for any other item so that the default style applies.
 */
using System.Windows.Controls;
using MCStatus.Models;

namespace MCStatus.ViewModels
{
    public class MCStatusStyleSelector : StyleSelector
    {
        public override System.Windows.Style SelectStyle(object item,
                              System.Windows.DependencyObject container)
        {
            if (item is MCState)
            {
                MCState state = (MCState)item;

                if (state.Active == true)
                {
                    return ActiveStateCellStyle;
                }
                else
                {
                    return NormalCellStyle;
                }
            }

            return null;
        }

        public System.Windows.Style NormalCellStyle { get; set; }
        public System.Windows.Style ActiveStateCellStyle { get; set; }
    }
}
