using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using WelmeRen.Core.Main;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Core.AssetChaining
{
	/// <summary>
	/// Provides functions to access chaining style defined in external style file
	/// </summary>
	public sealed class ChainingStyleProvider
	{
		private const string CHAINING_STYLES_NODE = "ChainingStyles";

		private const string CHAINING_STYLES_SCHEMA_VERSION_ATTRIBUTE = "_schemaversion_";

		private const string CHAINING_STYLE_NODE = "ChainingStyle";

		private const string CHAINING_STYLE_STANDARD_ATTRIBUTE = "UnitType";

		private string m_styleFilePath;

		private Lazy<XmlDocument> m_stylesDocument;

		private XmlDocument StylesDocument
		{
			get
			{
				return m_stylesDocument.Value;
			}
		}

		public ChainingStyleProvider()
		{
			// The file is read on first access, not here; StyleFile must be set before then or
			// loading throws.
			m_stylesDocument = new Lazy<XmlDocument>(LoadStylesFromFile);
		}

		#region Public property

		/// <summary>
		/// Gets/Sets file path of special chaining styles definition
		/// </summary>
		public string StyleFile
		{
			get
			{
				return m_styleFilePath;
			}

			set
			{
				m_styleFilePath = value;
				// A new Lazy drops any loaded document so the next access reads the new path.
				m_stylesDocument = new Lazy<XmlDocument>(LoadStylesFromFile);
			}
		}

		/// <summary>
		/// Gets current schema version of chaining style
		/// </summary>
		public string SchemaVersion
		{
			get
			{
				// Throws if the root lacks the schema version attribute.
				return StylesDocument.DocumentElement.Attributes[ChainingStyleProvider.CHAINING_STYLES_SCHEMA_VERSION_ATTRIBUTE].Value;
			}
		}

		/// <summary>
		/// Indicate whether chaining style supports two standards styles
		/// </summary>
		public bool HasTwoStyles
		{
			// Counts every ChainingStyle element anywhere in the document, including a default one
			// without UnitType.
			get { return GetStyleNodes().Count == 2; }
		}

		#endregion

		#region Public method

		/// <summary>
		/// Gets loaded chaining style specified unit type
		/// </summary>
		/// <param name="unitType">Unit type</param>
		/// <returns>The style corresponding to provided unit type</returns>
		public ChainingStyle GetStyle(UnitType unitType)
		{
			XmlNode styleNode = GetStyleNode(unitType);

			// Deserialize style and define chain route
			XmlSerializer serializer = new XmlSerializer(typeof(ChainingStyle));
			// Each call deserializes again, so callers get a new ChainingStyle with unbound
			// segments until ChainRoute is set.
			using (XmlNodeReader reader = new XmlNodeReader(styleNode))
			{
				return (ChainingStyle)serializer.Deserialize(reader);
			}
		}

		#endregion

		#region Helper methods

		private XmlNode GetStyleNode(UnitType unitType)
		{
			// Default chaining style is the one without 'UnitType' being defined
			string xpath = string.Format(CultureInfo.InvariantCulture, "[@UnitType='{0}']", Enum.GetName(typeof(UnitType), unitType));

			XmlNodeList styles = GetStyleNodes(xpath);
			if (styles != null && styles.Count > 0)
			{
				return styles[0];
			}

			// Falls back to a style whose UnitType is missing or empty; only the first match in
			// document order is used.
			styles = GetStyleNodes("[string-length(@UnitType)=0]");

			if (styles != null && styles.Count > 0)
			{
				return styles[0];
			}

			// Neither a matching nor a default style exists.
			throw new InvalidOperationException();
		}

		private XmlNodeList GetStyleNodes(string condition = "")
		{
			// Search XmlDocument recursively to retrieve 'ChainingStyle' node from anywhere
			XmlElement root = this.StylesDocument.DocumentElement;
			// The condition is appended as an XPath predicate; an empty condition returns all
			// style nodes.
			string xpath = "descendant::ChainingStyle{0}";
			string query = string.Format(CultureInfo.InvariantCulture, xpath, condition);

			return root.SelectNodes(query);
		}

		private XmlDocument LoadStylesFromFile()
		{
			if (string.IsNullOrEmpty(StyleFile))
			{
				throw new ArgumentNullException("StyleFile");
			}

			XmlDocument stylesDocument = new XmlDocument();
			// Stops external entities and DTD references in the style file from being fetched
			// while loading.
			stylesDocument.XmlResolver = null;
			stylesDocument.Load(StyleFile);

			return stylesDocument;
		}

		#endregion
	}
}
