/*
 * An arc turn that also has two extensions, Extend1 on the start side and Extend2 on the end side,
 * which it reports as each side's length deduction. Like the other dimensions, each extension
 * returns an override when set, otherwise its parameter's default converted to internal length.
 * Its counterpart reverses direction, so besides swapping connector names it swaps the two
 * extensions' overrides, their parameter values and the references to them in model expressions.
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
	public class ExtendedArcTurnSegment : ArcTurnSegment
	{
		#region Constructors

		public ExtendedArcTurnSegment()
		: base()
		{
		}

		public ExtendedArcTurnSegment(ExtendedArcTurnSegment source)
		: base(source)
		{
			m_extend1 = source.m_extend1;
			m_extend2 = source.m_extend2;
		}

		#endregion
		
		#region ArcTurnSegment Methods

		public override double StartSideLengthDeduction => Extend1;

		public override double EndSideLengthDeduction => Extend2;

		#endregion

		#region Properties

		[XmlIgnore]
		public Parameter Extend1Parameter
		{
			get
			{
				return SegmentParameters.Where(parameter => parameter.Name == EXTEND1_PARAMETER_NAME).Single();
			}
		}

		[XmlIgnore]
		public Parameter Extend2Parameter
		{
			get
			{
				return SegmentParameters.Where(parameter => parameter.Name == EXTEND2_PARAMETER_NAME).Single();
			}
		}

		[XmlIgnore]
		public double Extend1
		{
			get
			{
				if (m_extend1.HasValue)
				{
					return m_extend1.Value;
				}

				return PropertyUnitConverter.ConvertToInternalValue(Extend1Parameter.Value, FactoryUnits.GetLengthUnitByShortName(Extend1Parameter.Unit));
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

				return PropertyUnitConverter.ConvertToInternalValue(Extend2Parameter.Value, FactoryUnits.GetLengthUnitByShortName(Extend2Parameter.Unit));
			}
			set
			{
				m_extend2 = value;
			}
		}

		#endregion

		#region ChainSegment Methods

		public override ChainSegment Clone()
		{
			return new ExtendedArcTurnSegment(this);
		}

		[XmlIgnore]
		public override Dictionary<string, string> ParameterValueExpressions
		{
			get
			{
				var v = base.ParameterValueExpressions;
				// Adds Segment.Extend1 and Segment.Extend2 to the radius, width and height entries
				// from the base classes.
				v.Add(EXTEND1_EXPRESSION, Extend1.ToString(System.Globalization.CultureInfo.InvariantCulture) + LENGTH_INTERNAL_UNIT_DISPLAY);
				v.Add(EXTEND2_EXPRESSION, Extend2.ToString(System.Globalization.CultureInfo.InvariantCulture) + LENGTH_INTERNAL_UNIT_DISPLAY);
				return v;
			}
		}

		#endregion

		#region TurnSegment Methods

		public override TurnSegment AutoGenerateCounterpartTurnSegment()
		{
			// The copy constructor keeps the override fields in place, so they are swapped
			// explicitly after copying.
			ExtendedArcTurnSegment other = new ExtendedArcTurnSegment(this);
			other.ExchangeConnector();
			other.m_extend1 = m_extend2;
			other.m_extend2 = m_extend1;

			// swap parameter names of extend1 and extend2, since connectors are exchanged.
			var originalExtend1ParameterIndex = other.SegmentParameters.IndexOf(other.Extend1Parameter);
			var originalExtend2ParameterIndex = other.SegmentParameters.IndexOf(other.Extend2Parameter);
			// The slots are found in the copy, and the replacements are built from this segment's
			// unchanged parameters. Each slot keeps its name but takes the other extension's
			// default and limits, so Extend1 at 2ft and Extend2 at 5ft give a counterpart whose
			// Extend1 default is 5ft.
			other.SegmentParameters[originalExtend1ParameterIndex] = new Parameter(Extend2Parameter) { Name = Extend1Parameter.Name };
			other.SegmentParameters[originalExtend2ParameterIndex] = new Parameter(Extend1Parameter) { Name = Extend2Parameter.Name };

			// recalculate all model parameters' expressions
			foreach (var modleParameter in other.FamilyParameters)
			{
				// These model parameters are the copy's own duplicates, so passing their
				// expressions through Exchange2Substrings with the two extension keys leaves this
				// segment's expressions untouched.
				modleParameter.Expression = modleParameter.Expression.Exchange2Substrings(EXTEND1_EXPRESSION, EXTEND2_EXPRESSION);
			}
			return other;
		}

		#endregion

		#region Constants

		public const string EXTEND1_PARAMETER_NAME = "Extend1";

		public const string EXTEND2_PARAMETER_NAME = "Extend2";

		public const string EXTEND1_EXPRESSION = SEGMENT_PARAMETER_LEADING + EXTEND1_PARAMETER_NAME;

		public const string EXTEND2_EXPRESSION = SEGMENT_PARAMETER_LEADING + EXTEND2_PARAMETER_NAME;

		#endregion

		#region Fields

		private double? m_extend1;

		private double? m_extend2;

		#endregion
	}
}
