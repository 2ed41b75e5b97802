/*
 * Straight chain segment sized by a single length: the override if set, otherwise the Length
 * parameter's default converted to internal length. It adds Segment.Length to the expression map
 * used to resolve model parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

using WelmeRen.Core.Utilities;
using System.Globalization;


namespace WelmeRen.Core.AssetChaining.Lightweight
{
	public class StraightSegment : ChainSegment
	{
		#region Constants

		public const string LENGTH_PARAMETER_NAME = "Length";

		public const string LENGTH_EXPRESSION = SEGMENT_PARAMETER_LEADING + LENGTH_PARAMETER_NAME;

		#endregion

		#region Constructors

		public StraightSegment()
		{
		}

		public StraightSegment(StraightSegment source)
		: base(source)
		{
			// The override is copied here; parameters are deep-copied by the base.
			m_length = source.m_length;
		}

		#endregion

		#region Properties

		[XmlIgnore]
		public Parameter LengthParameter
		{
			get
			{
				// Throws unless exactly one segment parameter is named Length.
				return SegmentParameters.Where(parameter => parameter.Name == LENGTH_PARAMETER_NAME).Single();
			}
		}

		[XmlIgnore]
		public double Length
		{
			get
			{
				if (m_length.HasValue)
				{
					return m_length.Value;
				}

				return PropertyUnitConverter.ConvertToInternalValue(LengthParameter.Value, FactoryUnits.GetLengthUnitByShortName(LengthParameter.Unit));
			}
			set
			{
				m_length = value;
			}
		}

		#endregion

		#region Methods

		public override ChainSegment Clone()
		{
			return new StraightSegment(this);
		}

		[XmlIgnore]
		public override Dictionary<string, string> ParameterValueExpressions
		{
			get
			{
				var v = base.ParameterValueExpressions;
				// Adds the length key to the width and height entries, so an internal length of 10
				// gives "10ft" for Segment.Length.
				v.Add(LENGTH_EXPRESSION, Length.ToString(CultureInfo.InvariantCulture) + LENGTH_INTERNAL_UNIT_DISPLAY);
				return v;
			}
		}

		#endregion

		#region Private Members
		
		private double? m_length;
		
		#endregion
	}
}
