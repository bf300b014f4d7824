/*
 * Negates a boolean value for one-way WPF bindings.
 */
using System;
using System.Windows.Data;

namespace CalClient
{
    [ValueConversion(typeof(Boolean), typeof(Boolean))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Only an exact bool target is accepted, and a null or non-bool value makes the cast
            // throw; ConvertBack always throws, so two-way bindings fail.
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
