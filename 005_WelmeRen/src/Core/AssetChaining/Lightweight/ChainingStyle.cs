/*
 * Serializable container for one named chaining style, whose segments deserialize into the
 * concrete segment type chosen by each element's name.
 */
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using System.Resources;
using WelmeRen.Utils.Properties;
using WelmeRen.Utils;

using WelmeRen.Core.Utilities;


namespace WelmeRen.Core.AssetChaining.Lightweight
{
	public sealed class ChainingStyle
	{
		#region Public Methods

		public ChainingStyle()
		{
			// The collection is created once and only exposed by reference, so deserialization and
			// callers add segments to it in place.
			m_chainSegments = new Collection<ChainSegment>();
		}

		#endregion

		#region Properties

		[XmlAttribute("Name")]
		public string Name
		{
			get;
			set;
		}

		[XmlArray("ChainSegments")]
		[XmlArrayItem("StraightSegment", typeof(StraightSegment))]
		[XmlArrayItem("StraightTurnSegment", typeof(StraightTurnSegment))]
		[XmlArrayItem("ArcTurnSegment", typeof(ArcTurnSegment))]
		[XmlArrayItem("ExtendedArcTurnSegment", typeof(ExtendedArcTurnSegment))]
		public Collection<ChainSegment> ChainSegments
		{
			get
			{
				return m_chainSegments;
			}
		}

		#endregion

		#region Fields

		private Collection<ChainSegment> m_chainSegments;

		#endregion
	}
}
