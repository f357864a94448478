// Stands in for Telerik UI for WPF (RadGridView and its columns, rows and cells); this is not Telerik's code.
// Written from the callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Grid of rows, one GridViewRow per item, with a cell per column (or, with AutoGenerateColumns and no columns,
    /// a text cell per property the item shows). A click selects the clicked row's item; Ctrl+click on the selected
    /// row unselects it. Rows are not edited in place: cells edit through their own templates. RowStyleSelector and
    /// the columns' CellStyleSelector style rows and cells, chosen again whenever the item raises PropertyChanged.
    /// </summary>
    public class RadGridView : ItemsControl
    {
        private readonly ObservableCollection<GridViewColumn> _columns = new ObservableCollection<GridViewColumn>();
        private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();

        static RadGridView()
        {
            FrameworkElementFactory scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer));
            scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scrollViewer.SetValue(Grid.IsSharedSizeScopeProperty, true);
            scrollViewer.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadGridView), new FrameworkPropertyMetadata(typeof(RadGridView)));
            TemplateProperty.OverrideMetadata(typeof(RadGridView), new FrameworkPropertyMetadata(Templates.Make(typeof(RadGridView), scrollViewer)));
        }

        public RadGridView()
        {
            AutoGenerateColumns = true;
            _columns.CollectionChanged += delegate { Items.Refresh(); };
        }

        public event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public ObservableCollection<GridViewColumn> Columns
        {
            get { return _columns; }
        }

        public bool AutoGenerateColumns { get; set; }

        /// <summary>
        /// Chooses each row's style (TargetType GridViewRow) from the row's item.
        /// </summary>
        public StyleSelector RowStyleSelector { get; set; }

        /// <summary>
        /// Kept only: the stand-in never edits rows in place.
        /// </summary>
        public bool IsReadOnly { get; set; }

        public ObservableCollection<object> SelectedItems
        {
            get { return _selectedItems; }
        }

        /// <summary>
        /// The first selected item; setting it selects that item alone (null clears the selection).
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedItems.Count > 0 ? _selectedItems[0] : null; }
            set
            {
                if (value == null)
                {
                    UnselectAll();
                }
                else
                {
                    ChangeSelection(new[] { value }, _selectedItems.Where(i => !Equals(i, value)).ToList());
                }
            }
        }

        public void UnselectAll()
        {
            ChangeSelection(new object[0], _selectedItems.ToList());
        }

        /// <summary>
        /// Telerik starts an insert row for a new item here; the stand-in has no insert row, so nothing is added.
        /// </summary>
        public void BeginInsert()
        {
        }

        internal void OnRowClicked(GridViewRow row)
        {
            bool toggle = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            if (toggle && _selectedItems.Contains(row.Item))
            {
                ChangeSelection(new object[0], new[] { row.Item });
            }
            else
            {
                SelectedItem = row.Item;
            }
            Focus();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is GridViewRow;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            GridViewRow row = (GridViewRow)element;
            row.Build(this, item);
            row.IsSelected = _selectedItems.Contains(item);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            ((GridViewRow)element).Clear();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            List<object> gone = _selectedItems.Where(i => !Items.Contains(i)).ToList();
            if (gone.Count > 0)
            {
                ChangeSelection(new object[0], gone);
            }
        }

        private void ChangeSelection(IList<object> added, IList<object> removed)
        {
            List<object> newlyAdded = added.Where(i => !_selectedItems.Contains(i)).ToList();
            if (newlyAdded.Count == 0 && removed.Count == 0)
            {
                return;
            }
            foreach (object item in removed)
            {
                _selectedItems.Remove(item);
                SetRowSelected(item, false);
            }
            foreach (object item in newlyAdded)
            {
                _selectedItems.Add(item);
                SetRowSelected(item, true);
            }
            EventHandler<SelectionChangeEventArgs> handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, new SelectionChangeEventArgs(newlyAdded));
            }
        }

        private void SetRowSelected(object item, bool selected)
        {
            GridViewRow row = ItemContainerGenerator.ContainerFromItem(item) as GridViewRow;
            if (row != null)
            {
                row.IsSelected = selected;
            }
        }
    }

    /// <summary>
    /// Selection change of a RadGridView; AddedItems is a read-only collection.
    /// </summary>
    public class SelectionChangeEventArgs : EventArgs
    {
        public SelectionChangeEventArgs(IList<object> addedItems)
        {
            AddedItems = new ReadOnlyCollection<object>(addedItems);
        }

        public IList<object> AddedItems { get; private set; }
    }

    /// <summary>
    /// A grid column: its cells show the row's item through CellTemplate.
    /// </summary>
    public class GridViewColumn : FrameworkContentElement
    {
        public object Header { get; set; }

        public DataTemplate CellTemplate { get; set; }

        /// <summary>
        /// Chooses the style of each cell of this column (TargetType GridViewCell) from the row's item.
        /// </summary>
        public StyleSelector CellStyleSelector { get; set; }

        /// <summary>
        /// The element a cell of this column shows for the item.
        /// </summary>
        public virtual FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            return new ContentPresenter { Content = dataItem, ContentTemplate = CellTemplate };
        }

        /// <summary>
        /// The editor of a cell of this column; a plain column has none.
        /// </summary>
        public virtual FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            return null;
        }

        public virtual void CopyPropertiesFrom(GridViewColumn source)
        {
            Header = source.Header;
            CellTemplate = source.CellTemplate;
        }
    }

    /// <summary>
    /// A column bound to one member of the item: without a CellTemplate its cells show that member as text.
    /// </summary>
    public class GridViewBoundColumnBase : GridViewColumn
    {
        public Binding DataMemberBinding { get; set; }

        /// <summary>
        /// The editor's property that holds the edited value.
        /// </summary>
        public DependencyProperty BindingTarget { get; set; }

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            if (CellTemplate != null || DataMemberBinding == null)
            {
                return base.CreateCellElement(cell, dataItem);
            }
            TextBlock text = new TextBlock();
            text.SetBinding(TextBlock.TextProperty, new Binding(DataMemberBinding.Path.Path) { Source = dataItem });
            return text;
        }

        public override void CopyPropertiesFrom(GridViewColumn source)
        {
            base.CopyPropertiesFrom(source);
            GridViewBoundColumnBase bound = source as GridViewBoundColumnBase;
            if (bound != null)
            {
                DataMemberBinding = bound.DataMemberBinding;
            }
        }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase
    {
    }

    /// <summary>
    /// A row of a grid; its DataContext is the row's item.
    /// </summary>
    public class RadRowItem : Control
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// A RadGridView row: the item's cells side by side, in columns as wide as the grid's widest cell.
    /// </summary>
    public class GridViewRow : RadRowItem
    {
        private Grid _cells;
        private RadGridView _grid;
        private bool _isSelected;

        static GridViewRow()
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(Grid), "PART_Cells"));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewRow), new FrameworkPropertyMetadata(typeof(GridViewRow)));
            TemplateProperty.OverrideMetadata(typeof(GridViewRow), new FrameworkPropertyMetadata(Templates.Make(typeof(GridViewRow), border)));
        }

        public GridViewRow()
        {
            Background = Brushes.Transparent;
        }

        public object Item { get; private set; }

        internal bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                Background = value ? SystemColors.HighlightBrush : Brushes.Transparent;
            }
        }

        internal void Build(RadGridView grid, object item)
        {
            Clear();
            _grid = grid;
            Item = item;
            DataContext = item;
            INotifyPropertyChanged notifying = item as INotifyPropertyChanged;
            if (notifying != null)
            {
                notifying.PropertyChanged += OnItemPropertyChanged;
            }
            FillCells();
            SelectStyles();
        }

        /// <summary>
        /// Stops following the item's changes.
        /// </summary>
        internal void Clear()
        {
            INotifyPropertyChanged notifying = Item as INotifyPropertyChanged;
            if (notifying != null)
            {
                notifying.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _cells = GetTemplateChild("PART_Cells") as Grid;
            FillCells();
            SelectStyles();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (_grid != null)
            {
                _grid.OnRowClicked(this);
            }
        }

        private void FillCells()
        {
            if (_cells == null || _grid == null)
            {
                return;
            }
            _cells.Children.Clear();
            _cells.ColumnDefinitions.Clear();
            List<FrameworkElement> elements = new List<FrameworkElement>();
            foreach (GridViewColumn column in _grid.Columns)
            {
                GridViewCell cell = new GridViewCell { Column = column };
                cell.Content = column.CreateCellElement(cell, Item);
                elements.Add(cell);
            }
            if (_grid.Columns.Count == 0 && _grid.AutoGenerateColumns && Item != null)
            {
                foreach (PropertyInfo property in ShownProperties(Item.GetType()))
                {
                    TextBlock text = new TextBlock { Margin = new Thickness(2, 0, 6, 0) };
                    text.SetBinding(TextBlock.TextProperty, new Binding(property.Name) { Source = Item, Mode = BindingMode.OneWay });
                    elements.Add(new GridViewCell { Content = text });
                }
            }
            for (int i = 0; i < elements.Count; i++)
            {
                _cells.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "Column" + i });
                Grid.SetColumn(elements[i], i);
                _cells.Children.Add(elements[i]);
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(SelectStyles));
                return;
            }
            SelectStyles();
        }

        /// <summary>
        /// Chooses the row's style and its cells' styles again from the item.
        /// </summary>
        private void SelectStyles()
        {
            if (_grid == null)
            {
                return;
            }
            if (_grid.RowStyleSelector != null)
            {
                Style = _grid.RowStyleSelector.SelectStyle(Item, this);
            }
            if (_cells != null)
            {
                foreach (GridViewCell cell in _cells.Children.OfType<GridViewCell>())
                {
                    if (cell.Column != null && cell.Column.CellStyleSelector != null)
                    {
                        cell.Style = cell.Column.CellStyleSelector.SelectStyle(Item, cell);
                    }
                }
            }
        }

        /// <summary>
        /// The public properties of a type that a generated column or field shows: all but those marked
        /// [Display(AutoGenerateField = false)], in their Display order. The attribute is the type descriptor's,
        /// which callers change at run time to show or hide a field.
        /// </summary>
        internal static IEnumerable<PropertyInfo> ShownProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => new { Property = p, Display = Display(p) })
                .Where(p => p.Display == null || p.Display.GetAutoGenerateField() != false)
                .OrderBy(p => p.Display != null && p.Display.GetOrder().HasValue ? p.Display.GetOrder().Value : 10000)
                .Select(p => p.Property);
        }

        /// <summary>
        /// The [Display] of a property as the type descriptor holds it, or null.
        /// </summary>
        internal static DisplayAttribute Display(PropertyInfo property)
        {
            System.ComponentModel.PropertyDescriptor descriptor = System.ComponentModel.TypeDescriptor.GetProperties(property.ReflectedType)[property.Name];
            return descriptor != null ? (DisplayAttribute)descriptor.Attributes[typeof(DisplayAttribute)] : property.GetCustomAttribute<DisplayAttribute>();
        }
    }

    /// <summary>
    /// A cell of a row, holding the element its column made.
    /// </summary>
    public class GridViewCell : ContentControl
    {
        /// <summary>
        /// The column that made the cell; none for a generated cell.
        /// </summary>
        internal GridViewColumn Column { get; set; }
    }
}
