/*
 * A turn made of two straight legs, Length1 on the start side and Length2 on the end side, which
 * it reports as each side's length deduction. Each leg returns its override when set, otherwise
 * its parameter's default in internal length units. Its counterpart is a copy in which connector
 * names, leg overrides, leg parameter values and model expression references are all swapped, so
 * the legs follow the exchanged connectors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

using WelmeRen.Core.Utilities;
using WelmeRen.Utils.AssetChaining;
using System.Globalization;


namespace WelmeRen.Core.AssetChaining.Lightweight
{
	public class StraightTurnSegment : TurnSegment
	{
		#region Constants

		public const string LENGTH1_PARAMETER_NAME = "Length1";

		public const string LENGTH2_PARAMETER_NAME = "Length2";

		public const string LENGTH1_EXPRESSION = SEGMENT_PARAMETER_LEADING + LENGTH1_PARAMETER_NAME;

		public const string LENGTH2_EXPRESSION = SEGMENT_PARAMETER_LEADING + LENGTH2_PARAMETER_NAME;

		#endregion

		#region Constructors

		public StraightTurnSegment()
		{
		}

		public StraightTurnSegment(StraightTurnSegment source)
		: base(source)
		{
			m_length1 = source.m_length1;
			m_length2 = source.m_length2;
		}

		#endregion
		
		#region StraightTurnSegment Methods

		public override double StartSideLengthDeduction => Length1;

		public override double EndSideLengthDeduction => Length2;

		#endregion

		#region Properties

		[XmlIgnore]
		public Parameter Length1Parameter
		{
			get
			{
				return SegmentParameters.Where(parameter => parameter.Name == LENGTH1_PARAMETER_NAME).Single();
			}
		}

		[XmlIgnore]
		public Parameter Length2Parameter
		{
			get
			{
				return SegmentParameters.Where(parameter => parameter.Name == LENGTH2_PARAMETER_NAME).Single();
			}
		}

		[XmlIgnore]
		public double Length1
		{
			get
			{
				if (m_length1.HasValue)
				{
					return m_length1.Value;
				}

				return PropertyUnitConverter.ConvertToInternalValue(Length1Parameter.Value, FactoryUnits.GetLengthUnitByShortName(Length1Parameter.Unit));
			}
			set
			{
				m_length1 = value;
			}
		}

		[XmlIgnore]
		public double Length2
		{
			get
			{
				if (m_length2.HasValue)
				{
					return m_length2.Value;
				}

				return PropertyUnitConverter.ConvertToInternalValue(Length2Parameter.Value, FactoryUnits.GetLengthUnitByShortName(Length2Parameter.Unit));
			}
			set
			{
				m_length2 = value;
			}
		}

		#endregion

		#region Methods

		public override ChainSegment Clone()
		{
			return new StraightTurnSegment(this);
		}

		[XmlIgnore]
		public override Dictionary<string, string> ParameterValueExpressions
		{
			get
			{
				var v = base.ParameterValueExpressions;
				// Adds Segment.Length1 and Segment.Length2 to the base width and height entries.
				v.Add(LENGTH1_EXPRESSION, Length1.ToString(CultureInfo.InvariantCulture) + LENGTH_INTERNAL_UNIT_DISPLAY);
				v.Add(LENGTH2_EXPRESSION, Length2.ToString(CultureInfo.InvariantCulture) + LENGTH_INTERNAL_UNIT_DISPLAY);
				return v;
			}
		}

		public override TurnSegment AutoGenerateCounterpartTurnSegment()
		{
			StraightTurnSegment other = new StraightTurnSegment(this);
			other.ExchangeConnector();
			// Swapped by hand because the copy constructor kept them in place. Null overrides swap
			// too, leaving both legs to fall back to the swapped parameters.
			other.m_length1 = m_length2;
			other.m_length2 = m_length1;

			// swap parameter names of length1 and length2, since connectors are exchanged.
			var originalLength1ParameterIndex = other.SegmentParameters.IndexOf(other.Length1Parameter);
			var originalLength2ParameterIndex = other.SegmentParameters.IndexOf(other.Length2Parameter);
			// The replacements are built from this segment's unchanged parameters. Each slot keeps
			// its name but takes the other leg's default and limits, so Length1 of 1ft and Length2
			// of 3ft become 3ft and 1ft.
			other.SegmentParameters[originalLength1ParameterIndex] = new Parameter(Length2Parameter) { Name = Length1Parameter.Name };
			other.SegmentParameters[originalLength2ParameterIndex] = new Parameter(Length1Parameter) { Name = Length2Parameter.Name };

			// recalculate all model parameters' expressions
			foreach (var modleParameter in other.FamilyParameters)
			{
				// Runs on the copy's own model parameters, which the copy constructor duplicated,
				// so the source's expressions stay as they were.
				modleParameter.Expression = modleParameter.Expression.Exchange2Substrings(LENGTH1_EXPRESSION, LENGTH2_EXPRESSION);
			}
			return other;
		}

		#endregion

		#region Private Members

		private double? m_length1;

		private double? m_length2;

		#endregion
	}
}
