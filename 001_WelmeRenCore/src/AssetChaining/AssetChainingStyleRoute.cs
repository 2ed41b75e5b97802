/*
 * Describes a chain route as XML: a name, family ID, unit type, a list of asset variants that each
 * pair a family ID with a variant ID, and a list of turn angles. The two list properties have
 * getters only. XmlSerializer therefore adds deserialized items to the collections that already
 * exist instead of replacing them.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Core.AssetChaining
{
	/// <summary>
	/// To describe chain variant being used as specific chaining
	/// </summary>
	public sealed class ChainRouteDescriptor
	{

		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlAttribute("AssetChainFamilyId")]
		public Guid AssetChainFamilyId { get; set; }

		[XmlArray("AssetVariants")]
		[XmlArrayItem("AssetVariant", typeof(AssetVariant))]
		public Collection<AssetVariant> AssetVariants
		{
			get { return m_assetVariants; }
		}

		[XmlArray("TurnAngles")]
		[XmlArrayItem("TurnAngle", typeof(double))]
		public Collection<double> TurnAngles
		{
			get { return m_turnAngles; }
		}

		[XmlAttribute("UnitType")]
		public UnitType UnitType { get; set; }

		#region Private members

		/// <summary>
		/// These collections are created when the field is initialised, so they are never null,
		/// even on an instance that XmlSerializer builds.
		/// </summary>
		private Collection<AssetVariant> m_assetVariants = new Collection<AssetVariant>();
		private Collection<double> m_turnAngles = new Collection<double>();

		#endregion
	}

	public sealed class AssetVariant
	{
		#region Public members

		[XmlAttribute("family_id")]
		public Guid FamilyId { get; set; }

		[XmlAttribute("variant_id")]
		public Guid VariantId { get; set; }
		
		#endregion
	}
}
