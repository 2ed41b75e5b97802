using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.Serialization;

using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Main;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Core.AssetChaining
{
	/// <summary>
	/// Maintains a collection of AssetChain style definition
	/// </summary>
	[XmlRoot("ChainingStyle")]
	public sealed class ChainingStyle
	{
		private ChainRouteDescriptor m_chainRoute;

		private Collection<ChainSegment> m_chainSegments;

		public ChainingStyle()
		{
			m_chainSegments = new Collection<ChainSegment>();
		}

		[XmlArray("ChainSegments")]
		[XmlArrayItem("StraightSegment", typeof(StraightSegment))]
		[XmlArrayItem("StraightTurnSegment", typeof(StraightTurnSegment))]
		[XmlArrayItem("ArcTurnSegment", typeof(ArcTurnSegment))]
		[XmlArrayItem("ExtendedArcTurnSegment", typeof(ExtendedArcTurnSegment))]
		public Collection<ChainSegment> ChainSegments
		{
			get { return m_chainSegments; }
		}

		/// <summary>
		/// Indicate whether the template will generate straight or arc turn segment
		/// </summary>
		public bool UseStraightTurn
		{
			get
			{
				// The first turn segment in document order decides the result, so the order of
				// segments in the style file matters. StraightSegment and ExtendedArcTurnSegment
				// are skipped by these type tests.
				foreach (var turnSegment in ChainSegments)
				{
					if (turnSegment is StraightTurnSegment)
					{
						return true;
					}

					if (turnSegment is ArcTurnSegment)
					{
						return false;
					}
				}

				// Thrown when the style has no straight or arc turn; GetTurnConnectionDeduction
				// reaches this for any non-zero angle.
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Gets route descriptor
		/// </summary>
		public ChainRouteDescriptor ChainRoute
		{
			get
			{
				return m_chainRoute;
			}

			set
			{
				// Setting the route rebinds every segment, so assigning the same route again
				// refreshes family and variant from the asset service.
				m_chainRoute = value;

				// Clear family/variant of any chain segments
				ClearChainRouteInfo();

				// Segments whose family has no matching AssetVariant in the route keep a null
				// Variant after the clear above.
				foreach (ChainSegment chainSegment in m_chainSegments)
				{
					Guid familyId = chainSegment.FamilyId;

					Family family = FactoryCore.AssetDataService.SearchResult(familyId);

					chainSegment.Family = family;

					AssetVariant assetVariant = m_chainRoute.AssetVariants.FirstOrDefault(v => v.FamilyId == familyId);

					if (assetVariant != null && family != null)
					{
						chainSegment.Variant = family.GetVariantWithID(assetVariant.VariantId);
					}
				}
			}
		}

		/// <summary>
		/// Gets segment members identified by given family ID
		/// </summary>
		/// <param name="familyId">Family ID</param>
		/// <returns>Array of segments</returns>
		public ChainSegment[] GetChainSegmentsFromFamily(Guid familyId)
		{
			return m_chainSegments.Where(segment => segment.FamilyId == familyId).ToArray();
		}

		/// <summary>
		/// Clears family and variant of chain segments
		/// </summary>
		internal void ClearChainRouteInfo()
		{
			foreach (ChainSegment chainSegment in m_chainSegments)
			{
				chainSegment.Variant = null;
				chainSegment.Family = null;
			}
		}

		#region Convenient methods/properties to access segment members

		[XmlAttribute("Name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets corresponding connector types based on straight
		/// segment template
		/// </summary>
		[XmlIgnore]
		public StraightSegment StraightSegmentTemplate
		{
			get
			{
				foreach (ChainSegment segment in ChainSegments)
				{
					// Exact type match, so turn segments derived from other types are never taken
					// as the straight template.
					if (segment.GetType() == typeof(StraightSegment))
					{
						return (StraightSegment)segment;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Gets turn segment from given type
		/// </summary>
		/// <typeparam name="TTurnSegment"></typeparam>
		/// <returns></returns>
		public TTurnSegment[] GetTurnSegmentTemplate<TTurnSegment>() where TTurnSegment : TurnSegment
		{
			List<TTurnSegment> segments = new List<TTurnSegment>();
			foreach (ChainSegment segment in ChainSegments)
			{
				// The is test also matches subclasses, so asking for ArcTurnSegment returns
				// ExtendedArcTurnSegment entries as well.
				if (segment is TTurnSegment)
				{
					segments.Add((TTurnSegment)segment);
				}
			}

			return segments.ToArray();
		}

		#endregion
	}
}
