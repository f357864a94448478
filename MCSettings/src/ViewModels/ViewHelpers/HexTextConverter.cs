/*
 * Shows a COB-ID (ushort) as hexadecimal text without prefix ("181") and reads such text back,
 * the form the PDO page's COB-ID box checks when it loses focus.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MCSettings.ViewModels.ViewHelpers
{
    public class HexTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ushort ? ((ushort)value).ToString("X") : "";
        }

        /// <summary>
        /// Text that is not a hexadecimal ushort leaves the value unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ushort result;
            if (ushort.TryParse(value as string, NumberStyles.AllowHexSpecifier, null, out result))
            {
                return result;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
