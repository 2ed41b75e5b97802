// Stands in for the Lucene.Net 2.9 API (Lucene.Net.Analysis, .Standard, .Tokenattributes) on top of Lucene.Net 4.8.
extern alias lucene48;
using System;
using System.IO;
using L48Analysis = lucene48::Lucene.Net.Analysis;
using L48Standard = lucene48::Lucene.Net.Analysis.Standard;
using L48Attributes = lucene48::Lucene.Net.Analysis.TokenAttributes;

namespace Lucene.Net.Analysis
{
    /// <summary>Splits text into terms; wraps a Lucene.Net 4.8 analyzer.</summary>
    public abstract class Analyzer
    {
        internal L48Analysis.Analyzer Inner { get; }

        protected internal Analyzer(L48Analysis.Analyzer inner)
        {
            Inner = inner;
        }

        public TokenStream TokenStream(string fieldName, TextReader reader)
        {
            return new TokenStream(Inner.GetTokenStream(fieldName ?? string.Empty, reader));
        }
    }

    /// <summary>
    /// The terms of one text. Unlike 4.8 it needs no Reset before the first token: that, End
    /// and the release of the stream are done here.
    /// </summary>
    public sealed class TokenStream
    {
        private readonly L48Analysis.TokenStream _inner;
        private readonly Tokenattributes.TermAttribute _term;
        private bool _started;
        private bool _ended;

        internal TokenStream(L48Analysis.TokenStream inner)
        {
            _inner = inner;
            _term = new Tokenattributes.TermAttribute(inner.AddAttribute<L48Attributes.ICharTermAttribute>());
        }

        public bool IncrementToken()
        {
            if (_ended)
            {
                return false;
            }
            if (!_started)
            {
                _inner.Reset();
                _started = true;
            }
            if (_inner.IncrementToken())
            {
                return true;
            }
            _inner.End();
            _inner.Dispose();
            _ended = true;
            return false;
        }

        public object GetAttribute(Type attributeType)
        {
            if (attributeType == typeof(Tokenattributes.TermAttribute))
            {
                return _term;
            }
            throw new ArgumentException("Attribute not supported: " + attributeType);
        }
    }
}

namespace Lucene.Net.Analysis.Tokenattributes
{
    /// <summary>The text of the current token.</summary>
    public class TermAttribute
    {
        private readonly L48Attributes.ICharTermAttribute _inner;

        internal TermAttribute(L48Attributes.ICharTermAttribute inner)
        {
            _inner = inner;
        }

        public string Term()
        {
            return _inner.ToString();
        }
    }
}

namespace Lucene.Net.Analysis.Standard
{
    /// <summary>Grammar-based tokenizer, lower-casing and English stop words.</summary>
    public class StandardAnalyzer : Analyzer
    {
        public StandardAnalyzer() : base(new L48Standard.StandardAnalyzer(Util.VersionMap.Analysis))
        {
        }

        public StandardAnalyzer(Lucene.Net.Util.Version version) : this()
        {
        }
    }
}
