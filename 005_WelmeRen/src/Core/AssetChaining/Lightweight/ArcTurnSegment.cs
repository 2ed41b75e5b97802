/*
 * Models a turn segment sized by a radius. The radius comes from an in-memory override when one is
 * set; otherwise it is the Radius segment parameter's default, converted to internal length units.
 * The segment adds that radius to the expression map used to resolve model parameters. Its
 * counterpart turn is a copy of itself with the connectors' family names swapped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

using WelmeRen.Core.Utilities;
using WelmeRen.Utils.AssetChaining;

namespace WelmeRen.Core.AssetChaining.Lightweight
{
	public class ArcTurnSegment : TurnSegment
	{
		#region Constructors

		public ArcTurnSegment()
		: base()
		{
		}

		public ArcTurnSegment(ArcTurnSegment source)
		: base(source)
		{
			m_radius = source.m_radius;
		}

		#endregion

		#region Properties

		[XmlIgnore]
		public Parameter RadiusParameter
		{
			get
			{
				// Single throws unless exactly one segment parameter is named Radius.
				return SegmentParameters.Where(parameter => parameter.Name == RADIUS_PARAMETER_NAME).Single();
			}
		}

		[XmlIgnore]
		public double Radius
		{
			get
			{
				if (m_radius.HasValue)
				{
					return m_radius.Value;
				}

				return PropertyUnitConverter.ConvertToInternalValue(RadiusParameter.Value, FactoryUnits.GetLengthUnitByShortName(RadiusParameter.Unit));
			}
			set
			{
				m_radius = value;
			}
		}

		#endregion

		#region ChainSegment Methods

		public override ChainSegment Clone()
		{
			return new ArcTurnSegment(this);
		}

		[XmlIgnore]
		public override Dictionary<string, string> ParameterValueExpressions
		{
			get
			{
				var v = base.ParameterValueExpressions;
				v.Add("Segment.Radius", Radius.ToString(System.Globalization.CultureInfo.InvariantCulture) + LENGTH_INTERNAL_UNIT_DISPLAY);
				return v;
			}
		}

		#endregion

		#region TurnSegment Methods

		public override TurnSegment AutoGenerateCounterpartTurnSegment()
		{
			ArcTurnSegment other = new ArcTurnSegment(this);
			// Only the connector names are swapped; the radius and all parameters stay as copied.
			other.ExchangeConnector();
			return other;
		}

		#endregion

		public const string RADIUS_PARAMETER_NAME = "Radius";

		private double? m_radius;
	}
}
