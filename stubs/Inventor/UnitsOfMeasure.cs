// Stand-in for the CAD host's COM API (namespace Inventor): units and expression evaluation for a
// document. Expressions are arithmetic (+ - * / ^, parentheses, a few functions) over numbers, units
// ("10 mm", "2 in^2") and the document's parameter names. Values are in database units: cm for
// length, rad for angle, kg, s. A bare number takes the units the expression is evaluated in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// Converts between unit names and unit-type values, and evaluates expressions in database
    /// units. Each expression is tokenized and parsed by recursive descent into a value carrying
    /// dimension exponents. A name is looked up first among the document's parameters, whose
    /// expressions are evaluated recursively with a guard set that turns a self-reference into an
    /// error, and then as PI or a unit. A bare number combined with a dimensioned quantity takes
    /// the target units. Internal faults are FormatExceptions, which the public methods turn into
    /// false, ArgumentException or COMException. Unlike Inventor's UnitsTypeEnum, which also has
    /// other kinds such as force, this enum holds only length, angle, unitless, Boolean and text
    /// types.
    /// </summary>
    public enum UnitsTypeEnum
    {
        kDefaultDisplayLengthUnits = 1,
        kDatabaseLengthUnits,
        kCentimeterLengthUnits,
        kMillimeterLengthUnits,
        kMeterLengthUnits,
        kMicronLengthUnits,
        kInchLengthUnits,
        kFootLengthUnits,
        kYardLengthUnits,
        kMileLengthUnits,
        kNauticalMileLengthUnits,
        kMilLengthUnits,
        kDefaultDisplayAngleUnits,
        kDatabaseAngleUnits,
        kRadianAngleUnits,
        kDegreeAngleUnits,
        kGradAngleUnits,
        kSteradianAngleUnits,
        kUnitlessUnits,
        kBooleanUnits,
        kTextUnits
    }

    public class UnitsOfMeasure
    {
        private const string TEXT = "Text";
        private const string BOOLEAN = "Boolean";

        private static readonly Dictionary<UnitsTypeEnum, string> s_typeNames = new Dictionary<UnitsTypeEnum, string>
        {
            { UnitsTypeEnum.kCentimeterLengthUnits, "cm" }, { UnitsTypeEnum.kMillimeterLengthUnits, "mm" },
            { UnitsTypeEnum.kMeterLengthUnits, "m" }, { UnitsTypeEnum.kMicronLengthUnits, "micron" },
            { UnitsTypeEnum.kInchLengthUnits, "in" }, { UnitsTypeEnum.kFootLengthUnits, "ft" },
            { UnitsTypeEnum.kYardLengthUnits, "yd" }, { UnitsTypeEnum.kMileLengthUnits, "mi" },
            { UnitsTypeEnum.kNauticalMileLengthUnits, "nmi" }, { UnitsTypeEnum.kMilLengthUnits, "mil" },
            { UnitsTypeEnum.kRadianAngleUnits, "rad" }, { UnitsTypeEnum.kDegreeAngleUnits, "deg" },
            { UnitsTypeEnum.kGradAngleUnits, "grad" }, { UnitsTypeEnum.kSteradianAngleUnits, "sr" },
            { UnitsTypeEnum.kUnitlessUnits, "ul" }, { UnitsTypeEnum.kBooleanUnits, BOOLEAN }, { UnitsTypeEnum.kTextUnits, TEXT }
        };

        // Scale to database units and dimension (length, angle, mass, time) of each unit name.
        private static readonly Dictionary<string, Quantity> s_units = new Dictionary<string, Quantity>(StringComparer.Ordinal)
        {
            { "cm", new Quantity(1, 1, 0, 0, 0) }, { "mm", new Quantity(0.1, 1, 0, 0, 0) }, { "m", new Quantity(100, 1, 0, 0, 0) },
            { "micron", new Quantity(1e-4, 1, 0, 0, 0) }, { "in", new Quantity(2.54, 1, 0, 0, 0) }, { "ft", new Quantity(30.48, 1, 0, 0, 0) },
            { "yd", new Quantity(91.44, 1, 0, 0, 0) }, { "mi", new Quantity(160934.4, 1, 0, 0, 0) }, { "nmi", new Quantity(185200, 1, 0, 0, 0) },
            { "mil", new Quantity(0.00254, 1, 0, 0, 0) }, { "rad", new Quantity(1, 0, 1, 0, 0) }, { "deg", new Quantity(Math.PI / 180, 0, 1, 0, 0) },
            { "grad", new Quantity(Math.PI / 200, 0, 1, 0, 0) }, { "sr", new Quantity(1, 0, 2, 0, 0) }, { "ul", new Quantity(1, 0, 0, 0, 0) },
            { "kg", new Quantity(1, 0, 0, 1, 0) }, { "g", new Quantity(0.001, 0, 0, 1, 0) }, { "lbmass", new Quantity(0.45359237, 0, 0, 1, 0) },
            { "s", new Quantity(1, 0, 0, 0, 1) }, { "min", new Quantity(60, 0, 0, 0, 1) }, { "hr", new Quantity(3600, 0, 0, 0, 1) },
            { "l", new Quantity(1000, 3, 0, 0, 0) }, { "gal", new Quantity(3785.411784, 3, 0, 0, 0) }
        };

        private readonly Document m_document;
        private readonly HashSet<Parameter> m_evaluating = new HashSet<Parameter>();

        internal UnitsOfMeasure(Document document)
        {
            m_document = document;
        }

        /// <summary>The units a default-display length stands for.</summary>
        public UnitsTypeEnum LengthUnits { get; set; } = UnitsTypeEnum.kMillimeterLengthUnits;

        /// <summary>The units a default-display angle stands for.</summary>
        public UnitsTypeEnum AngleUnits { get; set; } = UnitsTypeEnum.kDegreeAngleUnits;

        public string GetStringFromType(UnitsTypeEnum UnitsType)
        {
            switch (UnitsType)
            {
                case UnitsTypeEnum.kDefaultDisplayLengthUnits:
                    // In this stub, display units come from the LengthUnits and AngleUnits
                    // properties, which start at mm and deg. In Inventor they follow the
                    // document's unit settings.
                    return GetStringFromType(LengthUnits);
                case UnitsTypeEnum.kDefaultDisplayAngleUnits:
                    return GetStringFromType(AngleUnits);
                case UnitsTypeEnum.kDatabaseLengthUnits:
                    return "cm";
                case UnitsTypeEnum.kDatabaseAngleUnits:
                    return "rad";
                default:
                    return s_typeNames[UnitsType];
            }
        }

        /// <summary>The type of a single unit name; anything else throws COMException.</summary>
        public UnitsTypeEnum GetTypeFromString(string UnitsString)
        {
            string name = (UnitsString ?? string.Empty).Trim();
            foreach (KeyValuePair<UnitsTypeEnum, string> pair in s_typeNames)
            {
                bool word = pair.Value == TEXT || pair.Value == BOOLEAN;
                if (string.Equals(pair.Value, name, word ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                    return pair.Key;
            }
            throw new COMException("Units not recognised: '" + UnitsString + "'.");
        }

        /// <summary>Whether both units measure the same kind of quantity (e.g. "l" and "in^3").</summary>
        public bool CompatibleUnits(string Expression1, object UnitsSpecifier1, string Expression2, object UnitsSpecifier2)
        {
            string units1 = UnitsString(UnitsSpecifier1);
            string units2 = UnitsString(UnitsSpecifier2);
            if (IsWordUnits(units1) || IsWordUnits(units2))
                return string.Equals(units1, units2, StringComparison.OrdinalIgnoreCase);
            try
            {
                return ParseUnits(units1).SameDimension(ParseUnits(units2));
            }
            catch (FormatException e)
            {
                throw new COMException(e.Message);
            }
        }

        public bool IsExpressionValid(string Expression, object UnitsSpecifier)
        {
            try
            {
                Evaluate(Expression, UnitsSpecifier);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>A double in database units, a string for Text, a bool for Boolean; ArgumentException when not valid.</summary>
        public object GetValueFromExpression(string Expression, object UnitsSpecifier)
        {
            try
            {
                return Evaluate(Expression, UnitsSpecifier);
            }
            catch (FormatException e)
            {
                throw new ArgumentException(e.Message, nameof(Expression), e);
            }
        }

        /// <summary>A database-unit value written in the given units, e.g. 2.54 in "mm" gives "25.4 mm".</summary>
        public string GetPreciseStringFromValue(double Value, object UnitsSpecifier)
        {
            string units = UnitsString(UnitsSpecifier);
            if (IsWordUnits(units))
                return Value.ToString(CultureInfo.InvariantCulture);
            Quantity scale;
            try
            {
                scale = ParseUnits(units);
            }
            catch (FormatException e)
            {
                throw new ArgumentException(e.Message, nameof(UnitsSpecifier), e);
            }
            return (Value / scale.Value).ToString("G15", CultureInfo.InvariantCulture) + " " + units;
        }

        /// <summary>The parameters of this document that the expression names, in order of first use.</summary>
        public ParametersEnumerator GetDrivingParameters(string Expression)
        {
            var driving = new List<Parameter>();
            List<string> tokens;
            try
            {
                tokens = ExpressionParser.Tokenize(Expression ?? string.Empty);
            }
            catch (FormatException)
            {
                return new ParametersEnumerator(driving);
            }
            foreach (string token in tokens)
            {
                Parameter parameter = FindParameter(token);
                if (parameter != null && !driving.Contains(parameter))
                    driving.Add(parameter);
            }
            return new ParametersEnumerator(driving);
        }

        private static bool IsWordUnits(string units) =>
            string.Equals(units, TEXT, StringComparison.OrdinalIgnoreCase) || string.Equals(units, BOOLEAN, StringComparison.OrdinalIgnoreCase);

        private string UnitsString(object specifier)
        {
            if (specifier is UnitsTypeEnum type)
                return GetStringFromType(type);
            if (specifier is string units)
                return units.Trim();
            throw new ArgumentException("Units must be a units string or a UnitsTypeEnum.");
        }

        private static Quantity ParseUnits(string units)
        {
            if (string.IsNullOrWhiteSpace(units))
                throw new FormatException("No units given.");
            Func<string, Quantity> unit = name => s_units.TryGetValue(name, out Quantity q) ? q : null;
            return new ExpressionParser(units, null, unit, name => s_units.ContainsKey(name)).Parse();
        }

        private Parameter FindParameter(string name) => m_document.Definition?.Parameters.Find(name);

        private object Evaluate(string expression, object unitsSpecifier)
        {
            if (expression == null)
                throw new FormatException("No expression given.");
            string units = UnitsString(unitsSpecifier);
            string text = expression.Trim();
            if (string.Equals(units, TEXT, StringComparison.OrdinalIgnoreCase))
                return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
            if (string.Equals(units, BOOLEAN, StringComparison.OrdinalIgnoreCase))
            {
                if (bool.TryParse(text, out bool flag))
                    return flag;
                Parameter parameter = FindParameter(text);
                if (parameter != null && string.Equals(parameter.Units, BOOLEAN, StringComparison.OrdinalIgnoreCase))
                    return Guarded(parameter, () => Evaluate(parameter.Expression, BOOLEAN));
                throw new FormatException("'" + expression + "' is not True or False.");
            }
            Quantity target = ParseUnits(units);
            Quantity result = new ExpressionParser(expression, target, Resolve, IsUnitName).Parse();
            if (result.SameDimension(target))
                return result.Value;
            if (result.IsPlain)
                return result.Value * target.Value;
            throw new FormatException("'" + expression + "' does not match the units " + units + ".");
        }

        private bool IsUnitName(string name) => FindParameter(name) == null && s_units.ContainsKey(name);

        private Quantity Resolve(string name)
        {
            Parameter parameter = FindParameter(name);
            if (parameter != null)
            {
                if (IsWordUnits(parameter.Units))
                    throw new FormatException("The parameter " + name + " has no numeric value.");
                Quantity units = ParseUnits(parameter.Units);
                double value = Guarded(parameter, () => (double)Evaluate(parameter.Expression, parameter.Units));
                return new Quantity(value, units.Dimension);
            }
            // PI is the only named constant this stub knows, whereas Inventor also accepts E.
            if (name == "PI")
                return new Quantity(Math.PI, 0, 0, 0, 0);
            // Only the names in s_units count as units here. Inventor also accepts other kinds,
            // such as force units like N, which this stub reports as neither a parameter nor a
            // unit.
            return s_units.TryGetValue(name, out Quantity unit) ? unit : null;
        }

        private T Guarded<T>(Parameter parameter, Func<T> evaluate)
        {
            if (!m_evaluating.Add(parameter))
                throw new FormatException("The parameter " + parameter.Name + " refers to itself.");
            try
            {
                return evaluate();
            }
            finally
            {
                m_evaluating.Remove(parameter);
            }
        }

        /// <summary>A value in database units with its dimension (exponents of length, angle, mass, time).</summary>
        private sealed class Quantity
        {
            public Quantity(double value, params int[] dimension)
            {
                Value = value;
                Dimension = dimension;
            }

            public double Value { get; }

            public int[] Dimension { get; }

            public bool IsPlain => Dimension.All(d => d == 0);

            public bool SameDimension(Quantity other) => Dimension.SequenceEqual(other.Dimension);

            public Quantity Times(Quantity other, int sign) =>
                new Quantity(sign > 0 ? Value * other.Value : Value / other.Value, Dimension.Select((d, i) => d + sign * other.Dimension[i]).ToArray());

            public Quantity Power(double exponent)
            {
                if (!IsPlain && exponent != Math.Round(exponent))
                    throw new FormatException("A quantity with units can only be raised to a whole power.");
                return new Quantity(Math.Pow(Value, exponent), Dimension.Select(d => (int)(d * exponent)).ToArray());
            }

            public Quantity WithValue(double value) => new Quantity(value, Dimension);
        }

        /// <summary>Recursive-descent evaluation of one expression; every fault is a FormatException.</summary>
        private sealed class ExpressionParser
        {
            private readonly List<string> m_tokens;
            private readonly Quantity m_target;
            private readonly Func<string, Quantity> m_resolve;
            private readonly Func<string, bool> m_isUnit;
            private int m_position;

            public ExpressionParser(string expression, Quantity target, Func<string, Quantity> resolve, Func<string, bool> isUnit)
            {
                m_tokens = Tokenize(expression);
                m_target = target;
                m_resolve = resolve;
                m_isUnit = isUnit;
            }

            public static List<string> Tokenize(string expression)
            {
                var tokens = new List<string>();
                int i = 0;
                while (i < expression.Length)
                {
                    char c = expression[i];
                    int start = i;
                    if (char.IsWhiteSpace(c))
                    {
                        i++;
                        continue;
                    }
                    if (char.IsDigit(c) || c == '.')
                    {
                        while (i < expression.Length && (char.IsDigit(expression[i]) || expression[i] == '.'))
                            i++;
                        if (i + 1 < expression.Length && (expression[i] == 'e' || expression[i] == 'E') &&
                            (char.IsDigit(expression[i + 1]) || ((expression[i + 1] == '-' || expression[i + 1] == '+') && i + 2 < expression.Length && char.IsDigit(expression[i + 2]))))
                        {
                            i += 2;
                            while (i < expression.Length && char.IsDigit(expression[i]))
                                i++;
                        }
                    }
                    else if (char.IsLetter(c) || c == '_')
                    {
                        while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '_'))
                            i++;
                    }
                    else if ("+-*/^()".IndexOf(c) >= 0)
                    {
                        i++;
                    }
                    else
                    {
                        throw new FormatException("Unexpected character '" + c + "'.");
                    }
                    tokens.Add(expression.Substring(start, i - start));
                }
                return tokens;
            }

            public Quantity Parse()
            {
                Quantity result = ParseSum();
                if (m_position != m_tokens.Count)
                    throw new FormatException("Unexpected '" + m_tokens[m_position] + "'.");
                return result;
            }

            private string Peek => m_position < m_tokens.Count ? m_tokens[m_position] : null;

            private string Next()
            {
                if (m_position >= m_tokens.Count)
                    throw new FormatException("The expression ends too early.");
                return m_tokens[m_position++];
            }

            private static bool IsName(string token) => token != null && (char.IsLetter(token[0]) || token[0] == '_');

            private Quantity ParseSum()
            {
                Quantity left = ParseProduct();
                while (Peek == "+" || Peek == "-")
                {
                    int sign = Next() == "+" ? 1 : -1;
                    Quantity right = ParseProduct();
                    // A bare number added to a quantity in the target's kind takes the target units.
                    if (!left.SameDimension(right) && m_target != null)
                    {
                        if (left.IsPlain && right.SameDimension(m_target))
                            left = left.Times(m_target, 1);
                        else if (right.IsPlain && left.SameDimension(m_target))
                            right = right.Times(m_target, 1);
                    }
                    if (!left.SameDimension(right))
                        throw new FormatException("Quantities of different units are added.");
                    left = left.WithValue(left.Value + sign * right.Value);
                }
                return left;
            }

            private Quantity ParseProduct()
            {
                Quantity left = ParseUnary();
                while (Peek == "*" || Peek == "/")
                {
                    int sign = Next() == "*" ? 1 : -1;
                    Quantity right = ParseUnary();
                    if (sign < 0 && right.Value == 0)
                        throw new FormatException("Division by zero.");
                    left = left.Times(right, sign);
                }
                return left;
            }

            private Quantity ParseUnary()
            {
                if (Peek == "-")
                {
                    Next();
                    Quantity operand = ParseUnary();
                    return operand.WithValue(-operand.Value);
                }
                if (Peek == "+")
                {
                    Next();
                    return ParseUnary();
                }
                Quantity value = ParseWithUnits();
                if (Peek == "^")
                {
                    Next();
                    Quantity exponent = ParseUnary();
                    if (!exponent.IsPlain)
                        throw new FormatException("An exponent must have no units.");
                    value = value.Power(exponent.Value);
                }
                return value;
            }

            // A value directly followed by unit names ("10 mm", "3 in^2") is multiplied by them.
            private Quantity ParseWithUnits()
            {
                Quantity value = ParsePrimary();
                while (IsName(Peek) && m_isUnit(Peek))
                {
                    Quantity unit = m_resolve(Next());
                    if (Peek == "^")
                    {
                        Next();
                        bool negative = Peek == "-" && Next() == "-";
                        unit = unit.Power(double.Parse(Next(), NumberStyles.Float, CultureInfo.InvariantCulture) * (negative ? -1 : 1));
                    }
                    value = value.Times(unit, 1);
                }
                return value;
            }

            private Quantity ParsePrimary()
            {
                string token = Next();
                if (token == "(")
                {
                    Quantity inner = ParseSum();
                    if (Next() != ")")
                        throw new FormatException("A ')' is missing.");
                    return inner;
                }
                if (char.IsDigit(token[0]) || token[0] == '.')
                {
                    if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                        throw new FormatException("'" + token + "' is not a number.");
                    return new Quantity(number, 0, 0, 0, 0);
                }
                if (IsName(token))
                {
                    if (Peek == "(")
                        return ParseFunction(token);
                    return m_resolve(token) ?? throw new FormatException("'" + token + "' is neither a parameter nor a unit.");
                }
                throw new FormatException("Unexpected '" + token + "'.");
            }

            private Quantity ParseFunction(string name)
            {
                Next();
                Quantity argument = ParseSum();
                if (Next() != ")")
                    throw new FormatException("A ')' is missing.");
                switch (name)
                {
                    case "sqrt":
                        if (argument.Dimension.Any(d => d % 2 != 0) || argument.Value < 0)
                            throw new FormatException("sqrt of a value that has no square root.");
                        return new Quantity(Math.Sqrt(argument.Value), argument.Dimension.Select(d => d / 2).ToArray());
                    case "abs":
                        return argument.WithValue(Math.Abs(argument.Value));
                    case "floor":
                        return argument.WithValue(Math.Floor(argument.Value));
                    case "ceil":
                        return argument.WithValue(Math.Ceiling(argument.Value));
                    case "round":
                        return argument.WithValue(Math.Round(argument.Value));
                    case "sin":
                        return new Quantity(Math.Sin(argument.Value), 0, 0, 0, 0);
                    case "cos":
                        return new Quantity(Math.Cos(argument.Value), 0, 0, 0, 0);
                    case "tan":
                        return new Quantity(Math.Tan(argument.Value), 0, 0, 0, 0);
                    // This stub evaluates only these eight functions. Inventor also has others,
                    // such as asin, ln and max, which throw here.
                    default:
                        throw new FormatException("Unknown function " + name + ".");
                }
            }
        }
    }
}
