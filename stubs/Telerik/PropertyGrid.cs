// Stands in for Telerik UI for WPF (RadPropertyGrid); this is not Telerik's code. Written from the callers.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls.Data.PropertyGrid;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Edits the public properties of Item, one field each (label and editor: a combo box for an enum, a text box
    /// otherwise, read-only without a setter); [Display] gives the label, the order and which are left out.
    /// A text box writes its value back on Return or when it loses focus. SelectedPropertyDefinition is that of
    /// the field last given keyboard focus.
    /// </summary>
    public class RadPropertyGrid : Control
    {
        private object _item;
        private StackPanel _fields;

        static RadPropertyGrid()
        {
            FrameworkElementFactory scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer));
            scrollViewer.SetValue(Grid.IsSharedSizeScopeProperty, true);
            scrollViewer.AppendChild(new FrameworkElementFactory(typeof(StackPanel), "PART_Fields"));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadPropertyGrid), new FrameworkPropertyMetadata(typeof(RadPropertyGrid)));
            TemplateProperty.OverrideMetadata(typeof(RadPropertyGrid), new FrameworkPropertyMetadata(Templates.Make(typeof(RadPropertyGrid), scrollViewer)));
        }

        public object Item
        {
            get { return _item; }
            set
            {
                _item = value;
                FillFields();
            }
        }

        public PropertyDefinition SelectedPropertyDefinition { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _fields = GetTemplateChild("PART_Fields") as StackPanel;
            FillFields();
        }

        private void FillFields()
        {
            SelectedPropertyDefinition = null;
            if (_fields == null)
            {
                return;
            }
            _fields.Children.Clear();
            if (_item == null)
            {
                return;
            }
            foreach (PropertyInfo property in GridViewRow.ShownProperties(_item.GetType()))
            {
                PropertyGridField field = new PropertyGridField(new PropertyDefinition(property), _item);
                field.GotKeyboardFocus += OnFieldGotKeyboardFocus;
                _fields.Children.Add(field);
            }
        }

        private void OnFieldGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SelectedPropertyDefinition = (PropertyDefinition)((PropertyGridField)sender).DataContext;
        }
    }
}

namespace Telerik.Windows.Controls.Data.PropertyGrid
{
    /// <summary>
    /// A property shown by a RadPropertyGrid.
    /// </summary>
    public class PropertyDefinition
    {
        internal PropertyDefinition(PropertyInfo property)
        {
            Property = property;
            System.ComponentModel.DataAnnotations.DisplayAttribute display = GridViewRow.Display(property);
            DisplayName = display != null && display.GetName() != null ? display.GetName() : property.Name;
        }

        public string DisplayName { get; private set; }

        internal PropertyInfo Property { get; private set; }
    }

    /// <summary>
    /// One field of a RadPropertyGrid: the label and the editor of a property; its DataContext is the definition.
    /// </summary>
    public class PropertyGridField : Control
    {
        private readonly FrameworkElement _editor;

        static PropertyGridField()
        {
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(Grid), "PART_Field");
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGridField), new FrameworkPropertyMetadata(typeof(PropertyGridField)));
            TemplateProperty.OverrideMetadata(typeof(PropertyGridField), new FrameworkPropertyMetadata(Templates.Make(typeof(PropertyGridField), root)));
        }

        internal PropertyGridField(PropertyDefinition definition, object item)
        {
            DataContext = definition;
            PropertyInfo property = definition.Property;
            Binding binding = new Binding(property.Name) { Source = item, Mode = property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay };
            if (property.PropertyType.IsEnum)
            {
                // Editable but read-only, so that its text box shows the choice, as every field has one (the
                // grid's Return key selects the field's text).
                ComboBox combo = new ComboBox { ItemsSource = Enum.GetValues(property.PropertyType), IsEnabled = property.CanWrite,
                                                IsEditable = true, IsReadOnly = true };
                combo.SetBinding(ComboBox.SelectedItemProperty, binding);
                _editor = combo;
            }
            else
            {
                TextBox text = new TextBox { IsReadOnly = !property.CanWrite };
                text.SetBinding(TextBox.TextProperty, binding);
                text.KeyDown += delegate(object sender, KeyEventArgs e)
                {
                    if (e.Key == Key.Return)
                    {
                        text.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                };
                _editor = text;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Grid grid = GetTemplateChild("PART_Field") as Grid;
            if (grid != null && grid.Children.Count == 0)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "Label" });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.Children.Add(new TextBlock { Text = ((PropertyDefinition)DataContext).DisplayName, Margin = new Thickness(2, 2, 8, 2) });
                Grid.SetColumn(_editor, 1);
                grid.Children.Add(_editor);
            }
        }
    }
}
