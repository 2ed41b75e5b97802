/*
 * Loads a chaining styles XML file lazily and hands out styles from it. GetStyle picks the
 * ChainingStyle element whose UnitType attribute names the requested unit system, falls back to
 * one without that attribute, and deserializes it. StyleFile must be set before any member reads
 * the document; setting it again discards the loaded document, so the next read reloads from the
 * new path. SaveChainingStyle goes the other way, serializing a style into the resource file
 * template and writing it out. ChainingStyles mirrors the root element with its schema version and
 * unit type attributes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using WelmeRen.Utils.Properties;

using WelmeRen.Core.Utilities;
using System.Globalization;


namespace WelmeRen.Core.AssetChaining.Lightweight
{
	[XmlRoot("ChainingStyles")]
	public sealed class ChainingStyles
	{
		public ChainingStyles()
		{
		}

		[XmlAttribute("_schemaversion_")]
		public string SchemaVersion
		{
			get;
			set;
		}

		[XmlAttribute("UnitType")]
		public string UnitType
		{
			get;
			set;
		}

		[XmlElement("ChainingStyle")]
		public ChainingStyle ChainingStyle
		{
			get;
			set;
		}
	}

	public sealed class ChainingStyleProvider
	{
		#region Constants

		private const string CHAINING_STYLES_NODE = "ChainingStyles";

		private const string CHAINING_STYLES_SCHEMA_VERSION_ATTRIBUTE = "_schemaversion_";

		private const string CHAINING_STYLES_UNIT_TYPE_ATTRIBUTE = "UnitType";

		private const string CHAINING_STYLE_NODE = "ChainingStyle";

		/// <summary>
		/// Style elements are matched on their UnitType attribute, which has the same name as the
		/// root's attribute.
		/// </summary>
		private const string CHAINING_STYLE_STANDARD_ATTRIBUTE = "UnitType";

		#endregion

		#region Properties

		private string m_styleFilePath;

		private XmlDocument StylesDocument
		{
			get
			{
				return m_stylesDocument.Value;
			}
		}

		#endregion

		#region Fields

		private System.Lazy<XmlDocument> m_stylesDocument;

		#endregion

		#region Public Methods

		public ChainingStyleProvider()
		{
			// The lazy load reads StyleFile when first used, so with no file set the first read
			// throws.
			m_stylesDocument = new Lazy<XmlDocument>(LoadStylesFromFile);
		}

		public string StyleFile
		{
			set
			{
				m_styleFilePath = value;
				m_stylesDocument = new Lazy<XmlDocument>(LoadStylesFromFile);
			}

			get
			{
				return m_styleFilePath;
			}
		}

		public string SchemaVersion
		{
			get
			{
				// Unlike UnitType, this has no guard: a root without the schema version attribute
				// makes this throw.
				return StylesDocument.DocumentElement.Attributes[CHAINING_STYLES_SCHEMA_VERSION_ATTRIBUTE].Value;
			}
		}

		public string UnitType
		{
			get
			{
				XmlElement docRoot = StylesDocument.DocumentElement;
				if (docRoot.HasAttribute(CHAINING_STYLES_UNIT_TYPE_ATTRIBUTE))
				{
					return docRoot.Attributes[CHAINING_STYLES_UNIT_TYPE_ATTRIBUTE].Value;
				}
				return String.Empty;
			}
		}

		public ChainingStyle GetStyle(Core.Utilities.UnitType unitType = Core.Utilities.UnitType.Imperial)
		{
			XmlNode styleNode = GetStyleNode(unitType);
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(ChainingStyle));
			using (XmlNodeReader xr = new XmlNodeReader(styleNode))
			{
				return (ChainingStyle)xmlSerializer.Deserialize(xr);
			}
		}

		public static void SaveChainingStyle(ChainingStyle chainingStyle, string filePath)
		{
			var serializer = new XmlSerializer(typeof(ChainingStyle));
			var sw = new StringWriter();
			// The template holds the file's own declaration, so the style is written without one.
			using (var writer = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
				serializer.Serialize(writer, chainingStyle);

			XmlDocument xmlDoc = new XmlDocument();
			// The serialized style text goes into the template's {0} slot, and the result is
			// parsed before saving, so malformed output throws instead of being written.
			xmlDoc.LoadXml(String.Format(CultureInfo.InvariantCulture, WelmeRen.Utils.Properties.Resources.ChainingStyleFileTemplate, sw.ToString()));
			xmlDoc.Save(filePath);
		}

		#endregion

		#region Private Methods

		private XmlNode GetStyleNode(Core.Utilities.UnitType unitType)
		{
			XmlNode docRoot = StylesDocument.DocumentElement;
			string xPathPattern = string.Empty;
			string xPath = string.Empty;
			XmlNodeList styleMatches = null;

			// For Imperial this matches descendant::ChainingStyle[@UnitType='Imperial'], and the
			// first match in document order is taken.
			xPathPattern = $"descendant::{CHAINING_STYLE_NODE}[@{CHAINING_STYLE_STANDARD_ATTRIBUTE}='{{0}}']";
			xPath = String.Format(CultureInfo.InvariantCulture, xPathPattern, Enum.GetName(typeof(Core.Utilities.UnitType), unitType));
			styleMatches = docRoot.SelectNodes(xPath);
			if (styleMatches.Count != 0)
			{
				return styleMatches[0];
			}

			// Fallback: a style whose UnitType attribute is missing or empty. If neither query
			// matches, the method throws.
			xPathPattern = $"descendant::{CHAINING_STYLE_NODE}[string-length(@{CHAINING_STYLE_STANDARD_ATTRIBUTE})=0]";
			xPath = String.Format(CultureInfo.InvariantCulture, xPathPattern);
			styleMatches = docRoot.SelectNodes(xPath);
			if (styleMatches.Count != 0)
			{
				return styleMatches[0];
			}

			throw new InvalidOperationException();
		}

		private XmlDocument LoadStylesFromFile()
		{
			if (String.IsNullOrEmpty(StyleFile))
			{
				throw new ArgumentNullException(StyleFile);
			}

			XmlDocument doc = new XmlDocument();
			doc.Load(StyleFile);
			return doc;
		}

		#endregion
	}
}
