namespace WelmeRen.Utils.Wpf.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Gives an indent size when given a nesting level.
    /// </summary>
    public class LevelToIndentConverter : IValueConverter
    {
        /// <summary>
        /// Convert method.
        /// Implementation for IValueConverter
        /// </summary>
        /// <param name="o">Input value</param>
        /// <param name="type">Target type</param>
        /// <param name="parameter">Conversion parameter</param>
        /// <param name="culture">Culture</param>
        /// <returns>Converted value</returns>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            double indentSize = 0;

            if (parameter != null)
            {
                // If the parameter does not parse, TryParse sets indentSize to zero and every
                // level gets no indent. Parsing uses the current thread culture, not the culture
                // argument.
                double.TryParse(parameter.ToString(), out indentSize);
            }

            // The value must be a boxed int or the cast throws. For example, level 3 with
            // parameter "12.5" gives 37.5.
            return (int)o * indentSize;
        }

        /// <summary>
        /// Convert back method.
        /// Not currently supported.
        /// Implementation for IValueConverter
        /// </summary>
        /// <param name="o">value to be converted back</param>
        /// <param name="type">Target type</param>
        /// <param name="parameter">Prameter for conversion</param>
        /// <param name="culture">Culture</param>
        /// <returns>Converted value</returns>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
