/*
 * Base of the value converters that XAML can use as markup extensions, as in
 * Converter="{vh:MotionModeToImageSourceConverter}": the extension gives the converter itself.
 */
using System;
using System.Windows.Markup;

namespace MCManager.ViewModels.ViewHelpers
{
    public abstract class BaseConverter : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
