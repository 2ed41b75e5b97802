/*
 * Makes a Dictionary round-trip through XmlSerializer. WriteXml emits one item element per entry,
 * and ReadXml reads those items back into this dictionary. Both write each key and value with the
 * serializer that SerializableUtil.GetSerializer returns for its type. XmlSerializer itself writes
 * the outer element, named dictionary by XmlRoot. So WriteXml writes only the items, while ReadXml
 * must step past the wrapper's own start and end tags.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WelmeRen.Utils;

namespace WelmeRen.Collections
{
    /// <summary>
    /// A dictionary XmlSerializer can write and read, as
    /// &lt;item&gt;&lt;key&gt;(key)&lt;/key&gt;&lt;value&gt;(value)&lt;/value&gt;&lt;/item&gt; elements, where key and
    /// value are written by the XmlSerializer of their type (e.g. &lt;string&gt;text&lt;/string&gt;).
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }

        /// <summary>
        /// No schema is supplied; XmlSerializer calls ReadXml and WriteXml without one.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = SerializableUtil.GetSerializer(typeof(TKey));
            var valueSerializer = SerializableUtil.GetSerializer(typeof(TValue));
            // An empty wrapper element has no end tag, so Read consumes it whole and the
            // dictionary is left as it is.
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty)
            {
                return;
            }
            reader.MoveToContent();
            // Each pass reads one item. MoveToContent skips whitespace between items, so the loop
            // sees the wrapper's end tag once the items run out.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // The indexer stores the pair rather than Add, so a key that appears twice keeps
                // the last value read instead of throwing.
                this[key] = value;
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = SerializableUtil.GetSerializer(typeof(TKey));
            var valueSerializer = SerializableUtil.GetSerializer(typeof(TValue));
            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
