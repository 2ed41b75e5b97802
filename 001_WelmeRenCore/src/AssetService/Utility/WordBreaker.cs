/*
 * Splits text into word tokens with Lucene's StandardAnalyzer in 2.9 compatibility mode, the same
 * analyzer settings as Index's string-path BeginIndex, so query tokens line up with indexed terms.
 * Search uses it to split keys, and a separate helper tests whether a character falls in a fixed
 * set of ranges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Tokenattributes;
using Lucene.Net.Util;

namespace WelmeRen.Core.AssetService.Utility
{
    public static class WordBreaker
    {
        public static string[] BreakStandard(string text)
        {
            // Null or empty text throws; whitespace-only text passes this check and yields an
            // empty array.
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentNullException("text");
            }
            var strReader = new StringReader(text);
            Analyzer standardAnalyer = new StandardAnalyzer(Lucene.Net.Util.Version.LUCENE_29);
            // No field name is passed. The tokens come out lowercased by the StandardAnalyzer
            // chain, in input order.
            TokenStream tokenStream = standardAnalyer.TokenStream(null, strReader);
            var words = new List<string>();
            while (tokenStream.IncrementToken())
            {
                // The term attribute is read after each IncrementToken; tokens without it are
                // skipped.
                var itermAttr = tokenStream.GetAttribute(typeof(Lucene.Net.Analysis.Tokenattributes.TermAttribute)) as Lucene.Net.Analysis.Tokenattributes.TermAttribute;
                if (itermAttr != null)
                {
                    words.Add(itermAttr.Term());
                }
            }
            return words.ToArray();
        }


        public static bool IsCJCharacter(char c)
        {
            // Returns true when the UTF-16 unit falls within any of the nine inclusive ranges.
            // Surrogate units lie outside all of them, so characters beyond the Basic Multilingual
            // Plane never match.
            if ((c >= '\u3100' && c <= '\u312f') ||
                (c >= '\u3040' && c <= '\u309f') ||
                (c >= '\u30a0' && c <= '\u30ff') ||
                (c >= '\u31f0' && c <= '\u31ff') ||
                (c >= '\u3300' && c <= '\u337f') ||
                (c >= '\u3400' && c <= '\u4DBF') ||
                (c >= '\u4E00' && c <= '\u9FFF') ||
                (c >= '\uF900' && c <= '\uFAFF') ||
                (c >= '\uFF65' && c <= '\uFF9F'))
                return true;
            else
                return false;
        }
    }
}
