// Stands in for the Lucene.Net 2.9 API (Lucene.Net.Index) on top of Lucene.Net 4.8.
extern alias lucene48;
using System.Collections.Generic;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using L48Index = lucene48::Lucene.Net.Index;
using L48Util = lucene48::Lucene.Net.Util;

namespace Lucene.Net.Index
{
    /// <summary>Adds documents to the index of a directory.</summary>
    public class IndexWriter
    {
        private readonly L48Index.IndexWriter _inner;

        /// <summary>With create true any index in the directory is replaced, else it is appended to.</summary>
        public IndexWriter(Store.Directory directory, Analyzer analyzer, bool create)
        {
            var config = new L48Index.IndexWriterConfig(Util.VersionMap.Index, analyzer.Inner)
            {
                OpenMode = create ? L48Index.OpenMode.CREATE : L48Index.OpenMode.APPEND,
            };
            _inner = new L48Index.IndexWriter(directory.Inner, config);
        }

        public void AddDocument(Document doc)
        {
            _inner.AddDocument(doc.Inner);
        }

        /// <summary>Merges the index into one segment.</summary>
        public void Optimize()
        {
            _inner.ForceMerge(1);
        }

        /// <summary>Commits and releases the writer.</summary>
        public void Close()
        {
            _inner.Dispose();
        }
    }

    /// <summary>A word of a field.</summary>
    public class Term
    {
        public Term(string field, string text)
        {
            Field = field;
            _text = text;
        }

        internal string Field { get; }

        private readonly string _text;

        public string Text()
        {
            return _text;
        }

        internal L48Index.Term ToInner()
        {
            return new L48Index.Term(Field, _text);
        }
    }

    /// <summary>Reads an index; wraps a Lucene.Net 4.8 reader.</summary>
    public class IndexReader
    {
        internal L48Index.IndexReader Inner { get; }

        internal IndexReader(L48Index.IndexReader inner)
        {
            Inner = inner;
        }

        /// <summary>Every term of every field, ordered by field, then text.</summary>
        public TermEnum Terms()
        {
            return new TermEnum(Inner);
        }
    }

    /// <summary>Walks terms; Next moves to the next one and is false past the last.</summary>
    public class TermEnum
    {
        private readonly IEnumerator<Term> _terms;

        internal TermEnum(L48Index.IndexReader reader)
        {
            _terms = Walk(reader).GetEnumerator();
        }

        private static IEnumerable<Term> Walk(L48Index.IndexReader reader)
        {
            var fields = L48Index.MultiFields.GetFields(reader);
            if (fields == null)
            {
                yield break;
            }
            foreach (string field in fields)
            {
                var terms = fields.GetTerms(field);
                if (terms == null)
                {
                    continue;
                }
                var termsEnum = terms.GetEnumerator();
                while (termsEnum.MoveNext())
                {
                    yield return new Term(field, termsEnum.Term.Utf8ToString());
                }
            }
        }

        public bool Next()
        {
            return _terms.MoveNext();
        }

        public Term Term()
        {
            return _terms.Current;
        }
    }
}
