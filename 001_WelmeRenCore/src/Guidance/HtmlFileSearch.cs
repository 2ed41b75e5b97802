/*
 * Searches every .htm* file under a directory tree for a query and returns matching files, each
 * with a short highlighted excerpt. DoSearch first calls FillSearchVector, which parses the query
 * into included and excluded terms held in m_searchVector. It then reduces each file to plain text
 * with ConvertHtmlToText and keeps the file only if every included term occurs and no excluded
 * term does. The kept text is trimmed to a window of about 160 characters around the matches, and
 * each included term is wrapped in bold tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelmeRen.Core.Guidance
{
    internal class HtmlFileSearchResult
    {
        /// <summary>
        /// The matching file, and its plain-text excerpt with included terms wrapped in &lt;b&gt;
        /// tags.
        /// </summary>
        public FileInfo File;
        public string Excerpt;  
    }

    internal class HtmlFileSearch
    {
        private readonly DirectoryInfo m_dir;

        internal HtmlFileSearch(DirectoryInfo dir)
        {
            m_dir = dir;
        }

        /// <summary>
        /// IndexOf throws when startIndex is past the end of the string, so that case becomes -1,
        /// the same as "not found", for the excerpt arithmetic below.
        /// </summary>
        private int Find(string source, char value, int startIndex)
        {
            try
            {
                return source.IndexOf(value, startIndex);
            }
            catch (ArgumentOutOfRangeException)
            {
                return -1;
            }
        }

        internal IEnumerable<HtmlFileSearchResult> DoSearch(string searchText)
        {
            FillSearchVector(searchText);
            // An empty or all-blank query yields no terms and returns no results without reading
            // any file.
            if (m_searchVector.Count == 0)
            {
                return Enumerable.Empty<HtmlFileSearchResult>();
            }
            var result = new List<HtmlFileSearchResult>();
            foreach (var file in m_dir.GetFiles("*.htm*", SearchOption.AllDirectories))
            {
                var fileText = ConvertHtmlToText(file);
                // Files without a <body> tag or with no text left after tag stripping convert to
                // an empty string and are skipped.
                if (fileText.Length < 1)
                {
                    continue;
                }
                var ok = true;
                var hits = 0;
                var last = 0;
                foreach (var term in m_searchVector)
                {
                    var idx = fileText.IndexOf(term.Text, StringComparison.CurrentCultureIgnoreCase);
                    // Fails the file when an included term is missing or an excluded term is
                    // present. Matching is case-insensitive under the current culture and finds
                    // only the first occurrence.
                    if ((idx < 0)==term.Contains)
                    {
                        ok = false;
                        break;
                    }
                    if (idx < 0)
                    {
                        continue;
                    }
                    // hits counts the included terms found, and last ends up as the largest end
                    // index of any first match.
                    hits += 1;
                    idx += term.Text.Length;
                    if (last < idx)
                    {
                        last = idx;
                    }
                }
                if (!ok)
                {
                    continue;
                }

                if (fileText.Length > 165)
                {
                    // Adds 56 characters of trailing context after the last match when there is
                    // one hit and 26 otherwise. For example, a single term ending at index 300
                    // gives last = 356.
                    last += (160 >> (hits == 1 ? 2 : 4)) + 16;
                    if (last < 160)
                    {
                        // All matches fall near the start, so the excerpt is simply the text up to
                        // the first space at or after index 160.
                        last = Find(fileText, ' ', 160);
                        if (last > 0)
                        {
                            fileText = fileText.Remove(last);
                        }
                    }
                    else
                    {
                        // Cuts at the first space at or after last; with no later space the full
                        // text stays and last is taken as its final index.
                        last = Find(fileText, ' ', last);
                        if (last > 0)
                        {
                            fileText = fileText.Remove(last);
                        }
                        else
                        {
                            last = fileText.Length - 1;
                        }
                        if (last > 170)
                        {
                            // Drops the text before the first space at or after last - 170,
                            // keeping roughly the last 160 to 170 characters. In the example, a
                            // cut at 358 keeps the text that follows the first space at or after
                            // 188.
                            var first = Find(fileText, ' ', last - 160 - 10);
                            if (first > 0)
                            {
                                fileText = fileText.Substring(first + 1);
                            }
                        }
                    }
                }

                // Only the first occurrence of each included term in the excerpt is bolded. A term
                // cut off by trimming stays plain.
                foreach (var term in m_searchVector)
                {
                    if (!term.Contains)
                    {
                        continue;
                    }
                    var idx = fileText.IndexOf(term.Text, StringComparison.CurrentCultureIgnoreCase);
                    if (idx < 0)
                    {
                        continue;
                    }
                    // The closing tag goes in first so that idx still points at the term's start
                    // when the opening tag is inserted.
                    fileText = fileText.Insert(idx + term.Text.Length, "</b>");
                    fileText = fileText.Insert(idx, "<b>");
                }
                result.Add(new HtmlFileSearchResult{File = file, Excerpt = fileText});
            }
            return result;
        }

        private class SearchTerm
        {
            private readonly string m_text;
            private readonly bool m_contains;

            public SearchTerm(string text, bool contains = true)
            {
                m_text = text;
                m_contains = contains;
            }

            public string Text => m_text;

            public bool Contains => m_contains;
        }

        /// <summary>
        /// Rebuilt by each FillSearchVector call; DoSearch reads it right after filling it.
        /// </summary>
        private List<SearchTerm> m_searchVector;

        // breaks up search text and stores it into SearchVector
        private void FillSearchVector(string searchText)
        {
            m_searchVector = new List<SearchTerm>();
            // Each pass takes one term off the front of searchText, until the text runs out or a
            // final term ends the loop.
            while (searchText.Length > 0)
            {
                var strPositive = true;
                if (searchText[0] == '-')
                {
                    int j = searchText.Length;
                    searchText = searchText.TrimStart(new []{'-', ' '});
                    // Only a single leading '-' directly followed by a non-space character marks
                    // an excluded term. "-foo" excludes foo, while "--foo" and "- foo" both
                    // include foo.
                    if (searchText.Length == j - 1)
                     strPositive = false;
                }

                if (searchText.Length > 0 && searchText[0] == '"')
                {
                    //check if there is an OPEN and CLOSE quote
                    int nextDblQuote = searchText.IndexOf('"', 1);
                    if (nextDblQuote == -1)
                    {
                        //it's a scenario of -"term1, term2, term3, term4, ... with no closing quote ... rest of the search text goes into SearchTerm
                        m_searchVector.Add(new SearchTerm(searchText.Substring(1), strPositive));
                        return;
                    }
                    // An empty pair of quotes adds no term and is simply skipped.
                    if (nextDblQuote > 1)
                    {
                        //it's a normal search term enclosed in quotation marks -"term1:..."
                        m_searchVector.Add(new SearchTerm(searchText.Substring(1, nextDblQuote-1), strPositive));
                    }
                    // TrimStart with an empty character array trims leading white space.
                    searchText = searchText.Substring(nextDblQuote + 1).TrimStart(new char[] {});
                }
                else
                {
                    var nextSpaceDelimiter = searchText.IndexOf(' ');
                    // When the text has no space after the first character, the whole remainder
                    // becomes the last term.
                    if (nextSpaceDelimiter < 1)
                    {
                        //it's the last term, written without "quotes"
                        m_searchVector.Add(new SearchTerm(searchText, strPositive));
                        return;
                    }
                    if (nextSpaceDelimiter > 0)
                    {
                        //for case- actualterm1 actualterm2 actualterm3 actualterm4 ...
                        m_searchVector.Add(new SearchTerm(searchText.Substring(0, nextSpaceDelimiter), strPositive));
                    }
                    searchText = searchText.Substring(nextSpaceDelimiter + 1).TrimStart(new char[] { });
                }
            }
        }

        private string ConvertHtmlToText(FileInfo htmlFile)
        {
            // unfortunately all but the grossest html conversion into text takes a lot of logic
            // we could use a nice library here http://www.codeproject.com/Articles/11902/Convert-HTML-to-Plain-Text-2 but it is more logic
            // than we need. the following simple routine removes the simplest tags. the weakness is that it will deliver
            // garbage if the bells and whistles used in html is not simple. but we control the .html created
            // so hopefully will not be a problem in the near future.
            // assuming that the body tag is not nested eliminates the need to skip over tags inside
            var htmlText = File.ReadAllText(htmlFile.FullName);
            // The search is ordinal and case-sensitive, and it matches only a bare <body> tag.
            // Text before that tag is dropped.
            var lastTag = htmlText.IndexOf(@"<body>", StringComparison.Ordinal);
            if (lastTag < 0)
            {
                return string.Empty;
            }
            htmlText = htmlText.Substring(lastTag + 6);
            lastTag = 0;
            // Each pass removes one '<'...'>' span and searches again from the same index, because
            // the following text has shifted into the removed span's place.
            while ((lastTag = htmlText.IndexOf('<', lastTag)) >= 0)
            {
                var nextTag = htmlText.IndexOf('>', lastTag + 1);
                if (nextTag < 0)
                {
                    // An unclosed '<' cuts off everything from that point to the end.
                    htmlText = htmlText.Substring(0, lastTag);
                    break;
                }
                var numOfCharsToRemove = (nextTag) - lastTag + 1;
                htmlText = htmlText.Remove(lastTag, numOfCharsToRemove);
            }
            htmlText = htmlText.Trim();
            // Only space characters are collapsed, first runs of four and then runs of two, until
            // no double space remains. Tabs and line breaks are kept.
            while (htmlText.Contains(@"    "))
            {
                htmlText = htmlText.Replace(@"    ", @" ");
            }
            while (htmlText.Contains(@"  "))
            {
                htmlText = htmlText.Replace(@"  ", @" ");
            }
            return htmlText;
        }
    }
}
