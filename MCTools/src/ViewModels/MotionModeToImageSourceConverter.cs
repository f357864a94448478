/*
 * Maps a MotionModes value to an image source string. It passes an image file name as the
 * parameter to ConfigKeyToImageSourceConverter, with the other arguments null. TorqueVelocity
 * shares the torque image, and any unlisted mode falls back to the position image.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using MCManager.Models.Enums;
using MCManager.ViewModels.ViewHelpers;
using MCLocalization.Resources;

namespace MCTools.ViewModels
{
    public class MotionModeToImageSourceConverter : BaseConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var convert = new ConfigKeyToImageSourceConverter();
            // value must be a boxed MotionModes; unboxing a null value throws
            // NullReferenceException before any image is chosen.
            switch ((MotionModes)value)
            {
                case MotionModes.Position:
                    return (string)convert.Convert(null, null, "motion_mode_position.png", null);
                case MotionModes.Velocity:
                    return (string)convert.Convert(null, null, "motion_mode_velocity.png", null);
                case MotionModes.Torque:
                    return (string)convert.Convert(null, null, "motion_mode_torque.png", null);
                case MotionModes.Current:
                    return (string)convert.Convert(null, null, "motion_mode_torque.png", null);
                case MotionModes.Homing:
                    return (string)convert.Convert(null, null, "motion_mode_homing.png", null);
                case MotionModes.Oscillation:
                    return (string)convert.Convert(null, null, "motion_mode_oscillation.png", null);
                case MotionModes.OpenLoop:
                    return (string)convert.Convert(null, null, "motion_mode_open_loop.png", null);

                default:
                    return (string)convert.Convert(null, null, "motion_mode_position.png", null);
            }
        }

        /// <summary>
        /// Throws on every call, so bindings that use this converter must not write back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Cant convert back");
        }
    }
}
