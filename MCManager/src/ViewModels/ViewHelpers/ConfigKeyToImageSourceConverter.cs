/*
 * Gives the path of one of the program's images from its file name, passed as the converter
 * parameter (or, in a binding, as the value), e.g. "status_48.png" gives
 * "../Resources/status_48.png".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MCManager.ViewModels.ViewHelpers
{
    public class ConfigKeyToImageSourceConverter : IValueConverter
    {
        private const string ImagesFolder = "../Resources/";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImagesFolder + (parameter ?? value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
