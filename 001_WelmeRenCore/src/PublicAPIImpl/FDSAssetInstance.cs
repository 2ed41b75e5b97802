using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using WelmeRen.FDSAPI.Currency;
using System.Windows.Media.Media3D;

namespace WelmeRen.Core.PublicAPIImpl
{
    /// <summary>   An asset instance. </summary>
    ///
    /// <seealso cref="T:WelmeRen.FDSAPI.Currency.IFDSAssetInstance"/>

    public class FDSAssetInstance : IFDSAssetInstance, IXmlSerializable
    {

        #region IFDSAssetInstance
        /// <summary>   Gets or sets the identifier of the instance. </summary>
        ///
        /// <value> The identifier of the instance. </value>

        public string InstanceID { get; set; }

        /// <summary>   Gets or sets a value indicating whether the visible. </summary>
        ///
        /// <value> True if visible, false if not. </value>

        public bool Visible { get; set; }


        /// <summary>   Gets or sets the identifier of the asset. </summary>
        ///
        /// <value> The identifier of the asset. </value>

        public string AssetID { get; set; }

        /// <summary>   Gets or sets the asset version. </summary>
        ///
        /// <value> The asset version. </value>

        public string AssetVersion { get; set; }

        /// <summary>   Gets or sets the name of the layer. </summary>
        ///
        /// <value> The name of the layer. </value>

        public string LayerName { get; set; }

        /// <summary>   Gets or sets the position. </summary>
        ///
        /// <value> The position. </value>

        public Matrix3D Position { get; set; }

        /// <summary>   Gets or sets the instance property list. </summary>
        ///
        /// <value> The instance property list. </value>

        public IFDSInstanceProperty[] InstancePropertyList { get; set; }

        /// <summary>   Gets or sets the parameter list. </summary>
        ///
        /// <value> The parameter list. </value>

        public IFDSAssetParameter[] ParameterList { get; set; }

        #endregion

        /// <summary>   Gets or sets the native cad object. </summary>
        ///
        /// <value> The native cad object. </value>

        [XmlIgnore]
        public object NativeCADObject { get; set; }

        #region IXmlSerializable

        /// <summary>   Writes an XML. </summary>
        ///
        /// <param name="writer">   The writer. </param>

        public void WriteXml(XmlWriter writer)
        {
            // Fields are written in a fixed order that ReadXml reads back in the same order;
            // reordering either side breaks loading.
            writer.WriteStartElement("InstanceID");
            // Throws on a null InstanceID, as do the other string fields below, because GetType is
            // called on the value.
            writer.WriteAttributeString("AssemblyQualifiedName", InstanceID.GetType().AssemblyQualifiedName);
            var xs = new XmlSerializer(InstanceID.GetType());
            xs.Serialize(writer, InstanceID);
            writer.WriteEndElement();


            // Visible is boxed here, so its recorded type is System.Boolean.
            writer.WriteStartElement("Visible");
            writer.WriteAttributeString("AssemblyQualifiedName", Visible.GetType().AssemblyQualifiedName);
            xs = new XmlSerializer(Visible.GetType());
            xs.Serialize(writer, Visible);
            writer.WriteEndElement();

            writer.WriteStartElement("AssetID");
            writer.WriteAttributeString("AssemblyQualifiedName", AssetID.GetType().AssemblyQualifiedName);
            xs = new XmlSerializer(AssetID.GetType());
            xs.Serialize(writer, AssetID);
            writer.WriteEndElement();

            writer.WriteStartElement("AssetVersion");
            writer.WriteAttributeString("AssemblyQualifiedName", AssetVersion.GetType().AssemblyQualifiedName);
            xs = new XmlSerializer(AssetVersion.GetType());
            xs.Serialize(writer, AssetVersion);
            writer.WriteEndElement();

            writer.WriteStartElement("LayerName");
            writer.WriteAttributeString("AssemblyQualifiedName", LayerName.GetType().AssemblyQualifiedName);
            xs = new XmlSerializer(LayerName.GetType());
            xs.Serialize(writer, LayerName);
            writer.WriteEndElement();

            // Matrix3D is a struct, so Position always has a value and never throws here.
            writer.WriteStartElement("Position");
            writer.WriteAttributeString("AssemblyQualifiedName", Position.GetType().AssemblyQualifiedName);
            xs = new XmlSerializer(Position.GetType());
            xs.Serialize(writer, Position);
            writer.WriteEndElement();

            // A null InstancePropertyList or ParameterList throws; empty lists write nothing and
            // read back as empty arrays.
            foreach (var instprop in InstancePropertyList) {
                writer.WriteStartElement("IFDSInstanceProperty");
                writer.WriteAttributeString("AssemblyQualifiedName", instprop.GetType().AssemblyQualifiedName);

                xs = new XmlSerializer(instprop.GetType());
                xs.Serialize(writer, instprop);

                writer.WriteEndElement();
            }

            foreach (var assetParam in ParameterList) {
                writer.WriteStartElement("IFDSAssetParameter");
                writer.WriteAttributeString("AssemblyQualifiedName", assetParam.GetType().AssemblyQualifiedName);

                xs = new XmlSerializer(assetParam.GetType());
                xs.Serialize(writer, assetParam);

                writer.WriteEndElement();
            }
        }

        /// <summary>   Reads an XML. </summary>
        ///
        /// <param name="reader">   The reader. </param>

        public void ReadXml(XmlReader reader)
        {
            // Expects the wrapper element to be named FDSAssetInstance.
            reader.ReadStartElement("FDSAssetInstance");
            // The checked type must be assignable to string, so only a string type name passes.
            var xs = new XmlSerializer(ResolveElementType(reader, typeof(string)));
            reader.ReadStartElement("InstanceID");
            this.InstanceID = (string)xs.Deserialize(reader);
            reader.ReadEndElement();

            // Only System.Boolean passes this check.
            xs = new XmlSerializer(ResolveElementType(reader, typeof(bool)));
            reader.ReadStartElement("Visible");
            this.Visible = (bool)xs.Deserialize(reader);
            reader.ReadEndElement();

            xs = new XmlSerializer(ResolveElementType(reader, typeof(string)));
            reader.ReadStartElement("AssetID");
            this.AssetID = (string)xs.Deserialize(reader);
            reader.ReadEndElement();

            xs = new XmlSerializer(ResolveElementType(reader, typeof(string)));
            reader.ReadStartElement("AssetVersion");
            this.AssetVersion = (string)xs.Deserialize(reader);
            reader.ReadEndElement();

            xs = new XmlSerializer(ResolveElementType(reader, typeof(string)));
            reader.ReadStartElement("LayerName");
            this.LayerName = (string)xs.Deserialize(reader);
            reader.ReadEndElement();

            // Only Matrix3D passes this check.
            xs = new XmlSerializer(ResolveElementType(reader, typeof(Matrix3D)));
            reader.ReadStartElement("Position");
            this.Position = (Matrix3D)xs.Deserialize(reader);
            reader.ReadEndElement();

            var instPropList = new List<IFDSInstanceProperty>();
            // All property elements must come before any parameter element; a property after a
            // parameter is left unread and ReadEndElement fails.
            while (reader.IsStartElement("IFDSInstanceProperty")) {
                xs = new XmlSerializer(ResolveElementType(reader, typeof(IFDSInstanceProperty)));
                reader.ReadStartElement("IFDSInstanceProperty");
                instPropList.Add((IFDSInstanceProperty)xs.Deserialize(reader));
                reader.ReadEndElement();
            }

            var assetParamList = new List<IFDSAssetParameter>();
            while (reader.IsStartElement("IFDSAssetParameter")) {
                xs = new XmlSerializer(ResolveElementType(reader, typeof(IFDSAssetParameter)));
                reader.ReadStartElement("IFDSAssetParameter");
                assetParamList.Add((IFDSAssetParameter)xs.Deserialize(reader));
                reader.ReadEndElement();
            }


            // Closes the FDSAssetInstance element; it runs after both loops so all child elements
            // are consumed first.
            reader.ReadEndElement();

            // Lists are assigned only after a full read, so a throw part way leaves both array
            // properties unchanged.
            this.InstancePropertyList = instPropList.ToArray();
            this.ParameterList = assetParamList.ToArray();
        }

        /// <summary>
        /// Accepts only types assignable to expectedType, keeping the attribute from choosing an
        /// unrelated type.
        /// </summary>
        private static System.Type ResolveElementType(XmlReader reader, System.Type expectedType)
        {
            var typeName = reader.GetAttribute("AssemblyQualifiedName");
            var type = typeName == null ? null : System.Type.GetType(typeName);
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
            return null;
        }
        #endregion
    }
}
