using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Utils.Misc
{
    /// <summary>
    /// Property expressions: a text starting with "=" in which "&lt;Name&gt;" stands for the value
    /// of the parameter Name, e.g. "=Conveyor &lt;Length&gt;" or "=&lt;Length&gt; * 2 + 100 mm".
    /// </summary>
    public static class ExpressionParseUtils
    {
        private const string ExpressionLeading = "=";

        private static readonly Regex ParameterReference = new Regex("<([^<>]+)>");

        private static readonly Regex ArithmeticSign = new Regex(@"[-+*/()]");

        public static bool IsExpression(string text)
        {
            return text != null && text.StartsWith(ExpressionLeading, System.StringComparison.Ordinal);
        }

        public static string ConvertToExpression(string text)
        {
            return ExpressionLeading + text;
        }

        /// <summary>
        /// Returns a text that is no expression as it is. Otherwise every parameter reference is
        /// replaced by its value; when the expression itself holds arithmetic signs and the result
        /// is a calculation over numbers with length or angle units, its value is returned with
        /// the unit of its first quantity ("1500 mm"), else the replaced text. Returns null when a
        /// referenced parameter is missing.
        /// </summary>
        public static string ParseExpression(string expression, Dictionary<string, FactoryParameter> parameters)
        {
            if (!IsExpression(expression))
                return expression;

            var body = expression.Substring(ExpressionLeading.Length);
            bool missing = false;
            var text = ParameterReference.Replace(body, match =>
            {
                FactoryParameter parameter;
                if (parameters != null && parameters.TryGetValue(match.Groups[1].Value, out parameter))
                    return parameter.ParameterValue ?? string.Empty;
                missing = true;
                return match.Value;
            });
            if (missing)
                return null;

            string result;
            if (ArithmeticSign.IsMatch(ParameterReference.Replace(body, string.Empty)) && TryCalculate(text, out result))
                return result;
            return text;
        }

        private static bool TryCalculate(string text, out string result)
        {
            result = null;
            string resultUnit = null;
            UnitsType resultType = UnitsType.Unknown;
            double value;
            int power;
            bool evaluated = ParameterUtils.TryEvaluate(text, unit =>
            {
                var length = FactoryUnits.GetLengthUnitByShortName(unit);
                var angle = FactoryUnits.GetAngularityUnitByShortName(unit);
                var type = length != LengthUnit.Unknown ? UnitsType.Length : angle != AngularityUnit.Unknown ? UnitsType.Angularity : UnitsType.Unknown;
                if (type == UnitsType.Unknown || (resultUnit != null && type != resultType))
                    return null;
                if (resultUnit == null)
                {
                    resultUnit = unit;
                    resultType = type;
                }
                return type == UnitsType.Length
                    ? PropertyUnitConverter.Convert(1.0, length, FactoryUnits.GetLengthUnitByShortName(resultUnit))
                    : PropertyUnitConverter.Convert(1.0, angle, FactoryUnits.GetAngularityUnitByShortName(resultUnit));
            }, out value, out power);
            if (!evaluated || power < 0)
                return false;

            result = value.ToString("G15", CultureInfo.InvariantCulture);
            if (power > 0)
                result += " " + resultUnit + (power > 1 ? "^" + power.ToString(CultureInfo.InvariantCulture) : string.Empty);
            return true;
        }
    }
}
