/*
 * Lets a RadGridView accept dragged MCObject items into its bound list while keeping the summed
 * DataByteSize of the list within 8 bytes. Setting the attached IsEnabled property fetches or
 * creates one behavior per grid, held in a ConditionalWeakTable, and then either subscribes it to
 * the Telerik drag-drop events or unsubscribes it and drops it from the table. During a drag,
 * OnDragOver reads the "DraggedData" and "DropDetails" payloads, chooses a drop position and sets
 * visibility flags on the shared DropIndicationDetails, and refuses the drop by setting Effects to
 * None. OnDrop then reads the same payloads, including the position stored during drag over, and
 * edits the ItemsSource list in place.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using MCManager.Models;
using MCManager.ViewModels.ViewHelpers;
using System;
using System.Collections;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
using GiveFeedbackEventArgs = Telerik.Windows.DragDrop.GiveFeedbackEventArgs;
using DragDropEffects = System.Windows.DragDropEffects;

namespace MCSettings.ViewModels.ViewHelpers
{
    /// <summary>
    /// Provides a behavior class for attaching new drag over features to a radgridview.
    /// Provides attached properties for indicating properties of the behavior.
    /// </summary>
    public class GridViewDroppableBehavior
    {
        /// <summary>
        /// Backing field for the grid whose drag-drop events this instance handles; the add and
        /// remove handler calls all pass it as the target element.
        /// </summary>
        Telerik.Windows.Controls.RadGridView _associatedObject;

        public Telerik.Windows.Controls.RadGridView AssociatedObject
        {
            get { return _associatedObject; }
            set { _associatedObject = value; }
        }

        /// <summary>
        /// Remembers behavior instances that are being applied to different radgridview instances
        /// </summary>
        static ConditionalWeakTable<RadGridView, GridViewDroppableBehavior> instances;
        /// <summary>
        /// Attached bool property registered in the static constructor; changing it routes through
        /// OnIsEnabledPropertyChanged into SetIsEnabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty;

        /// <summary>
        /// Defines allowed amount of bytes to be mapped within a mapping table
        /// </summary>
        private const byte MAX_BYTE_MAPPING_CAPACITY = 8;
        /// <summary>
        /// Registers the attached property with a change callback and creates the per-grid instance
        /// table before any grid can set IsEnabled.
        /// </summary>
        static GridViewDroppableBehavior()
        {
            IsEnabledProperty = DependencyProperty.RegisterAttached(
              "IsEnabled",
              typeof(bool),
              typeof(GridViewDroppableBehavior),
              new PropertyMetadata(OnIsEnabledPropertyChanged));

            // The table's keys are the grids themselves, and a ConditionalWeakTable key does not
            // keep its grid alive, so a grid that is discarded without clearing IsEnabled can
            // still be collected.
            instances = new ConditionalWeakTable<RadGridView, GridViewDroppableBehavior>();
        }

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            // Reuses the instance already stored for this grid, or creates one, so repeated calls
            // act on the same handlers.
            GridViewDroppableBehavior behavior = GetAttachedBehavior(obj as RadGridView);
            behavior.AssociatedObject = obj as RadGridView;

            if (value)
            {
                // Enabling always resubscribes, and disabling both unsubscribes and removes the
                // grid's entry from the instance table.
                behavior.Initialize();
            }
            else
            {
                behavior.CleanUp();
            }

            // Writing the value again raises the change callback only when it differs from the
            // stored value.
            obj.SetValue(IsEnabledProperty, value);
        }
        public static void OnIsEnabledPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            GridViewDroppableBehavior.SetIsEnabled(dependencyObject, (bool)e.NewValue);
        }

        /// <summary>
        /// Gets an instance of GridViewDroppableBehavior per provided gridview that
        /// will apply the needed behavior
        /// </summary>
        private static GridViewDroppableBehavior GetAttachedBehavior(RadGridView gridview)
        {
            // GetValue runs the factory only when the grid has no entry yet, so each grid gets one
            // behavior for as long as it stays in the table.
            return GridViewDroppableBehavior.instances.GetValue(gridview, g => new GridViewDroppableBehavior { AssociatedObject = g });
        }

        protected virtual void Initialize()
        {
            //ensure that we always have clean behavior
            UnsubscribeFromDragDropEvents();
            // Removing the handlers first means repeated enabling leaves exactly one subscription
            // of each handler, not several.
            SubscribeToDragDropEvents();
        }

        /// <summary>
        /// Removes all events
        /// </summary>
        protected virtual void CleanUp()
        {
            UnsubscribeFromDragDropEvents();
            if (AssociatedObject != null)
            {
                // After removal, the next lookup for this grid builds a fresh behavior instance.
                GridViewDroppableBehavior.instances.Remove(AssociatedObject);
            }
        }

        /// <summary>
        /// Subscribes to Drop, GiveFeedback and Dragover to define new behavior
        /// on each mechanism
        /// </summary>
        private void SubscribeToDragDropEvents()
        {
            DragDropManager.AddGiveFeedbackHandler(AssociatedObject, this.OnGiveFeedback);
            DragDropManager.AddDropHandler(AssociatedObject, this.OnDrop);
            DragDropManager.AddDragOverHandler(AssociatedObject, this.OnDragOver);

        }
        /// <summary>
        /// Removes all events that were assigned to a gridview
        /// </summary>
        private void UnsubscribeFromDragDropEvents()
        {
            DragDropManager.RemoveGiveFeedbackHandler(AssociatedObject, this.OnGiveFeedback);
            DragDropManager.RemoveDropHandler(AssociatedObject, this.OnDrop);
            DragDropManager.RemoveDragOverHandler(AssociatedObject, this.OnDragOver);
        }
        /// <summary>
        /// Handles cursor style for this attached behavior.
        /// Forces the default arrow cursor.
        /// </summary>
        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Marking the event handled applies the arrow cursor in place of the default drag
            // cursor.
            e.SetCursor(Cursors.Arrow);
            e.Handled = true;
        }

        /// <summary>
        /// Handles drag over functionality for this attached behavior
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Only drags over an actual row are evaluated; drags over empty grid space skip
            // straight to marking the event handled.
            RadRowItem rowItem = this.GetRowItem(e.OriginalSource as DependencyObject);
            if (rowItem != null)
            {
                object payload = DragDropPayloadManager.GetDataFromObject(e.Data, "DraggedData");
                IList collection = this.AssociatedObject.ItemsSource as IList;
                // The payload must be exactly the element type of the bound list, so a subclass of
                // that type is refused as well.
                Type collectionType = collection.AsQueryable().ElementType;

                MCManager.Models.MCObject draggedObject = payload as MCManager.Models.MCObject;

                if (payload == null || payload.GetType() != collectionType)
                {
                    e.Effects = DragDropEffects.None;
                }

                // A payload that is not an MCObject ends the handler here without touching the
                // drop indicator details.
                if (draggedObject == null)
                {
                    e.Handled = true;
                    return;
                }

                DropIndicationDetails dropDetails = DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") as DropIndicationDetails;

                // An item whose Index, SubIndex and Name already appear in the list, compared
                // without case, only shows the already-added notice and cannot be dropped.
                if (IsObjectContainedInList(collection, draggedObject))
                {
                    dropDetails.DestinationInfoVisibility = Visibility.Collapsed;
                    dropDetails.AlreadyAddedInfoVisibility = Visibility.Visible;
                    dropDetails.ExceedCapacityInfoVisibility = Visibility.Collapsed;
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    MCManager.Models.MCObject objectInDropCollection = rowItem.DataContext as MCManager.Models.MCObject;

                    //if dummy item
                    if (IsDummyObject(objectInDropCollection))
                    {
                        MCManager.Models.MCObject previouslyInsertedItem = GetLastNonDummyObject((IEnumerable<MCManager.Models.MCObject>)collection);
                        if (previouslyInsertedItem != null)
                        {
                            if (ExceedMappingCapacity(collection, draggedObject))
                            {
                                dropDetails.DestinationInfoVisibility = Visibility.Visible;
                                dropDetails.AlreadyAddedInfoVisibility = Visibility.Collapsed;
                                dropDetails.ExceedCapacityInfoVisibility = Visibility.Visible;
                                dropDetails.CurrentDraggedOverItem = previouslyInsertedItem;
                                dropDetails.CurrentDropPosition = DropIndicationDetails.CustomDropPosition.Bottom;
                                // Reports how many bytes the list would be over; for example, a
                                // list of 6 bytes plus a dragged size of 4 gives 6 + 4 - 8 = 2.
                                dropDetails.ExceededCapacityValue = (sbyte)(GetCollectionByteSize(collection) + byte.Parse(draggedObject.DataByteSize) - MAX_BYTE_MAPPING_CAPACITY);
                                e.Effects = DragDropEffects.None;
                            }
                            else
                            {
                                dropDetails.CurrentDraggedOverItem = previouslyInsertedItem;
                                dropDetails.CurrentDropPosition = DropIndicationDetails.CustomDropPosition.Bottom;
                                dropDetails.DestinationInfoVisibility = Visibility.Visible;
                                dropDetails.AlreadyAddedInfoVisibility = Visibility.Collapsed;
                                dropDetails.ExceedCapacityInfoVisibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            //simply hide information
                            dropDetails.DestinationInfoVisibility = Visibility.Collapsed;
                            dropDetails.AlreadyAddedInfoVisibility = Visibility.Collapsed;
                            dropDetails.ExceedCapacityInfoVisibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // Over a real row, the position within the row decides between inserting
                        // and replacing, and the capacity check is based on adding the dragged
                        // size.
                        if (ExceedMappingCapacity(collection, draggedObject))
                        {
                            dropDetails.CurrentDraggedOverItem = rowItem.DataContext;
                            dropDetails.CurrentDropPosition = GetDropPositionFromPoint(e.GetPosition(rowItem), rowItem);

                            // Middle means replacing the hovered item, so its bytes are freed; the
                            // swap is always allowed when the hovered item is at least as large as
                            // the dragged one.
                            if (dropDetails.CurrentDropPosition == DropIndicationDetails.CustomDropPosition.Middle)
                            {
                                if (byte.Parse((dropDetails.CurrentDraggedOverItem as MCManager.Models.MCObject).DataByteSize) >= byte.Parse(draggedObject.DataByteSize))
                                {
                                    dropDetails.DestinationInfoVisibility = Visibility.Visible;
                                    dropDetails.AlreadyAddedInfoVisibility = Visibility.Collapsed;
                                    dropDetails.ExceedCapacityInfoVisibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    dropDetails.DestinationInfoVisibility = Visibility.Visible;
                                    dropDetails.AlreadyAddedInfoVisibility = Visibility.Collapsed;
                                    // Net overflow once the hovered item is replaced; for example,
                                    // a list of 7 with a dragged 3 over a hovered 2 gives 7 + 3 -
                                    // 2 - 8 = 0, so the drop is allowed, while a dragged 4 gives 1
                                    // and is refused.
                                    dropDetails.ExceededCapacityValue = (sbyte)(GetCollectionByteSize(collection) + byte.Parse(draggedObject.DataByteSize) - byte.Parse((dropDetails.CurrentDraggedOverItem as MCManager.Models.MCObject).DataByteSize) - MAX_BYTE_MAPPING_CAPACITY);

                                    if (dropDetails.ExceededCapacityValue <= 0)
                                    {
                                        dropDetails.ExceedCapacityInfoVisibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        dropDetails.ExceedCapacityInfoVisibility = Visibility.Visible;
                                        e.Effects = DragDropEffects.None;
                                    }
                                }
                            }
                            else
                            {
                                // Top or bottom means inserting without removing anything, so
                                // going over capacity always refuses the drop and shows the full
                                // overflow.
                                dropDetails.DestinationInfoVisibility = Visibility.Visible;
                                dropDetails.AlreadyAddedInfoVisibility = Visibility.Collapsed;
                                dropDetails.ExceedCapacityInfoVisibility = Visibility.Visible;
                                dropDetails.ExceededCapacityValue = (sbyte)(GetCollectionByteSize(collection) + byte.Parse(draggedObject.DataByteSize) - MAX_BYTE_MAPPING_CAPACITY);

                                e.Effects = DragDropEffects.None;
                            }
                        }
                        else
                        {
                            // Under capacity, the position from the row's top, middle or bottom
                            // third is stored for OnDrop to use.
                            dropDetails.CurrentDraggedOverItem = rowItem.DataContext;
                            dropDetails.CurrentDropPosition = GetDropPositionFromPoint(e.GetPosition(rowItem), rowItem);

                            dropDetails.DestinationInfoVisibility = Visibility.Visible;
                            dropDetails.AlreadyAddedInfoVisibility = Visibility.Collapsed;
                            dropDetails.ExceedCapacityInfoVisibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            // Drag over is marked handled in every branch, including when no row is under the
            // pointer.
            e.Handled = true;
        }
        
        /// <summary>
        /// Handles drop functionality for this attached behavior
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            RadRowItem rowItem = this.GetRowItem(e.OriginalSource as DependencyObject);
            object payload = DragDropPayloadManager.GetDataFromObject(e.Data, "DraggedData");
            IList collection = this.AssociatedObject.ItemsSource as IList;
            Type collectionType = collection.AsQueryable().ElementType;

            DropIndicationDetails dropDetails = DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") as DropIndicationDetails;

            // Effects left as None by OnDragOver blocks the change, so a refused drag never edits
            // the list.
            if ((rowItem != null) && (dropDetails != null) && (payload != null) && (payload.GetType() == collectionType) && (e.Effects != DragDropEffects.None))
            {
                MCManager.Models.MCObject objectInDropCollection = rowItem.DataContext as MCManager.Models.MCObject;
                int objectInDropCollectionIndex = collection.IndexOf(objectInDropCollection);

                // Dropping onto a blank row removes that row and places the payload right after
                // the last real item, or at index 0 when there is none; for example, [A, B, blank,
                // blank] dropped on index 3 becomes [A, B, P, blank].
                if (IsDummyObject(objectInDropCollection))
                {
                    MCManager.Models.MCObject tmpObj = GetLastNonDummyObject((IEnumerable<MCManager.Models.MCObject>)collection);

                    int index = 0;
                    if (tmpObj != null)
                    {
                        index = collection.IndexOf(tmpObj) + 1;
                    }
                    collection.RemoveAt(objectInDropCollectionIndex);
                    collection.Insert(index, payload);
                }
                else
                {
                    switch (dropDetails.CurrentDropPosition)
                    {
                        // These positions leave the list unchanged but still mark the drop
                        // handled.
                        case DropIndicationDetails.CustomDropPosition.RowBackground:
                        case DropIndicationDetails.CustomDropPosition.Null:
                            break;
                        case DropIndicationDetails.CustomDropPosition.Top:
                            // Removing the last entry before inserting keeps the list's count the
                            // same; for example, [A, B, C, D] dropped on top of B becomes [A, P,
                            // B, C].
                            collection.RemoveAt(collection.Count - 1);        //remove last item
                            collection.Insert(objectInDropCollectionIndex, payload);
                            break;
                        case DropIndicationDetails.CustomDropPosition.Bottom:
                            collection.RemoveAt(collection.Count - 1);        //remove last item
                            // After the removal, a target that was the last entry now has an index
                            // equal to Count, so the payload is appended at the end; otherwise it
                            // goes just after the target.
                            collection.Insert((objectInDropCollectionIndex == collection.Count ? objectInDropCollectionIndex : objectInDropCollectionIndex + 1), payload);
                            break;
                        case DropIndicationDetails.CustomDropPosition.Middle:
                            // Middle replaces the hovered item at its own index, matching the
                            // capacity math in OnDragOver that subtracts the hovered item's size.
                            collection.RemoveAt(objectInDropCollectionIndex);
                            collection.Insert(objectInDropCollectionIndex, payload);
                            break;
                    }

                }
            }
            e.Handled = true;         
        }

        /// <summary>
        /// Returns drop position based the point where mouse was lastly pressed
        /// </summary>
        public virtual DropIndicationDetails.CustomDropPosition GetDropPositionFromPoint(Point absoluteMousePosition,
         RadRowItem row)
        {
            DropIndicationDetails.CustomDropPosition position = DropIndicationDetails.CustomDropPosition.Middle;
            if (row != null)
            {
                // The point is relative to the row, which is split into thirds; for a 30-unit row,
                // Y below 10 is Top, above 20 is Bottom, and anything from 10 to 20 is Middle.
                position = absoluteMousePosition.Y < row.ActualHeight / 3d ? DropIndicationDetails.CustomDropPosition.Top :
                    absoluteMousePosition.Y > row.ActualHeight * 2d / 3d ? DropIndicationDetails.CustomDropPosition.Bottom :
                    DropIndicationDetails.CustomDropPosition.Middle;
            }

            return position;
        }

        /// <summary>
        /// Returns row item where dragged object is currently over (over which row the mouse is.)
        /// </summary>
        private RadRowItem GetRowItem(DependencyObject dependencyObject)
        {
            RadRowItem rowItem = null;

            // Walks up the visual tree from the element under the pointer until it reaches a
            // RadRowItem or runs out of parents, in which case the result is null.
            while (dependencyObject != null && !(dependencyObject is RadRowItem))
            {
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            if (dependencyObject != null)
            {
                rowItem = dependencyObject as RadRowItem;
            }

            return rowItem;
        }

        /// <summary>
        /// Returns if the provided mcObject is blank (empty Index, SubIndex and Name).
        /// </summary>
        private bool IsDummyObject(MCManager.Models.MCObject mcObject)
        {
            // Requires all three strings to be exactly empty, so a null Index, SubIndex or Name
            // does not count as blank.
            return (mcObject.Index == "" && mcObject.SubIndex == "" && mcObject.Name == "");
        }

        /// <summary>
        /// Returns if object is already contained within a provided collection (full match of index, subindex and name
        /// is required.)
        /// </summary>
        private bool IsObjectContainedInList(IList collection, MCManager.Models.MCObject objectToFind)
        {
            bool containsObject = false;
            foreach (var obj in collection)
            {
                MCManager.Models.MCObject compareObj = obj as MCManager.Models.MCObject;
                // Matches on all three fields using invariant-culture, case-insensitive comparison
                // and stops at the first match; every element is read as an MCObject.
                if (compareObj.Index.Equals(objectToFind.Index, StringComparison.InvariantCultureIgnoreCase) &&
                    compareObj.SubIndex.Equals(objectToFind.SubIndex, StringComparison.InvariantCultureIgnoreCase) &&
                    compareObj.Name.Equals(objectToFind.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    containsObject = true;
                    break;
                }
            }
            return containsObject;
        }

        /// <summary>
        /// Returns last item contained within the list that is not considered as a Dummy object.
        /// </summary>
        private MCManager.Models.MCObject GetLastNonDummyObject(IEnumerable<MCManager.Models.MCObject> objectList)
        {
            MCManager.Models.MCObject mObject = null;

            // Keeps list order, so LastOrDefault yields the real item nearest the end, or null
            // when every item is blank.
            var withNonDummy = objectList.Where(mcObject => !IsDummyObject(mcObject));
            if (withNonDummy != null)
            {
                mObject = withNonDummy.LastOrDefault();
            }

            return mObject;
        }

        /// <summary>
        /// Returns if currently provided collection exceeds mapping capacity of bytes of 8 if the new item is added
        /// to the collection.
        /// </summary>
        private bool ExceedMappingCapacity(IList collection, MCManager.Models.MCObject newObject)
        {
            byte currentCollectionByteSize = GetCollectionByteSize(collection);

            // The two bytes are added as int, so the sum cannot wrap; the limit is inclusive, so 5
            // + 3 = 8 fits while 5 + 4 = 9 exceeds it, and byte.Parse throws if the dragged size
            // is not a number from 0 to 255.
            return (currentCollectionByteSize + byte.Parse(newObject.DataByteSize)) > MAX_BYTE_MAPPING_CAPACITY;
        }

        /// <summary>
        /// Calculates the overall size of contained items per colection provided.
        /// </summary>
        private byte GetCollectionByteSize(IList collection)
        {
            byte result = 0;

            // The foreach casts every element to MCObject, so the bound list is expected to hold
            // only MCObjects.
            foreach (MCManager.Models.MCObject mcObject in collection)
            {
                byte objectByteSize = 0;
                // Sizes that do not parse as a byte, such as empty strings, add nothing to the
                // total.
                if (byte.TryParse(mcObject.DataByteSize, out objectByteSize))
                {
                    // The running total is a byte, and byte addition in an unchecked context wraps
                    // past 255.
                    result += objectByteSize;
                }
            }
            return result;
        }
    }

}
