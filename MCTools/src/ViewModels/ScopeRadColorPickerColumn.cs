/*
 * Grid column that shows a bound colour as a rounded swatch and edits it with a colour picker. The
 * display cell and the editor both bind to the path of DataMemberBinding: the swatch one-time
 * through ColorToBrushConverter, the editor two-way with an explicit update, so the grid writes
 * the value back only when the edit is committed. MainPalette is a dependency property handed to
 * every editor and carried over when the grid copies the column.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace MCTools.ViewModels
{
    public class ScopeRadColorPickerColumn : GridViewBoundColumnBase
    {
        public static readonly DependencyProperty MainPaletteProperty =
        DependencyProperty.Register("MainPalette", typeof(ColorPreset), typeof(ScopeRadColorPickerColumn), new PropertyMetadata(null));

        public ColorPreset MainPalette
        {
            get { return (ColorPreset)GetValue(MainPaletteProperty); }
            set { SetValue(MainPaletteProperty, value); }
        }

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            Border border = new Border();

            // Only the path string of DataMemberBinding is reused, so any converter or other
            // setting on that binding is not carried over; the path resolves against the cell's
            // data context.
            Binding binding = new Binding(this.DataMemberBinding.Path.Path);
            // OneTime means the swatch does not follow later changes to the item's colour until
            // the cell element is created again.
            binding.Mode = BindingMode.OneTime;
            binding.Converter = new ColorToBrushConverter();

            border.SetBinding(Border.BackgroundProperty, binding);

            border.Width = 45;
            border.Height = 20;
            border.CornerRadius = new CornerRadius(5);

            return border;
        }

        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            RadColorPicker editor = new RadColorPicker();

            // Tells the base column which editor property holds the edited value, so the committed
            // colour is read from SelectedColor.
            this.BindingTarget = RadColorPicker.SelectedColorProperty;
            editor.MainPalette = this.MainPalette;
            // Hiding the no-colour choice keeps the picker from producing an empty selection.
            editor.NoColorVisibility = Visibility.Collapsed;

            Binding valueBinding = this.CreateValueBinding();
            editor.SetBinding(RadColorPicker.SelectedColorProperty, valueBinding);

            return editor;
        }

        private Binding CreateValueBinding()
        {
            Binding valueBinding = new Binding()
            {
                Mode = BindingMode.TwoWay,
                NotifyOnValidationError = true,
                ValidatesOnExceptions = true,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                Path = new PropertyPath(this.DataMemberBinding.Path.Path),
            };

            return valueBinding;
        }

        public override void CopyPropertiesFrom(Telerik.Windows.Controls.GridViewColumn source)
        {
            base.CopyPropertiesFrom(source);
            // If the source is a different column type, the as-cast yields null and the palette is
            // left as it is.
            ScopeRadColorPickerColumn sourceColorPickerColumn = source as ScopeRadColorPickerColumn;
            if (sourceColorPickerColumn != null)
            {
                this.MainPalette = sourceColorPickerColumn.MainPalette;
            }
        }
    }

}
