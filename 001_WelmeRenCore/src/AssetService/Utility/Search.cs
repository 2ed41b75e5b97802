/*
 * Reads the Lucene index that Index writes, using the field name constants declared here.
 * GetSearchResults turns a key into word tokens, requires each one as a prefix of some Content
 * term, and rebuilds Family objects from the stored fields. SearchAutoComplement returns
 * suggestion strings: indexed terms that start with the key, plus display names of matching
 * documents. Both apply the caller's FilterProc as a reject test. Each call opens its own searcher
 * and directory and closes them in a finally block.
 */
using WelmeRen.Core.AssetService.Objects;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WelmeRen.Core.AssetService.Utility
{
    public static class Search
    {
        public const string FieldId = "ID";
        public const string FieldDisplayName = "DisplayName";
        public const string FieldFilePath = "FilePath";
        public const string FieldContent = "Content";
        public const string FieldFlags = "Flags";

        public static IEnumerable<Guid> SearchResult(SearchInfo searchInfo)
        {
            // Projects the already filled result list to its ids.
            return GetSearchResults(searchInfo).Select(f => f.Id);
        }

        public static IEnumerable<Family> GetSearchResults(SearchInfo searchInfo)
        {
            // Passing false opens the existing index instead of creating a new one.
            Lucene.Net.Store.Directory dir = FSDirectory.GetDirectory(searchInfo.IndexDirectory, false);
            IndexSearcher searcher = new IndexSearcher(dir);
            List<Family> searchResults = new List<Family>();
            try
            {
                // WordBreaker throws for a null or empty key; this happens inside the try, so the
                // finally block still closes the searcher.
                var query = CreateFullSearchQuery(searchInfo.Key);
                var hits = searcher.Search(query);

                for (int i = 0; i < hits.Length(); i++)
                {
                    Document doc = hits.Doc(i);
                    var fm = new Family();
                    fm.FilePath = doc.Get(Search.FieldFilePath);
                    fm.Id = new Guid(doc.Get(Search.FieldId));
                    fm.DisplayName = doc.Get(Search.FieldDisplayName);
                    var strFlags = doc.Get(FieldFlags);
                    // Documents without a Flags field keep the default NumericFlags.
                    if (strFlags != null)
                    {
                        fm.NumericFlags = Int32.Parse(strFlags, CultureInfo.InvariantCulture);
                    }
                    // FilterProc returning true excludes the family.
                    if (searchInfo.FilterProc != null && searchInfo.FilterProc(fm.Flags))
                    {
                        continue;
                    }
                    searchResults.Add(fm);
                }
            }
            finally
            {
                searcher.Close();
                dir.Close();
            }
            return searchResults;
        }

        /// <summary>
        /// Each token becomes a required prefix clause: "steel door" matches only documents with
        /// Content terms starting with "steel" and with "door".
        /// </summary>
        private static Lucene.Net.Search.Query CreateFullSearchQuery(String key)
        {
            var keySegments = WordBreaker.BreakStandard(key);
            var query = new BooleanQuery();
            for (int i = 0, length = keySegments.Length; i < length; i++)
            {
                // Tokens are lowercased so they match the lowercase terms StandardAnalyzer wrote
                // into Content.
                var keySegment = keySegments[i].Trim().ToLower(CultureInfo.CurrentCulture);
                if (keySegment.Length > 0 && !Index.IsLuceneKeyWord(keySegment))
                {
                    var subQuery = new PrefixQuery(new Term(FieldContent, keySegment));
                    query.Add(subQuery, BooleanClause.Occur.MUST);
                }
            }
            return query;
        }

        private static IEnumerable<String> EmptyResults
        {
            get { return Enumerable.Empty<String>(); }
        }

        public static IEnumerable<String> SearchAutoComplement(SearchInfo searchInfo) 
        {
            string strKey = searchInfo.Key.Trim().ToLower(CultureInfo.CurrentCulture);
            // A key that is empty or only whitespace returns no suggestions without opening the
            // index.
            if (strKey.Length <= 0) 
            {
                return EmptyResults;
            }

            Lucene.Net.Store.Directory dir = FSDirectory.GetDirectory(searchInfo.IndexDirectory, false);
            IndexSearcher searcher = new IndexSearcher(dir);
            try
            {
                var query = CreateAutoSuggestionQuery(strKey);
                var hits = searcher.Search(query);

                // If no document matches, nothing is suggested, not even matching terms.
                if (hits.Length() <= 0)
                {
                    return EmptyResults;
                }
                //字典中的关键字建议
                var indexReader = searcher.GetIndexReader();
                // Only Content is indexed, so the term enumeration covers Content terms, and it is
                // scanned in full on every call.
                var terms = indexReader.Terms();
                
                var results = new HashSet<string>();
                while (terms.Next())
                {
                    var strTerm = terms.Term().Text();
                    // Term suggestions are not passed through FilterProc; only document display
                    // names are filtered.
                    if (strTerm.StartsWith(strKey, StringComparison.OrdinalIgnoreCase))
                    {
                        results.Add(strTerm);
                    }
                }

                for (int i = 0; i < hits.Length(); i++)
                {
                    var doc = hits.Doc(i);
                    var strFlags = doc.Get(FieldFlags);
                    // A document is kept whenever it lacks a Flags field or no FilterProc is
                    // given.
                    if (strFlags != null && (searchInfo.FilterProc != null))
                    {
                        var flags = (AssetFlags)Int32.Parse(strFlags, CultureInfo.InvariantCulture);
                        if (searchInfo.FilterProc(flags))
                        {
                            continue;
                        }
                    }
                    var displayName = doc.Get(FieldDisplayName);
                    // A display name is skipped when its lowercase form is already in the set,
                    // e.g. "Door" after the term "door". Otherwise it is added with its original
                    // casing.
                    if (!results.Contains(displayName.ToLower(CultureInfo.CurrentCulture)))
                    {
                        results.Add(displayName);
                    }
                }
                // The HashSet is returned as is, so suggestion order is unspecified.
                return results;

            }
            finally
            {
                searcher.Close();
                dir.Close();
            }
        }
        /// <summary>
        /// A single-token key becomes one prefix query on the whole key, e.g. "door" matches
        /// Content:door*. Several tokens become optional clauses, so a document matching any one
        /// token is a hit.
        /// </summary>
        private static Lucene.Net.Search.Query CreateAutoSuggestionQuery(string key)
        {
            var term = new Term(FieldContent, key);
            var tokens = WordBreaker.BreakStandard(key);
            if (tokens.Length == 1)
            {
                return new PrefixQuery(term);
            }
            var subQuery = new BooleanQuery();
            for (int i = 0, length = tokens.Length; i < length; i++)
            {
                var strTemp = tokens[i].Trim().ToLower(CultureInfo.CurrentCulture);
                if (strTemp.Length > 0)
                {
                    var term2 = new Term(FieldContent, strTemp);
                    var prefixQuery = new PrefixQuery(term2);
                    subQuery.Add(prefixQuery, BooleanClause.Occur.SHOULD);
                }
            }
            return subQuery;
        }
    }
}
