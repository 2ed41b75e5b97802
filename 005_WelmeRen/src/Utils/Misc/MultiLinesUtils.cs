/*
 * Detects CR or LF in text and flattens multi-line text into one line.
 */
using System;

namespace WelmeRen.Utils.Misc
{
    public static class MultiLinesUtils
    {
        /// <summary>
        /// \r\n is listed first so a Windows break splits once, not into an empty line and an extra
        /// space.
        /// </summary>
        private static readonly string[] s_lineBreaks = { "\r\n", "\n", "\r" };

        public static bool IsMultiLine(string text)
        {
            return !string.IsNullOrEmpty(text) && text.IndexOfAny(new[] { '\r', '\n' }) >= 0;
        }

        /// <summary>
        /// The lines joined by single spaces.
        /// </summary>
        public static string ConvertToSingleLine(string text)
        {
            return IsMultiLine(text) ? string.Join(" ", text.Split(s_lineBreaks, StringSplitOptions.None)) : text;
        }
    }
}
