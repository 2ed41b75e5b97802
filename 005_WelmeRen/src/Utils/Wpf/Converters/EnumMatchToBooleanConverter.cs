using System;
using System.Globalization;
using System.Windows.Data;

namespace WelmeRen.Utils.Wpf.Converters
{
    /// <summary>
    /// True when the value's name equals the converter parameter; back, true gives the enum
    /// member the parameter names and false changes nothing.
    /// </summary>
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }
            return string.Equals(value.ToString(), parameter.ToString(), StringComparison.Ordinal);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isMatch && isMatch && parameter != null)
            {
                return Enum.Parse(targetType, parameter.ToString());
            }
            return Binding.DoNothing;
        }
    }
}
