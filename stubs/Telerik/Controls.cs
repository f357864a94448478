// Stands in for Telerik UI for WPF (simple controls, RadRoutedEventArgs, tree helpers); this is not Telerik's code.
// Written from the callers: each control is the WPF control it extends, with the few members the callers use.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Telerik.Windows
{
    /// <summary>
    /// Routed event arguments of the Telerik events.
    /// </summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    /// <summary>
    /// Toggle button that raises Activate after each click, once IsChecked has changed.
    /// </summary>
    public class RadToggleButton : ToggleButton
    {
        public static readonly RoutedEvent ActivateEvent = EventManager.RegisterRoutedEvent(
            "Activate", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadToggleButton));

        public event EventHandler<RadRoutedEventArgs> Activate
        {
            add { AddHandler(ActivateEvent, value); }
            remove { RemoveHandler(ActivateEvent, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(ActivateEvent, this));
        }
    }

    public class RadComboBox : ComboBox
    {
    }

    public class RadComboBoxItem : ComboBoxItem
    {
    }

    public class RadListBox : ListBox
    {
    }

    public class RadListBoxItem : ListBoxItem
    {
    }

    /// <summary>
    /// Expander whose Expanded and Collapsed events carry RadRoutedEventArgs.
    /// </summary>
    public class RadExpander : Expander
    {
        public static readonly new RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent(
            "Expanded", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadExpander));

        public static readonly new RoutedEvent CollapsedEvent = EventManager.RegisterRoutedEvent(
            "Collapsed", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadExpander));

        public new event EventHandler<RadRoutedEventArgs> Expanded
        {
            add { AddHandler(ExpandedEvent, value); }
            remove { RemoveHandler(ExpandedEvent, value); }
        }

        public new event EventHandler<RadRoutedEventArgs> Collapsed
        {
            add { AddHandler(CollapsedEvent, value); }
            remove { RemoveHandler(CollapsedEvent, value); }
        }

        protected override void OnExpanded()
        {
            base.OnExpanded();
            RaiseEvent(new RadRoutedEventArgs(ExpandedEvent, this));
        }

        protected override void OnCollapsed()
        {
            base.OnCollapsed();
            RaiseEvent(new RadRoutedEventArgs(CollapsedEvent, this));
        }
    }

    public class RadWatermarkTextBox : TextBox
    {
    }

    public class RadProgressBar : ProgressBar
    {
    }

    public class RadToolTip : ToolTip
    {
    }

    /// <summary>
    /// Palette choice of a colour picker. A class rather than an enum, so a dependency property of this type may
    /// default to null as ScopeRadColorPickerColumn registers it.
    /// </summary>
    public sealed class ColorPreset
    {
    }

    /// <summary>
    /// Colour picker holding the selected colour; the stand-in has no palette drop-down.
    /// </summary>
    public class RadColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(RadColorPicker), new PropertyMetadata(Colors.Black));

        public ColorPreset MainPalette { get; set; }

        public Visibility NoColorVisibility { get; set; }
    }

    /// <summary>
    /// Walks the element trees: ParentOfType up, ChildrenOfType down through the visual tree.
    /// </summary>
    public static class ParentOfTypeExtensions
    {
        /// <summary>
        /// Returns the nearest ancestor of type T (visual parent first, else logical parent), or null.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }
            return (T)parent;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;
            if (element is Visual || element is Visual3D)
            {
                parent = VisualTreeHelper.GetParent(element);
            }
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>
        /// Returns the visual descendants of type T, nearest first, applying templates on the way.
        /// </summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            List<T> found = new List<T>();
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                FrameworkElement fe = current as FrameworkElement;
                if (fe != null)
                {
                    fe.ApplyTemplate();
                }
                if (current is Visual || current is Visual3D)
                {
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                    {
                        DependencyObject child = VisualTreeHelper.GetChild(current, i);
                        if (child is T)
                        {
                            found.Add((T)child);
                        }
                        queue.Enqueue(child);
                    }
                }
            }
            return found;
        }
    }

    /// <summary>
    /// Builds the plain control templates the stand-in controls need.
    /// </summary>
    internal static class Templates
    {
        internal static ControlTemplate Make(Type targetType, FrameworkElementFactory root)
        {
            ControlTemplate template = new ControlTemplate(targetType);
            template.VisualTree = root;
            template.Seal();
            return template;
        }

        /// <summary>
        /// A template that shows only the content on the background (for RadWindow and RadPane, whose header is
        /// shown elsewhere).
        /// </summary>
        internal static ControlTemplate ContentOnly(Type targetType)
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            return Make(targetType, border);
        }
    }
}
