/*
 * Chooses the axis style for chart series. Every IScopeChannel item gets PrimaryChannelStyle
 * whatever its position, and any other item gets null, which leaves the container's default style
 * in place.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace MCTools.ViewModels
{
    class ScopeChannelAxisStyleSelector : StyleSelector
    {
        public override System.Windows.Style SelectStyle(object item, DependencyObject container)
        {
            if (item is MCTools.Models.IScopeChannel)
            {
                return PrimaryChannelStyle;
            }
            else
            {
                return null;
            }
        }

        public Style PrimaryChannelStyle { get; set; }
        public Style SecondaryChannelStyle { get; set; }
        public Style ThirdChannelStyle { get; set; }
        public Style FourthChannelStyle { get; set; }
    }
}
