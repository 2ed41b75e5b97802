// Stands in for the Lucene.Net 2.9 API (Lucene.Net.Search) on top of Lucene.Net 4.8.
extern alias lucene48;
using System;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using L48Index = lucene48::Lucene.Net.Index;
using L48Search = lucene48::Lucene.Net.Search;

namespace Lucene.Net.Search
{
    /// <summary>A query; wraps a Lucene.Net 4.8 query.</summary>
    public abstract class Query
    {
        internal abstract L48Search.Query Inner { get; }
    }

    /// <summary>Documents holding a term of the field that starts with the term's text.</summary>
    public class PrefixQuery : Query
    {
        private readonly L48Search.PrefixQuery _inner;

        public PrefixQuery(Term prefix)
        {
            _inner = new L48Search.PrefixQuery(prefix.ToInner());
        }

        internal override L48Search.Query Inner => _inner;
    }

    public class BooleanClause
    {
        public enum Occur
        {
            MUST,
            SHOULD,
        }
    }

    /// <summary>Combines queries: every MUST clause has to match, SHOULD clauses add to the score.</summary>
    public class BooleanQuery : Query
    {
        private readonly L48Search.BooleanQuery _inner = new L48Search.BooleanQuery();

        public void Add(Query query, BooleanClause.Occur occur)
        {
            _inner.Add(query.Inner, occur == BooleanClause.Occur.MUST ? L48Search.Occur.MUST : L48Search.Occur.SHOULD);
        }

        internal override L48Search.Query Inner => _inner;
    }

    /// <summary>Searches the index of a directory; Close releases the reader it opened.</summary>
    public class IndexSearcher
    {
        private readonly L48Index.DirectoryReader _reader;
        private readonly L48Search.IndexSearcher _inner;

        public IndexSearcher(Store.Directory directory)
        {
            _reader = L48Index.DirectoryReader.Open(directory.Inner);
            _inner = new L48Search.IndexSearcher(_reader);
        }

        /// <summary>All matching documents, best score first.</summary>
        public Hits Search(Query query)
        {
            var top = _inner.Search(query.Inner, Math.Max(1, _reader.MaxDoc));
            return new Hits(_inner, top.ScoreDocs);
        }

        public IndexReader GetIndexReader()
        {
            return new IndexReader(_reader);
        }

        public void Close()
        {
            _reader.Dispose();
        }
    }

    /// <summary>The result of a search.</summary>
    public class Hits
    {
        private readonly L48Search.IndexSearcher _searcher;
        private readonly L48Search.ScoreDoc[] _docs;

        internal Hits(L48Search.IndexSearcher searcher, L48Search.ScoreDoc[] docs)
        {
            _searcher = searcher;
            _docs = docs;
        }

        public int Length()
        {
            return _docs.Length;
        }

        public Document Doc(int n)
        {
            return new Document(_searcher.Doc(_docs[n].Doc));
        }
    }
}
