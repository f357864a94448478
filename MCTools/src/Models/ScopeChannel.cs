/*
 * Declares the contract each plotted channel offers to the scope charts and the channel grid: its
 * points, register kind, units, colour, visibility, the chart it is assigned to, whether it can be
 * deleted, and a command back to its chart view.
 */
using System;
using MCManager.Models;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;

namespace MCTools.Models
{
    public enum OperationType
    {
        Sub
    };

    public interface IScopeChannel
    {
        string DisplayName { get; }
        string ChannelType { get; }
        RadObservableCollection<ScopeChartPoint> ChartPoints { get; set; }
        RegisterType Type { get; }
        string Units { get; set; }
        string TimeUnits { get; set; }
        Color Color { get; set; }
        SolidColorBrush ChannelBrush { get; }
        bool IsHidden { get; set; }
        Visibility Visible { get; }
        bool ChannelEnabled { get; set; }
        string SelectedChart { get; set; }
        string DeleteImage { get; }
        bool DeleteEnabled { get; set; }
        ICommand CallChartViewDelegateCommand { get; set; }
    }
}
