/*
 * Formats a bound number with two fixed decimals for display, and parses edited text back to a
 * double, accepting the currency style of the current culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WelmeRen.Utils.Wpf.Converters
{
    public class CurrencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format("{0:f}", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = 0;
            // Any text that fails to parse becomes 0d instead of raising an error.
            if (double.TryParse(value.ToString(), System.Globalization.NumberStyles.Currency, CultureInfo.CurrentCulture, out val))
            {
                return val;
            }
            else
                return 0d;

        }

    }
}
