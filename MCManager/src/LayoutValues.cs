/*
 * Colours of the settings values: a value as the drive holds it, and a value edited but not yet
 * written to the drive.
 */
using System.Windows.Media;

namespace MCManager
{
    public static class LayoutValues
    {
        /// <summary>
        /// Text colour of a value in sync with the drive.
        /// </summary>
        public static readonly Color BaseColor = Colors.Black;

        /// <summary>
        /// Text colour of a value that differs from the drive's.
        /// </summary>
        public static readonly Color ModifiedColor = Colors.Red;
    }
}
