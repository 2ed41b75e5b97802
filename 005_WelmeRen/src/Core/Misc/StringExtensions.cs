namespace WelmeRen.Core.Misc
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text followed by a colon, unless it ends with one already.
        /// </summary>
        public static string AddTrailingColon(this string text)
        {
            return text != null && text.EndsWith(":", System.StringComparison.Ordinal) ? text : text + ":";
        }
    }
}
