/*
 * Connector types carry only the family connector name. The two subclasses let serialization and
 * segment lookups tell a segment's start connector from its end connector, and their copy
 * constructors copy that name.
 */
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetChaining.Lightweight
{
	public class Connector
	{
		#region Constructors

		public Connector()
		{
		}

		public Connector(Connector source)
		{
			FamilyConnector = source.FamilyConnector;
		}

		#endregion

		#region Properties

		[XmlAttribute("family_connector")]
		public string FamilyConnector
		{
			get;
			set;
		}

		#endregion
	}

	public class StartConnector : Connector
	{
		#region Constructors

		public StartConnector()
		{
		}

		public StartConnector(StartConnector source)
		: base(source)
		{
		}

		#endregion
	}

	public class EndConnector : Connector
	{
		#region Constructors

		public EndConnector()
		{
		}

		public EndConnector(EndConnector source)
		: base(source)
		{
		}

		#endregion
	}
}
