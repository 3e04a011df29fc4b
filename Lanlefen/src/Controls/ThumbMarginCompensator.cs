/*
 * Value converter turning a padding Thickness into a compensating margin, one way only; any other
 * input gives UnsetValue.
 */
namespace Lanlefen.Controls
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    internal class ThumbMarginCompensator : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(!(value is Thickness)) { return DependencyProperty.UnsetValue; }
            var padding = (Thickness)value;
            // Example: padding 2,1,2,1 gives margin 3,3,4,3; the right side is always 4.
            return new Thickness(5 - padding.Left, 4 - padding.Top, 4, 4 - padding.Bottom);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
