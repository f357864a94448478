// Stands in for Telerik UI for WPF (RadMenu, RadMenuItem); this is not Telerik's code. Written from the callers:
// the main menu's items take handlers of (object, RadRoutedEventArgs) for their Click.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadMenu : Menu
    {
    }

    /// <summary>
    /// Menu item whose Click passes RadRoutedEventArgs; its Command runs as a MenuItem's does.
    /// </summary>
    public class RadMenuItem : MenuItem
    {
        public static readonly RoutedEvent RadClickEvent = EventManager.RegisterRoutedEvent(
            "RadClick", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadMenuItem));

        public new event EventHandler<RadRoutedEventArgs> Click
        {
            add { AddHandler(RadClickEvent, value); }
            remove { RemoveHandler(RadClickEvent, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(RadClickEvent, this));
        }
    }
}
