/*
 * Converts a WPF Color into a new SolidColorBrush for bindings; the reverse direction returns
 * whatever value it is given unchanged.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace MCTools.ViewModels
{
    public class ColorToBrushConverter : IValueConverter
    {
        #region Convert: Color => Brush

        public object Convert(object value, Type targetType,
                                object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is not a Color, including when it is
            // null.
            var result = (Color)value;
            return new SolidColorBrush(result);
        }

        public object ConvertBack(object value, Type targetType,
                                     object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
