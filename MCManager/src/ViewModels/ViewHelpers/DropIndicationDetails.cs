/*
 * What a grid drag shows while an object is dragged over a PDO mapping table: the dragged object,
 * the row it would land on and where (above, below or in place of it), and which hint is visible
 * (destination, already mapped, mapping capacity exceeded by ExceededCapacityValue bytes).
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace MCManager.ViewModels.ViewHelpers
{
    public class DropIndicationDetails : ViewModelBase
    {
        private object _currentDraggedItem;
        private object _currentDraggedOverItem;
        private CustomDropPosition _currentDropPosition;
        private Visibility _destinationInfoVisibility;
        private Visibility _alreadyAddedInfoVisibility;
        private Visibility _exceedCapacityInfoVisibility;
        private sbyte _exceededCapacityValue;

        /// <summary>
        /// Where a dragged object lands relative to the row under the mouse.
        /// </summary>
        public enum CustomDropPosition
        {
            None,
            Null,
            RowBackground,
            Top,
            Bottom,
            Middle
        }

        public object CurrentDraggedItem
        {
            get { return _currentDraggedItem; }
            set { _currentDraggedItem = value; OnPropertyChanged("CurrentDraggedItem"); }
        }

        public object CurrentDraggedOverItem
        {
            get { return _currentDraggedOverItem; }
            set { _currentDraggedOverItem = value; OnPropertyChanged("CurrentDraggedOverItem"); }
        }

        public CustomDropPosition CurrentDropPosition
        {
            get { return _currentDropPosition; }
            set { _currentDropPosition = value; OnPropertyChanged("CurrentDropPosition"); }
        }

        public Visibility DestinationInfoVisibility
        {
            get { return _destinationInfoVisibility; }
            set { _destinationInfoVisibility = value; OnPropertyChanged("DestinationInfoVisibility"); }
        }

        public Visibility AlreadyAddedInfoVisibility
        {
            get { return _alreadyAddedInfoVisibility; }
            set { _alreadyAddedInfoVisibility = value; OnPropertyChanged("AlreadyAddedInfoVisibility"); }
        }

        public Visibility ExceedCapacityInfoVisibility
        {
            get { return _exceedCapacityInfoVisibility; }
            set { _exceedCapacityInfoVisibility = value; OnPropertyChanged("ExceedCapacityInfoVisibility"); }
        }

        public sbyte ExceededCapacityValue
        {
            get { return _exceededCapacityValue; }
            set { _exceededCapacityValue = value; OnPropertyChanged("ExceededCapacityValue"); }
        }
    }
}
