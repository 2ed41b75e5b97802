/*
 * Describes one named parameter as XML-bound strings: the default with its unit, the text
 * expression, and the minimum and maximum expressions. Numeric views parse those strings with
 * ParameterUtils on every read, and the internal variants then convert the number by the
 * parameter's unit type. Unit conversion applies only to length and angularity; any other type
 * returns the parsed number as is.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;

using WelmeRen.Core.Utilities;
using System.Globalization;

namespace WelmeRen.Core.AssetChaining.Lightweight
{
	public class Parameter
	{
		#region Constructors

		public Parameter()
		{
			// A new parameter starts with expression 0 and the range 0 to Double.MaxValue, written
			// in invariant culture.
			Expression = "0";
			MaxExpression = Double.MaxValue.ToString(CultureInfo.InvariantCulture);
			MinExpression = "0";
		}

		public Parameter(Parameter source)
		{
			Name = source.Name;
			UnitTypeName = source.UnitTypeName;
			Expression = source.Expression;
			MaxExpression = source.MaxExpression;
			MinExpression = source.MinExpression;
			Default = source.Default;
		}

		#endregion

		#region Constants

		/// <summary>
		/// Same text as ChainSegment.MODEL_PARAMETER_LEADING.
		/// </summary>
		public const string VARIANT_PARAMETER_LEADING = "Model.";

		#endregion

		#region Properties

		[XmlAttribute("name")]
		public string Name
		{
			get;
			set;
		}

		[XmlAttribute("type")]
		public string UnitTypeName
		{
			get;
			set;
		}

		[XmlIgnore]
		public UnitsType Type
		{
			get
			{
				// Parsed from the type attribute on each read, so changing UnitTypeName changes
				// the conversion used.
				return FactoryUnits.GetUnitsTypeFromTypeString(UnitTypeName);
			}
		}

		[XmlAttribute("default")]
		public string Default
		{
			get;
			set;
		}

		[XmlText]
		public string Expression
		{
			get;
			set;
		}

		[XmlIgnore]
		public virtual Double InternalValue
		{
			get
			{
				// Reads Default, not Expression; the expression text plays no part in any numeric
				// value here.
				GetValueAndUnit(out double value, out string unit);
				return ConvertToInternalValue(value, Type, unit);
			}
		}

		[XmlIgnore]
		public Double Value
		{
			get
			{
				ParameterUtils.GetValueAndUnit(Default, out double value, out string unit);
				return value;
			}
		}

		[XmlIgnore]
		public String Unit
		{
			get
			{
				ParameterUtils.GetValueAndUnit(Default, out double value, out string unit);
				return unit;
			}
		}

		public void GetValueAndUnit(out double value, out string unit)
		{
			ParameterUtils.GetValueAndUnit(Default, out value, out unit);
		}

		[XmlAttribute("maximal_value")]
		public string MaxExpression
		{
			get;
			set;
		}

		[XmlIgnore]
		public Double MaxValue
		{
			get
			{
				ParameterUtils.GetValueAndUnit(MaxExpression, out double value, out string unit);
				return value;
			}
		}

		/// <summary>
		/// Converted with the parameter's unit type but with the unit written in MaxExpression,
		/// which may differ from the default's unit.
		/// </summary>
		public double InternalMaxValue
		{
			get
			{
				return ConvertToInternalValue(MaxValue, Type, MaxValueUnit);
			}
		}

		[XmlIgnore]
		public String MaxValueUnit
		{
			get
			{
				ParameterUtils.GetValueAndUnit(MaxExpression, out double value, out string unit);
				return unit;
			}
		}

		[XmlAttribute("minimal_value")]
		public string MinExpression
		{
			get;
			set;
		}

		[XmlIgnore]
		public Double MinValue
		{
			get
			{
				ParameterUtils.GetValueAndUnit(MinExpression, out double value, out string unit);
				return value;
			}
		}

		public double InternalMinValue
		{
			get
			{
				return ConvertToInternalValue(MinValue, Type, MinValueUnit);
			}
		}

		[XmlIgnore]
		public String MinValueUnit
		{
			get
			{
				ParameterUtils.GetValueAndUnit(MinExpression, out double value, out string unit);
				return unit;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Length and angularity units are looked up by their short name; the unit type decides
		/// which lookup is used.
		/// </summary>
		private double ConvertToInternalValue(double originalValue, UnitsType originalUnitType, string originalUnitShortName)
		{
			if (originalUnitType == UnitsType.Length)
			{
				return PropertyUnitConverter.ConvertToInternalValue(originalValue, FactoryUnits.GetLengthUnitByShortName(originalUnitShortName));
			}
			else if (originalUnitType == UnitsType.Angularity)
			{
				return PropertyUnitConverter.ConvertToInternalValue(originalValue, FactoryUnits.GetAngularityUnitByShortName(originalUnitShortName));
			}
			return originalValue;
		}

		#endregion
	}
}
