/*
 * Attached behavior that wires Telerik drag-drop handlers onto a RadGridView. Changing IsEnabled
 * runs the change callback, which fetches or creates one behavior per grid from a weak table and
 * then subscribes or unsubscribes the handlers. When a drag starts, the dragged item and a
 * DropIndicationDetails object go into the payload, and the same details object is the drag
 * visual's content. While the pointer is over the grid, those details are reset and no drop effect
 * is offered.
 */
using System.Runtime.CompilerServices;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Controls;
using System.Windows;
using Telerik.Windows.Controls.GridView;
using MCManager.ViewModels.ViewHelpers;

namespace MCSettings.ViewModels.ViewHelpers
{
    public class GridViewDraggableBehavior
    {
        /// <summary>
        /// Registered with a change callback, so setting the value from XAML or code reaches
        /// OnIsEnabledPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(GridViewDraggableBehavior), new PropertyMetadata(new PropertyChangedCallback(OnIsEnabledPropertyChanged)));
        private RadGridView _associatedObject;
        public RadGridView AssociatedObject
        {
            get        {            return _associatedObject;           }            set            {            _associatedObject = value;             }
        }
        /// <summary>
        /// ConditionalWeakTable keys on the grid without keeping it alive, so a behavior is
        /// released together with its grid.
        /// </summary>
        private static ConditionalWeakTable<RadGridView, GridViewDraggableBehavior> instances = new ConditionalWeakTable<RadGridView, GridViewDraggableBehavior>();


        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }
        /// <summary>
        /// When called directly, the final SetValue fires the change callback, which re-enters this
        /// method once; the second SetValue stores an equal value, so no further callback follows.
        /// </summary>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            GridViewDraggableBehavior behavior = (GridViewDraggableBehavior.GetAttachedBehavior(obj as RadGridView));
            behavior.AssociatedObject = obj as RadGridView;
            if (value)
                behavior.Initialize();
            else
                behavior.CleanUp();
            obj.SetValue(IsEnabledProperty, value);
        }
        public static void OnIsEnabledPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            GridViewDraggableBehavior.SetIsEnabled(dependencyObject, (bool)e.NewValue);
        }

        /// <summary>
        /// Returns the grid's existing behavior, or creates one bound to that grid and stores it.
        /// </summary>
        private static GridViewDraggableBehavior GetAttachedBehavior(RadGridView gridview)
        {
            return instances.GetValue(gridview, g => new GridViewDraggableBehavior { AssociatedObject = g });
        }

        protected virtual void Initialize()
        {
            // Unsubscribing first means that running Initialize twice, as happens on a direct
            // SetIsEnabled call, still leaves a single subscription per event.
            UnsubscribeFromDragDropEvents();
            SubscribeToDragDropEvents();
        }
        protected virtual void CleanUp()
        {
            UnsubscribeFromDragDropEvents();
            // Removing the table entry means that enabling again later builds a fresh behavior
            // instance.
            if (this.AssociatedObject != null)
                instances.Remove(this.AssociatedObject);
        }

        private void SubscribeToDragDropEvents()
        {
            DragDropManager.AddDragInitializeHandler(this.AssociatedObject, this.OnDragInitialize);
            DragDropManager.AddGiveFeedbackHandler(this.AssociatedObject, this.OnGiveFeedback);
            DragDropManager.AddDragOverHandler(this.AssociatedObject, this.OnDragOver);
        }

        private void UnsubscribeFromDragDropEvents()
        {
            DragDropManager.RemoveDragInitializeHandler(this.AssociatedObject, this.OnDragInitialize);
            DragDropManager.RemoveGiveFeedbackHandler(this.AssociatedObject, this.OnGiveFeedback);
            DragDropManager.RemoveDragOverHandler(this.AssociatedObject, this.OnDragOver);
        }

        private void OnDragInitialize(object sender, DragInitializeEventArgs e)
        {
            DropIndicationDetails dropDetails = new DropIndicationDetails();

            // The source may be the row or an element inside it, so the code walks up to the
            // nearest GridViewRow; if no row is found, the grid's selected item is dragged
            // instead.
            GridViewRow clickedRow = e.OriginalSource as GridViewRow ?? (e.OriginalSource as FrameworkElement).ParentOfType<GridViewRow>();
            object DataToBeDragged = clickedRow != null ? clickedRow.Item : (sender as RadGridView).SelectedItem;

            dropDetails.CurrentDraggedItem = DataToBeDragged;
            dropDetails.DestinationInfoVisibility = System.Windows.Visibility.Hidden;
            dropDetails.AlreadyAddedInfoVisibility = System.Windows.Visibility.Hidden;
            dropDetails.ExceedCapacityInfoVisibility = System.Windows.Visibility.Hidden;

            IDragPayload payload = DragDropPayloadManager.GeneratePayload(null);
            payload.SetData("DraggedData", DataToBeDragged);
            // OnDragOver reads the details back under the "DropDetails" key, so readers of the
            // payload must use these exact names.
            payload.SetData("DropDetails", dropDetails);

            e.Data = payload;
            e.DragVisual = new DragVisual
            {
                Content = dropDetails,
                ContentTemplate = this.AssociatedObject.Resources["DraggedItemTemplate"] as DataTemplate
            };
            // Shifts the drag visual 12 units right of the press point, so a press at (30, 5)
            // places it at (42, 5).
            e.DragVisualOffset = new Point(e.RelativeStartPoint.X + 12, e.RelativeStartPoint.Y);
            e.AllowedEffects = System.Windows.DragDropEffects.All;
            e.Handled = true;
        }

        private void OnGiveFeedback(object sender, Telerik.Windows.DragDrop.GiveFeedbackEventArgs e)
        {
            // Keeps the plain arrow cursor whatever the current drop effect is.
            e.SetCursor(System.Windows.Input.Cursors.Arrow);
            e.Handled = true;
        }

        private void OnDragOver(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            DropIndicationDetails dropDetails = DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") as DropIndicationDetails;
            // A payload without drop details, such as one from another drag source, is left
            // untouched and not marked handled.
            if (dropDetails == null)
                return;

            dropDetails.CurrentDropPosition = DropIndicationDetails.CustomDropPosition.None;
            dropDetails.CurrentDraggedOverItem = null;
            dropDetails.DestinationInfoVisibility = System.Windows.Visibility.Hidden;
            dropDetails.AlreadyAddedInfoVisibility = System.Windows.Visibility.Hidden;
            dropDetails.ExceedCapacityInfoVisibility = System.Windows.Visibility.Hidden;


            // Offering no effect, after clearing the target and info flags, tells the drag source
            // that nothing can be dropped here.
            e.Effects = System.Windows.DragDropEffects.None;
            e.Handled = true;
        }

    }
}
