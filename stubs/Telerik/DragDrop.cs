// Stands in for Telerik UI for WPF (Telerik.Windows.DragDrop); this is not Telerik's code. Written from the callers:
// the handlers run on WPF's own drag and drop, with the payload carried in a WPF DataObject.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.DragDrop
{
    public delegate void DragInitializeEventHandler(object sender, DragInitializeEventArgs e);

    public delegate void GiveFeedbackEventHandler(object sender, GiveFeedbackEventArgs e);

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    /// <summary>
    /// Attaches drag and drop handlers to elements. A left-button drag from an element with a DragInitialize
    /// handler starts a WPF drag of the Data that handler sets; DragOver, Drop and GiveFeedback handlers run on
    /// the WPF events of the same name. The DragVisual is not shown: WPF shows its drag cursor.
    /// </summary>
    public static class DragDropManager
    {
        public static readonly RoutedEvent DragInitializeEvent = EventManager.RegisterRoutedEvent(
            "DragInitialize", RoutingStrategy.Bubble, typeof(DragInitializeEventHandler), typeof(DragDropManager));

        private static readonly Dictionary<Tuple<DependencyObject, Delegate>, Action> Detachers =
            new Dictionary<Tuple<DependencyObject, Delegate>, Action>();

        public static void AddDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler)
        {
            UIElement source = (UIElement)element;
            Point start = new Point();
            object startSource = null;
            MouseButtonEventHandler down = delegate(object sender, MouseButtonEventArgs e)
            {
                start = e.GetPosition(source);
                startSource = e.OriginalSource;
            };
            MouseEventHandler move = delegate(object sender, MouseEventArgs e)
            {
                Vector moved = e.GetPosition(source) - start;
                if (startSource == null || e.LeftButton != MouseButtonState.Pressed
                    || (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                        && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
                {
                    return;
                }
                DragInitializeEventArgs args = new DragInitializeEventArgs(startSource, start);
                startSource = null;
                handler(source, args);
                if (args.Data != null)
                {
                    DragPayload payload = args.Data as DragPayload;
                    System.Windows.DragDrop.DoDragDrop(source, payload != null ? payload.DataObject : args.Data, args.AllowedEffects);
                }
            };
            source.PreviewMouseLeftButtonDown += down;
            source.PreviewMouseMove += move;
            Attach(element, handler, delegate
            {
                source.PreviewMouseLeftButtonDown -= down;
                source.PreviewMouseMove -= move;
            });
        }

        public static void RemoveDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler)
        {
            Detach(element, handler);
        }

        public static void AddGiveFeedbackHandler(DependencyObject element, GiveFeedbackEventHandler handler)
        {
            UIElement source = (UIElement)element;
            System.Windows.GiveFeedbackEventHandler feedback = delegate(object sender, System.Windows.GiveFeedbackEventArgs e)
            {
                GiveFeedbackEventArgs args = new GiveFeedbackEventArgs(e);
                handler(sender, args);
                e.Handled = args.Handled;
            };
            source.GiveFeedback += feedback;
            Attach(element, handler, delegate { source.GiveFeedback -= feedback; });
        }

        public static void RemoveGiveFeedbackHandler(DependencyObject element, GiveFeedbackEventHandler handler)
        {
            Detach(element, handler);
        }

        public static void AddDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            AddDropTargetHandler(element, handler, System.Windows.DragDrop.DragOverEvent);
        }

        public static void RemoveDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            Detach(element, handler);
        }

        public static void AddDropHandler(DependencyObject element, DragEventHandler handler)
        {
            AddDropTargetHandler(element, handler, System.Windows.DragDrop.DropEvent);
        }

        public static void RemoveDropHandler(DependencyObject element, DragEventHandler handler)
        {
            Detach(element, handler);
        }

        private static void AddDropTargetHandler(DependencyObject element, DragEventHandler handler, RoutedEvent routedEvent)
        {
            UIElement target = (UIElement)element;
            target.AllowDrop = true;
            System.Windows.DragEventHandler wpfHandler = delegate(object sender, System.Windows.DragEventArgs e)
            {
                DragEventArgs args = new DragEventArgs(e);
                handler(sender, args);
                e.Effects = args.Effects;
                e.Handled = args.Handled;
            };
            target.AddHandler(routedEvent, wpfHandler);
            Attach(element, handler, delegate { target.RemoveHandler(routedEvent, wpfHandler); });
        }

        private static void Attach(DependencyObject element, Delegate handler, Action detach)
        {
            Detach(element, handler);
            Detachers[Tuple.Create(element, handler)] = detach;
        }

        private static void Detach(DependencyObject element, Delegate handler)
        {
            Tuple<DependencyObject, Delegate> key = Tuple.Create(element, handler);
            Action detach;
            if (Detachers.TryGetValue(key, out detach))
            {
                detach();
                Detachers.Remove(key);
            }
        }
    }

    /// <summary>
    /// Makes and reads drag payloads: named pieces of data carried by a drag.
    /// </summary>
    public static class DragDropPayloadManager
    {
        public static IDragPayload GeneratePayload(object dataConverter)
        {
            return new DragPayload();
        }

        /// <summary>
        /// The piece of the dragged data stored under the format name, or null.
        /// </summary>
        public static object GetDataFromObject(object data, string format)
        {
            DragPayload payload = data as DragPayload;
            IDataObject dataObject = payload != null ? payload.DataObject : data as IDataObject;
            return dataObject != null && dataObject.GetDataPresent(format) ? dataObject.GetData(format) : null;
        }
    }

    public interface IDragPayload
    {
        void SetData(string format, object value);
    }

    internal class DragPayload : IDragPayload
    {
        internal readonly DataObject DataObject = new DataObject();

        public void SetData(string format, object value)
        {
            DataObject.SetData(format, value);
        }
    }

    /// <summary>
    /// Start of a drag: the handler sets the Data to drag and the effects allowed.
    /// </summary>
    public class DragInitializeEventArgs : RoutedEventArgs
    {
        internal DragInitializeEventArgs(object originalSource, Point relativeStartPoint)
            : base(DragDropManager.DragInitializeEvent, originalSource)
        {
            RelativeStartPoint = relativeStartPoint;
            AllowedEffects = DragDropEffects.All;
        }

        public object Data { get; set; }

        /// <summary>
        /// Kept only: WPF shows its own drag cursor.
        /// </summary>
        public object DragVisual { get; set; }

        public Point DragVisualOffset { get; set; }

        public Point RelativeStartPoint { get; private set; }

        public DragDropEffects AllowedEffects { get; set; }
    }

    /// <summary>
    /// A drag over or a drop on an element.
    /// </summary>
    public class DragEventArgs : RoutedEventArgs
    {
        private readonly System.Windows.DragEventArgs _args;

        internal DragEventArgs(System.Windows.DragEventArgs args)
            : base(args.RoutedEvent, args.OriginalSource)
        {
            _args = args;
            Effects = args.Effects;
        }

        public object Data
        {
            get { return _args.Data; }
        }

        public DragDropEffects Effects { get; set; }

        public Point GetPosition(IInputElement relativeTo)
        {
            return _args.GetPosition(relativeTo);
        }
    }

    public class GiveFeedbackEventArgs : RoutedEventArgs
    {
        private readonly System.Windows.GiveFeedbackEventArgs _args;

        internal GiveFeedbackEventArgs(System.Windows.GiveFeedbackEventArgs args)
            : base(args.RoutedEvent, args.OriginalSource)
        {
            _args = args;
        }

        /// <summary>
        /// Shows this cursor instead of the default drag cursors.
        /// </summary>
        public void SetCursor(Cursor cursor)
        {
            _args.UseDefaultCursors = false;
            Mouse.SetCursor(cursor);
        }
    }

    /// <summary>
    /// The element shown under the mouse while dragging; kept only (see DragInitializeEventArgs.DragVisual).
    /// </summary>
    public class DragVisual : ContentControl
    {
    }
}
