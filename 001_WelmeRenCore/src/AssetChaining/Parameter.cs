/*
 * Holds a unit-typed parameter whose value is expression text, with minimum, maximum and default
 * texts mapped to XML attributes and element text. InternalValue puts the attached Variant's
 * values into the expression under the "Model." prefix. It then turns unit names into
 * multiplications by their internal factor, evaluates the result and parses it back, falling back
 * to Default when that fails. Min, max and default texts are converted to internal units by
 * ConvertToInternalValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Core.AssetChaining
{
	public class Parameter
	{
		#region "Content"
		/// <summary>
		/// Marks a variant parameter reference inside an expression; when one appears and no
		/// Variant is attached, InternalValue skips evaluation because nothing could fill it in.
		/// </summary>
		private const string VARIANT_PARAMETER_LEADING = "Model.";
		#endregion
		#region "Constructors"
		/// <summary>
		/// InternalMaxValue recognises the Double.MaxValue invariant text set here as the unbounded
		/// case.
		/// </summary>
		public Parameter()
		{
			Expression = "0";
			MaxExpression = Double.MaxValue.ToString(
				System.Globalization.CultureInfo.InvariantCulture);
			MinExpression = "0";
		}

		public Parameter(Parameter source)
		{
			Name = source.Name;
			UnitTypeName = source.UnitTypeName;
			Expression = source.Expression;
			MaxExpression = source.MaxExpression;
			MinExpression = source.MinExpression;
			// The Variant reference is shared with the source, not copied.
			Variant = source.Variant;
			this.Default = source.Default;
		}
		#endregion
		#region "Properties"
		[XmlAttribute("name")]
		public string Name { get;set; }

		[XmlAttribute("type")]
		public string UnitTypeName { get; set; }

		[XmlIgnore]
		public UnitsType Type
		{
			get { return FactoryUnits.GetUnitsTypeFromTypeString(UnitTypeName); }
		}

		[XmlIgnore]
		public Variant Variant { get; set; } = null;

		[XmlAttribute("default")]
		public string Default { get; set; }

		[XmlText]
		public string Expression { get; set; }

		[XmlIgnore]
		public double InternalValue
		{
			get {
				double value;
				string unit;
				// Evaluation is tried only when the expression names no "Model." parameter or a
				// Variant exists to fill them; otherwise control goes straight to Default.
				if (!Expression.Contains (VARIANT_PARAMETER_LEADING)
				    || Variant != null) {
					try
					{
						// The resolved expression comes back as invariant number text with units
						// already applied inside it, so the parsed value is returned without
						// further conversion.
						ParameterUtils.GetValueAndUnit (
							ResolveExpressionWithVariant (Expression, Type, this.Variant),
							out value,
							out unit);
						return value;
					}
					catch (System.Xml.XPath.XPathException)
					{
						// Fall back to default.
					}
					catch (InvalidOperationException)
					{
						// Fall back to default.
					}
				}
				// Default is converted only when it carries a unit; a unitless default such as "3"
				// is taken as already internal.
				ParameterUtils.GetValueAndUnit (Default, out value, out unit);
				if (!string.IsNullOrEmpty (unit))
				{
					value = ConvertToInternalValue (
						originalValue: value,
						originalUnitType: Type,
						originalUnitShortName: unit);
				}
				return value;
			}
		}
		[XmlAttribute("maximal_value")]
		public string MaxExpression { get; set; }

		public double InternalMaxValue
		{
			get {
				var maxValue = Double.MaxValue.ToString (
					System.Globalization.CultureInfo.InvariantCulture);
				// The unbounded sentinel is returned directly, so it is never parsed or scaled by
				// a unit factor.
				if (MaxExpression == maxValue) {
					return Double.MaxValue;
				}
				double value;
				string unit;
				ParameterUtils.GetValueAndUnit (MaxExpression,
					out value,
					out unit);
				return ConvertToInternalValue (
					originalValue: value,
					originalUnitType: Type,
					originalUnitShortName: unit);
			}

		}

		[XmlAttribute("minimal_value")]
		public string MinExpression { get; set; }

		public double InternalMinValue
		{
			get {
				double value;
				string unit;
				ParameterUtils.GetValueAndUnit (MinExpression, out value, out unit);
				return ConvertToInternalValue (
					originalValue: value,
					originalUnitType: Type,
					originalUnitShortName: unit);
			}
		}
		#endregion
		#region "Methods"
		/// <summary>
		/// Lengths go to inches and angles go through the angle converter; any other unit type
		/// passes through unchanged and ignores originalUnitShortName.
		/// </summary>
		internal static double ConvertToInternalValue(
			double originalValue,
			UnitsType originalUnitType,
			string originalUnitShortName)
		{
			if (originalUnitType == UnitsType.Length)
			{
				return WelmeRen.Core.Utilities.PropertyUnitConverter.Convert(
					originalValue,
					FactoryUnits.GetLengthUnitByShortName (originalUnitShortName),
					WelmeRen.Core.Utilities.LengthUnit.Inch);
			}
			if (originalUnitType == UnitsType.Angularity)
			{
				return WelmeRen.Core.Utilities.PropertyUnitConverter
					.ConvertToInternalValue (
						originalValue,
						FactoryUnits.GetAngularityUnitByShortName (
							originalUnitShortName));
			}
			return originalValue;
		}

		private static string ResolveExpressionWithVariant(
			string expression,
			WelmeRen.Core.Utilities.UnitsType unitsType,
			Variant variant)
		{
			if (variant != null)
			{
				var variantParameters = GetVariantParametersForResolution (variant);
				foreach (var currentParameter in variantParameters.OrderByDescending (p => p.Key.Length))
				{
					// Plain substring replacement; longer keys go first so a key that is a prefix
					// of another key cannot rewrite part of the longer name.
					expression = expression.Replace (
						currentParameter.Key,
						currentParameter.Value);
				}
			}

			// A NaN result becomes InvalidOperationException, which InternalValue catches in order
			// to use Default.
			var result = ParameterUtils.Evaluate (ResolveExpressionUnits (expression, unitsType));
			if (Double.IsNaN (result))
			{
				throw new InvalidOperationException();
			}
			return result.ToString (System.Globalization.CultureInfo.InvariantCulture);
		}

		private static string ResolveExpressionUnits(
			string expression,
			WelmeRen.Core.Utilities.UnitsType unitsType)
		{
			// Each listed unit name found in the text becomes a multiplication: if one unit u
			// equals f internal units, "10 u" becomes "10 *f".
			foreach (var currentUnitString in FactoryUnits.GetUnitStringsInShort (unitsType))
			{
				if (expression.Contains (currentUnitString))
				{
					var converted1Value = ConvertToInternalValue (
						originalValue: 1.0,
						originalUnitType: unitsType,
						originalUnitShortName: currentUnitString);
					expression = expression.Replace (
						currentUnitString,
						"*" + converted1Value.ToString (
							System.Globalization.CultureInfo.InvariantCulture));

				}
			}
			return expression;
		}

		private static Dictionary<string, string> GetVariantParametersForResolution(
			Variant variant)
		{
			var result = new Dictionary<string, string> ();
			if (variant != null)
			{
				// Convert variant params to inventor parameter for resolution purpose only.
				foreach (var currentParam in variant.Parameters)
				{
					// The appended internal unit string lets the later unit pass convert this
					// value like any other number with a unit.
					result.Add (VARIANT_PARAMETER_LEADING + currentParam.Key,
						currentParam.Value.Value +
						FactoryUnits.GetInventorInternalUnitString (currentParam.Value.UnitType));
				}
			}
			return result;
		}
		#endregion
	}
}
