/*
 * Splits a text into plain runs and hyperlinks by scanning regex matches left to right: the gap
 * before each match becomes a Run, the match becomes a Hyperlink, and the tail after the last
 * match becomes a final Run. With checkMarkDown the combined pattern also accepts [text](url),
 * whose text is shown and whose url is the target.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace WelmeRen.Utils.Misc
{
    /// <summary>
    /// Finds web links in text (http, https, ftp, www.; with checkMarkDown also [text](url))
    /// and turns the text into a WPF paragraph of runs and hyperlinks.
    /// </summary>
    public static class HyperLinkParseUtil
    {
        private static readonly Regex s_url = new Regex(@"\b(?:(?:https?|ftp)://|www\.)[^\s<>""]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Both alternatives name their address group url, so the caller reads one group whichever
        /// branch matched; only the bracket form sets the text group.
        /// </summary>
        private static readonly Regex s_markDownOrUrl = new Regex(@"\[(?<text>[^\]]+)\]\((?<url>[^)\s]+)\)|(?<url>\b(?:(?:https?|ftp)://|www\.)[^\s<>""]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static bool ContainHyperLink(string text)
        {
            return !string.IsNullOrEmpty(text) && s_url.IsMatch(text);
        }

        public static Paragraph ProcessTextForURLs(string text, RequestNavigateEventHandler requestNavigate, bool checkMarkDown)
        {
            var paragraph = new Paragraph();
            if (string.IsNullOrEmpty(text))
            {
                return paragraph;
            }
            int last = 0;
            foreach (Match match in (checkMarkDown ? s_markDownOrUrl : s_url).Matches(text))
            {
                if (match.Index > last)
                {
                    paragraph.Inlines.Add(new Run(text.Substring(last, match.Index - last)));
                }
                string url = match.Groups["url"].Success ? match.Groups["url"].Value : match.Value;
                string linkText = match.Groups["text"].Success ? match.Groups["text"].Value : url;
                var hyperlink = new Hyperlink(new Run(linkText));
                if (Uri.TryCreate(url.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + url : url, UriKind.Absolute, out Uri uri))
                {
                    hyperlink.NavigateUri = uri;
                }
                if (requestNavigate != null)
                {
                    hyperlink.RequestNavigate += requestNavigate;
                }
                paragraph.Inlines.Add(hyperlink);
                // Moves past the match so the next gap, and the final tail, begin right after it.
                last = match.Index + match.Length;
            }
            if (last < text.Length)
            {
                paragraph.Inlines.Add(new Run(text.Substring(last)));
            }
            return paragraph;
        }
    }
}
