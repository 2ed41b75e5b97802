// Stands in for the Lucene.Net 2.9 API (Lucene.Net.Util) on top of Lucene.Net 4.8.
extern alias lucene48;
using L48Util = lucene48::Lucene.Net.Util;

namespace Lucene.Net.Util
{
    /// <summary>The index format and analysis behaviour a caller asks for.</summary>
    public enum Version
    {
        LUCENE_29,
    }

    internal static class VersionMap
    {
#pragma warning disable 612, 618
        /// <summary>2.9 analysis maps to the oldest behaviour 4.8 keeps (the classic grammar).</summary>
        internal const L48Util.LuceneVersion Analysis = L48Util.LuceneVersion.LUCENE_30;
#pragma warning restore 612, 618

        /// <summary>Indexes are written in the 4.8 format.</summary>
        internal const L48Util.LuceneVersion Index = L48Util.LuceneVersion.LUCENE_48;
    }
}
