using System;
using System.Globalization;
using System.Windows.Data;

namespace WelmeRen.Utils.Wpf.Converters
{
    /// <summary>
    /// Boolean inverse converter
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BooleanInverseConverter : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value"> value is binding value</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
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
            // The cast throws InvalidCastException for null or non-bool values. ConvertBack
            // applies the same inversion, so two-way bindings round-trip.
            return !(bool)value;
        }
    }
}
