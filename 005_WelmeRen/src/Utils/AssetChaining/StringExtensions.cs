using System.Linq;
using System.Text.RegularExpressions;

namespace WelmeRen.Utils.AssetChaining
{
    public static class StringExtensions
    {
        /// <summary>
        /// Swaps every occurrence of first and second at once: "A+B" with A and B gives "B+A".
        /// </summary>
        public static string Exchange2Substrings(this string text, string first, string second)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
                return text;
            // The longer one is tried first so that neither is cut out of the other.
            var pattern = string.Join("|", new[] { first, second }.OrderByDescending(s => s.Length).Select(Regex.Escape));
            return Regex.Replace(text, pattern, match => match.Value == first ? second : first);
        }
    }
}
