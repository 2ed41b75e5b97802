/*
 * Converts a fraction such as 0.45 to a percent string such as "45%" and parses such strings back,
 * using the invariant culture both ways.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// Exchange the type between double and percent string.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class PercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The int cast truncates toward zero, so 0.456 becomes 45 and -0.005 becomes 0, which
            // passes the range check.
            var progressPercentage = (int) ((double) value * 100);

            if (progressPercentage < 0 || progressPercentage > 100)
            {
                throw new InvalidProgramException(string.Format(CultureInfo.InvariantCulture, "{0} is not in [0, 100]", progressPercentage));
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}%", progressPercentage);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strValue = value as string;
            if (string.IsNullOrEmpty(value as string))
            {
                throw new ArgumentNullException("value");
            }

            // Drops the last character, taken to be the percent sign, so "45%" parses to 45. Input
            // that is not a string also fails the empty check above.
            return double.Parse(strValue.Remove(strValue.Length - 1), CultureInfo.InvariantCulture);
        }
    }
}
