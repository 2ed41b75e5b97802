using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace WelmeRen.Core.Utilities
{
    /// <summary>
    /// Reads parameter texts such as "3ft" or "90 deg" and evaluates arithmetic expressions.
    /// Numbers are always read in the invariant culture.
    /// </summary>
    public static class ParameterUtils
    {
        private static readonly Regex ValueAndUnit = new Regex(@"^\s*([-+]?(?:\d+(?:\.\d*)?|\.\d+)(?:[eE][-+]?\d+)?)\s*(.*?)\s*$", RegexOptions.Singleline);

        private static readonly Regex Number = new Regex(@"\G(?:\d+(?:\.\d*)?|\.\d+)(?:[eE][-+]?\d+)?");

        private static readonly Regex UnitName = new Regex(@"\G[^\W\d_]+");

        /// <summary>
        /// Splits "3ft" into 3 and "ft"; a text without a unit gives an empty unit, an empty text
        /// gives 0. A text that does not start with a number throws FormatException.
        /// </summary>
        public static void GetValueAndUnit(string text, out double value, out string unit)
        {
            value = 0;
            unit = string.Empty;
            if (string.IsNullOrWhiteSpace(text))
                return;

            var match = ValueAndUnit.Match(text);
            if (!match.Success)
                throw new FormatException(text);

            var number = match.Groups[1].Value;
            // Double.MaxValue written with 15 digits (the default maximum) reads back just above
            // the range: it stands for the largest value.
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || double.IsInfinity(value))
                value = number.StartsWith("-", StringComparison.Ordinal) ? double.MinValue : double.MaxValue;
            unit = match.Groups[2].Value;
        }

        /// <summary>
        /// Evaluates + - * / and parentheses over plain numbers, e.g. "2 *12 + 3" gives 27.
        /// Returns NaN when the text is no such expression.
        /// </summary>
        public static double Evaluate(string expression)
        {
            double value;
            int power;
            if (TryEvaluate(expression, null, out value, out power) && power == 0)
                return value;
            return double.NaN;
        }

        /// <summary>
        /// Evaluates an expression whose numbers may carry a unit. unitFactor gives, for a unit
        /// name, the factor to the result unit (null for an unknown unit); power is the exponent of
        /// the result unit (0 for a plain number, 1 for a length, 2 for an area...).
        /// </summary>
        internal static bool TryEvaluate(string expression, Func<string, double?> unitFactor, out double value, out int power)
        {
            value = double.NaN;
            power = 0;
            if (expression == null)
                return false;

            var calculator = new Calculator(expression, unitFactor);
            try
            {
                var result = calculator.Expression();
                if (!calculator.AtEnd || double.IsNaN(result.Value) || double.IsInfinity(result.Value))
                    return false;
                value = result.Value;
                power = result.Power;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private struct Quantity
        {
            public double Value;
            public int Power;
        }

        /// <summary>
        /// Recursive descent over: expression = term {(+|-) term}; term = factor {(*|/) factor};
        /// factor = (+|-) factor | "(" expression ")" | number [unit].
        /// </summary>
        private sealed class Calculator
        {
            private readonly string m_text;
            private readonly Func<string, double?> m_unitFactor;
            private int m_pos;

            public Calculator(string text, Func<string, double?> unitFactor)
            {
                m_text = text;
                m_unitFactor = unitFactor;
            }

            public bool AtEnd
            {
                get { SkipSpaces(); return m_pos == m_text.Length; }
            }

            public Quantity Expression()
            {
                var left = Term();
                while (true)
                {
                    var op = Peek();
                    if (op != '+' && op != '-')
                        return left;
                    m_pos++;
                    var right = Term();
                    if (right.Power != left.Power)
                        throw new FormatException("units");
                    left.Value = op == '+' ? left.Value + right.Value : left.Value - right.Value;
                }
            }

            private Quantity Term()
            {
                var left = Factor();
                while (true)
                {
                    var op = Peek();
                    if (op != '*' && op != '/')
                        return left;
                    m_pos++;
                    var right = Factor();
                    left.Value = op == '*' ? left.Value * right.Value : left.Value / right.Value;
                    left.Power += op == '*' ? right.Power : -right.Power;
                }
            }

            private Quantity Factor()
            {
                var c = Peek();
                if (c == '+' || c == '-')
                {
                    m_pos++;
                    var operand = Factor();
                    if (c == '-')
                        operand.Value = -operand.Value;
                    return operand;
                }
                if (c == '(')
                {
                    m_pos++;
                    var inner = Expression();
                    if (Peek() != ')')
                        throw new FormatException(")");
                    m_pos++;
                    return inner;
                }

                var number = Number.Match(m_text, m_pos);
                if (!number.Success)
                    throw new FormatException(m_text);
                m_pos += number.Length;
                var result = new Quantity { Value = double.Parse(number.Value, NumberStyles.Float, CultureInfo.InvariantCulture) };

                SkipSpaces();
                var unit = UnitName.Match(m_text, m_pos);
                if (unit.Success)
                {
                    var factor = m_unitFactor == null ? null : m_unitFactor(unit.Value);
                    if (factor == null)
                        throw new FormatException(unit.Value);
                    m_pos += unit.Length;
                    result.Value *= factor.Value;
                    result.Power = 1;
                }
                return result;
            }

            private char Peek()
            {
                SkipSpaces();
                return m_pos < m_text.Length ? m_text[m_pos] : '\0';
            }

            private void SkipSpaces()
            {
                while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos]))
                    m_pos++;
            }
        }
    }
}
