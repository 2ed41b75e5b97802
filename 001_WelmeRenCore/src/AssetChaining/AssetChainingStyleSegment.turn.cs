/*
 * Arc turn segments add a radius to the chain segment sizes. Extended arcs also add two extension
 * lengths, which they report as the length deductions on the start and end sides. Each value
 * follows the base pattern: an explicitly set value wins over the parameter's InternalValue, and
 * each one is published as a "Segment.X" token for expression resolution. Each Clone calls its own
 * class's copy constructor, so the overrides survive cloning through a ChainSegment reference.
 * FamilyParameter is a Parameter subtype used for the serialized family parameter list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

using WelmeRen.Core.AssetService.Objects;

namespace WelmeRen.Core.AssetChaining
{
	/// <summary>
	/// Describes arc turn segment member defined in AssetChain style
	/// </summary>
	public class ArcTurnSegment : TurnSegment
	{
		#region Constructors

		public ArcTurnSegment()
		{
			
		}

		/// <summary>
		/// The base copy constructors copy the parameters and connectors; this constructor adds
		/// only the radius override.
		/// </summary>
		public ArcTurnSegment(ArcTurnSegment source)
			: base(source)
		{
			this.m_radius = source.m_radius;
		}
		
		#endregion

		#region Public property

		[XmlIgnore]
		public Parameter RadiusParameter
		{
			get
			{
				// Single throws unless exactly one segment parameter is named "Radius".
				return this.SegmentParameters.Where(parameter => parameter.Name == RADIUS_PARAMETER_NAME).Single();
			}
		}

		/// <summary>
		/// Gets Radius of turn segment
		/// </summary>
		[XmlIgnore]
		public double Radius
		{
			// Same rule as Width: with no override it reads the "Radius" parameter. For example,
			// after Radius = 200 it returns 200 whatever the parameter holds.
			get
			{
				if (m_radius.HasValue)
				{
					return m_radius.Value;
				}
				return RadiusParameter.InternalValue;
			}

			set
			{
				m_radius = value;
			}
		}
		
		#endregion

		/// <summary>
		/// ExtendedArcTurnSegment overrides this again, so cloning an extended arc keeps Extend1
		/// and Extend2.
		/// </summary>
		public override ChainSegment Clone()
		{
			return new ArcTurnSegment(this);
		}

		#region Private member

		private const string RADIUS_PARAMETER_NAME = "Radius";

		private double? m_radius;

		#endregion

		[XmlIgnore]
		public override Dictionary<string, string> ParameterValueExpressions
		{
			get
			{
				// The base entries come first. With Width 300, Height 50 and Radius 200 the keys
				// map to "300", "50" and "200".
				Dictionary<string, string> parameters = base.ParameterValueExpressions;

				parameters.Add("Segment.Radius", this.Radius.ToString(CultureInfo.InvariantCulture));
				
				return parameters;
			}
		}
	}

	/// <summary>
	/// Describes extended arc turn segment member defined in AssetChain style
	/// </summary>
	public class ExtendedArcTurnSegment : ArcTurnSegment
	{
		#region Construction

		public ExtendedArcTurnSegment()
		{
			
		}

		public ExtendedArcTurnSegment(ExtendedArcTurnSegment source)
			: base(source)
		{
			this.m_extend1 = source.m_extend1;
			this.m_extend2 = source.m_extend2;
		}
		#endregion

		#region IConnectableSegment implementation

		/// <summary>
		/// The start-side length deduction equals Extend1, and the end side uses Extend2.
		/// </summary>
		public override double StartSideLengthDeduction
		{
			get
			{
				return this.Extend1;
			}
		}

		public override double EndSideLengthDeduction
		{
			get
			{
				return this.Extend2;
			}
		}

		#endregion

		[XmlIgnore]
		public Parameter Extend1Parameter
		{
			get
			{
				return this.SegmentParameters.Where(parameter => parameter.Name == EXTEND1_PARAMETER_NAME).Single();
			}
		}

		[XmlIgnore]
		public Parameter Extend2Parameter
		{
			get
			{
				return this.SegmentParameters.Where(parameter => parameter.Name == EXTEND2_PARAMETER_NAME).Single();
			}
		}

		/// <summary>
		/// With no override it reads the "Extend1" parameter; otherwise it returns the value that
		/// was set. Extend2 follows the same rule.
		/// </summary>
		[XmlIgnore]
		public double Extend1
		{
			get
			{
				if (m_extend1.HasValue)
				{
					return m_extend1.Value;
				}

				return this.Extend1Parameter.InternalValue;
			}

			set
			{
				m_extend1 = value;
			}
		}

		[XmlIgnore]
		public double Extend2
		{
			get
			{
				if (m_extend2.HasValue)
				{
					return m_extend2.Value;
				}

				return this.Extend2Parameter.InternalValue;
			}

			set
			{
				m_extend2 = value;
			}
		}

		public override ChainSegment Clone()
		{
			return new ExtendedArcTurnSegment(this);
		}

		#region Private member

		private const string EXTEND1_PARAMETER_NAME = "Extend1";

		private const string EXTEND2_PARAMETER_NAME = "Extend2";

		private double? m_extend1;

		private double? m_extend2;

		#endregion

		[XmlIgnore]
		public override Dictionary<string, string> ParameterValueExpressions
		{
			get
			{
				// Adds two entries to the arc's three, so an extended arc resolves five tokens.
				Dictionary<string, string> parameters = base.ParameterValueExpressions;

				parameters.Add("Segment.Extend1", this.Extend1.ToString(CultureInfo.InvariantCulture));
				parameters.Add("Segment.Extend2", this.Extend2.ToString(CultureInfo.InvariantCulture));

				return parameters;
			}
		}
	}

	/// <summary>
	/// Carries no data of its own. The copy constructor lets ChainSegment rebuild the list, and the
	/// distinct type lets XmlSerializer map the ModelParameter items.
	/// </summary>
	public class FamilyParameter : Parameter
	{
		public FamilyParameter()
		{
			
		}

		public FamilyParameter(FamilyParameter source)
			: base(source)
		{

		}
	}
}
