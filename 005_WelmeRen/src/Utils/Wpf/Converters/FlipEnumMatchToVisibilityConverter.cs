namespace WelmeRen.Utils.Wpf.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;

    /// <summary>
    /// Value converter to flip value of EnumMatchToBooleanConverter to a visibility.
    /// </summary>
    public class FlipEnumMatchToVisibilityConverter : EnumMatchToBooleanConverter
    {
        /// <summary>
        /// Convert method.
        /// Implementation for IValueConverter
        /// </summary>
        /// <param name="value">Input value</param>
        /// <param name="targetType">Target type of conversion</param>
        /// <param name="parameter">conversion parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>Converted value</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A match collapses the element and a mismatch shows it. The base Convert must return
            // a bool here, or the cast throws.
            return (bool)base.Convert(value, targetType, parameter, culture) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Convert back method.
        /// Implementation for IValueConverter
        /// </summary>
        /// <param name="value">value to be converted back</param>
        /// <param name="targetType">Target type</param>
        /// <param name="parameter">Parameter for conversion</param>
        /// <param name="culture">Culture</param>
        /// <returns>Converted value</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden maps back as a mismatch, the same as Visible. The cast throws if the binding
            // passes anything other than a Visibility.
            var visibility = (Visibility)value;
            return base.ConvertBack(visibility == Visibility.Collapsed, targetType, parameter, culture);
        }
    }
}
