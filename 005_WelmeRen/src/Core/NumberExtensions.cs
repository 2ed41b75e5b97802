using System;
using System.Globalization;

namespace WelmeRen.Core
{
    public static class NumberExtensions
    {
        /// <summary>The largest difference two doubles may have and still count as equal.</summary>
        public const double Tolerance = 1e-6;

        public static bool EqualsWithTolerance(this double value, double other)
        {
            return Math.Abs(value - other) <= Tolerance;
        }

        public static bool LargerOrEqual(this double value, double other)
        {
            return value > other || value.EqualsWithTolerance(other);
        }

        public static bool SmallerOrEqual(this double value, double other)
        {
            return value < other || value.EqualsWithTolerance(other);
        }

        /// <summary>
        /// A number written in the current culture (e.g. "1234,5" in de-DE), rewritten in the
        /// invariant culture ("1234.5"). Text that is no such number is returned as it is.
        /// </summary>
        public static string ConvertDoubleStringToInvariantCulture(this string text)
        {
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
            {
                return value.ToString("R", CultureInfo.InvariantCulture);
            }
            return text;
        }
    }
}
