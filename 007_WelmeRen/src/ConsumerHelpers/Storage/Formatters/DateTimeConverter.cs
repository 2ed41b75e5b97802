/*
 * WPF value converter that shows a DateTime as a month, day and year string such as "Mar 05,
 * 2012", and parses text back with DateTime.Parse.
 */
using System;
using System.Windows.Data;

namespace ConsumerHelpers.Storage.Formatters
{
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // Uses the thread's current culture, not the culture argument; a value that is not
                // a DateTime throws InvalidCastException.
                return ((DateTime)value).ToString("MMM dd, yyyy");
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DateTime.Parse(value.ToString());
        }
    }
}
