/*
 * Maps the base enum-match result to Visible or Collapsed for binding. On the way back, Visible
 * becomes true and any other visibility becomes false before it is handed to the base conversion.
 */
using System;
using System.Windows;

namespace WelmeRen.Utils.Wpf.Converters
{
    public class EnumMatchToVisibilityConverter : EnumMatchToBooleanConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)base.Convert(value, targetType, parameter, culture) ? Visibility.Visible : Visibility.Collapsed;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = (Visibility)value;
            return base.ConvertBack(visibility == Visibility.Visible, targetType, parameter, culture);
        }

    }
}
