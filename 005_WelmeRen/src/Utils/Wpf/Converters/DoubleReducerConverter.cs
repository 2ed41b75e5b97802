/*
 * Shortens a double for display. Large values are scaled to thousands or millions, and very large
 * ones switch to exponent notation, with fewer decimals as the magnitude grows. Values that are
 * not doubles pass through unchanged, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WelmeRen.Utils.Wpf.Converters
{
    public class DoubleReducerConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// DoubleReducerConverter
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"> Set parameter to true to have the 'M$' units appended, otherwise the 'M$' 
        /// unit are not appended, they are summarized to the value</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                double val = (double)value;
                bool withUnit = false;
                // The parameter may be a bool or a string such as "True". Any other type leaves
                // the unit off, and a string that is not a boolean makes bool.Parse throw.
                if (parameter != null)
                {
                    if (parameter is bool)
                    {
                        withUnit = (bool)parameter;
                    }
                    else if (parameter is string)
                    {
                        withUnit = bool.Parse((string)parameter);
                    }
                }

                // The checks run from largest to smallest so the ranges never overlap. For
                // example, 2500000 becomes "2.50" plus the million unit when requested, 1500
                // becomes "1.50", and exactly 1000 falls through to the last branch as "1000".
                if (val > 1000000000)
                    return val.ToString("E", System.Globalization.CultureInfo.CurrentCulture);
                else if (val > 1000000)
                    return (val / 1000000).ToString("0.00", System.Globalization.CultureInfo.CurrentCulture) + (withUnit ? WelmeRen.Utils.Properties.Resources.MillionUnit : string.Empty);
                else if (val > 1000)
                    return (val / 1000).ToString("0.00", System.Globalization.CultureInfo.CurrentCulture) + (withUnit ? WelmeRen.Utils.Properties.Resources.ThousandUnit : string.Empty);
                else if (val < 1)
                    return val.ToString("#.000", System.Globalization.CultureInfo.CurrentCulture);
                else if (val < 10)
                    return val.ToString("0.00", System.Globalization.CultureInfo.CurrentCulture);
                else if (val < 100)
                    return val.ToString("0.0", System.Globalization.CultureInfo.CurrentCulture);
                else
                    return val.ToString("0", System.Globalization.CultureInfo.CurrentCulture);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
