// Stands in for the Lucene.Net 2.9 API (Lucene.Net.Documents) on top of Lucene.Net 4.8.
extern alias lucene48;
using L48Documents = lucene48::Lucene.Net.Documents;

namespace Lucene.Net.Documents
{
    /// <summary>A set of fields; wraps a Lucene.Net 4.8 document.</summary>
    public class Document
    {
        internal L48Documents.Document Inner { get; }

        public Document() : this(new L48Documents.Document())
        {
        }

        internal Document(L48Documents.Document inner)
        {
            Inner = inner;
        }

        public void Add(Field field)
        {
            Inner.Add(field.Inner);
        }

        /// <summary>The stored value of the named field, or null.</summary>
        public string Get(string name)
        {
            return Inner.Get(name);
        }
    }

    /// <summary>A named value of a document, stored and/or indexed.</summary>
    public class Field
    {
        public enum Store
        {
            YES,
        }

        public enum Index
        {
            NO,
            TOKENIZED,
        }

        internal L48Documents.Field Inner { get; }

        public Field(string name, string value, Store store, Index index)
        {
            // Store is YES at every caller; an untokenized field is stored only.
            if (index == Index.TOKENIZED)
            {
                Inner = new L48Documents.TextField(name, value, L48Documents.Field.Store.YES);
            }
            else
            {
                Inner = new L48Documents.StoredField(name, value);
            }
        }
    }
}
