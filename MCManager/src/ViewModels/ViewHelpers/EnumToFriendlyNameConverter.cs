/*
 * Gives the display text of an enum member (its localized description), e.g. for the review rows
 * and combo boxes that list settings options.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MCManager.ViewModels.ViewHelpers
{
    public class EnumToFriendlyNameConverter : IValueConverter
    {
        /// <summary>
        /// The member's localized description; a value that is not an enum member is returned as text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Enum member = value as Enum;
            if (member != null)
            {
                return member.GetLocalizedDescription();
            }
            return (value != null) ? value.ToString() : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
