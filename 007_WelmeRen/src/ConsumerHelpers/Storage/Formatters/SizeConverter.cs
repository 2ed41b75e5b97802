/*
 * WPF value converter that turns a byte count into text in the largest unit of GB, MB, KB or Bytes
 * that the count exceeds, with at most one decimal place.
 */
using System;
using System.Windows.Data;

namespace ConsumerHelpers.Storage.Formatters
{
    public class SizeConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            long byteCount = (long)value;

            string[] fileUnits = { "GB", "MB", "KB", "Bytes" };
            // Starts at 1024^3 for GB and divides by 1024 per unit, so the scales tried are
            // 1073741824, 1048576, 1024 and 1.
            long scale = (long)Math.Pow(1024, fileUnits.Length - 1);

            foreach (string unit in fileUnits)
            {
                // Strictly greater: 1536 gives "1.5 KB", but exactly 1024 falls through to "1024
                // Bytes", and 0 or 1 byte matches no unit and yields "".
                if (byteCount > scale)
                {
                    return String.Format("{0:##.#} {1}", (decimal)byteCount / (decimal)scale, unit);
                }
                scale /= 1024;
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
