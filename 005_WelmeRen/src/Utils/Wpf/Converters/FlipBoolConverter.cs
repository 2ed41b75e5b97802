/*
 * Inverts a boolean in both binding directions, accepting any value whose string form parses as a
 * boolean.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WelmeRen.Utils.Wpf.Converters
{
    /// <summary>
    /// Boolean inverse converter
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class FlipBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return InverseBoolean(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return InverseBoolean(value);
        }

        private static object InverseBoolean(object value)
        {
            // A null value yields Binding.DoNothing, so the binding leaves its target unchanged.
            if (value == null)
                return Binding.DoNothing;

            bool converted = false;
            // Text that does not parse as a boolean, such as "yes", is treated as false and so
            // returns true.
            if (!Boolean.TryParse(value.ToString(), out converted))
                return true;

            return !converted;
        }
    }
}
