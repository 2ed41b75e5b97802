using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using WelmeRen.FDSAPI.Currency;

namespace WelmeRen.Core.PublicAPIImpl
{
    /// <summary> A factory layout. </summary>
    ///
    /// <seealso cref="T:WelmeRen.FDSAPI.Currency.IFDSLayout"/>
    /// <seealso cref="T:System.Xml.Serialization.IXmlSerializable"/>

    public class FDSLayout : IFDSLayout, IXmlSerializable
    {

        #region IFDSLayout
        /// <summary>   Asset instance list. </summary>
        ///
        /// <value> The asset instance list. </value>

        public IFDSAssetInstance[] AssetInstanceList { get; set; }

        /// <summary>   Gets or sets the full pathname of the layout file. </summary>
        ///
        /// <value> The full pathname of the layout file. </value>

        public string LayoutFilePath { get; set; }

        #endregion

        #region IXmlSerializable

        /// <summary>   Writes an XML. </summary>
        ///
        /// <param name="writer">   The writer. </param>

        public void WriteXml(XmlWriter writer)
        {
            // A null AssetInstanceList throws here, and an empty one writes no child elements,
            // which ReadXml reads back as an empty array.
            foreach (var fdsAsset in AssetInstanceList) {
                writer.WriteStartElement("IFDSAssetInstance");
                // ReadXml resolves the serializer type from this attribute, so it must be written
                // before the element content.
                writer.WriteAttributeString("AssemblyQualifiedName", fdsAsset.GetType().AssemblyQualifiedName);

                // Each instance gets a serializer for its runtime type, so subclasses of the
                // interface round-trip as their own type.
                var xs = new XmlSerializer(fdsAsset.GetType());
                xs.Serialize(writer, fdsAsset);

                writer.WriteEndElement();
            }
        }

        /// <summary>   Reads an XML. </summary>
        ///
        /// <param name="reader">   The reader. </param>

        public void ReadXml(XmlReader reader)
        {
            // Expects the wrapper element to be named FDSLayout; any other root name throws.
            reader.MoveToContent();
            var isEmptyLayout = reader.IsEmptyElement;
            reader.ReadStartElement("FDSLayout");
            var assetInstList = new List<IFDSAssetInstance>();
            if (isEmptyLayout) {
                this.AssetInstanceList = assetInstList.ToArray();
                return;
            }
            // Stops at the first sibling that is not an IFDSAssetInstance element; the following
            // ReadEndElement then fails if anything else is left.
            while (reader.IsStartElement("IFDSAssetInstance")) {
                // The type is read from the attribute while the reader still sits on the start
                // element, before ReadStartElement moves past it.
                var xs = new XmlSerializer(ResolveElementType(reader, typeof(IFDSAssetInstance)));
                reader.ReadStartElement("IFDSAssetInstance");
                assetInstList.Add((IFDSAssetInstance)xs.Deserialize(reader));
                reader.ReadEndElement();
            }
            reader.ReadEndElement();
            this.AssetInstanceList = assetInstList.ToArray();
        }

        /// <summary>
        /// Only types assignable to expectedType are accepted, so the attribute cannot make the
        /// serializer build an unrelated type.
        /// </summary>
        private static System.Type ResolveElementType(XmlReader reader, System.Type expectedType)
        {
            var typeName = reader.GetAttribute("AssemblyQualifiedName");
            var type = typeName == null ? null : System.Type.GetType(typeName);
            // A missing attribute, an unloadable name or a mismatched type all end in the same
            // XmlException.
            if (type == null || !expectedType.IsAssignableFrom(type)) {
                throw new XmlException(string.Format("Type '{0}' is not a valid {1}.", typeName, expectedType.Name));
            }
            return type;
        }

        /// <summary>   Gets a schema. </summary>
        ///
        /// <returns>   The schema. </returns>

        public XmlSchema GetSchema()
        {
            // No schema is offered; this is the usual return for IXmlSerializable.
            return null;
        }
        #endregion
    }
}
