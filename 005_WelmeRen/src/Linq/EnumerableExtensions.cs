using System.Collections.Generic;
using System.Linq;

namespace WelmeRen.Linq
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when the sequence has no item.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }
    }
}
