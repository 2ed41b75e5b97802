// Stand-in for the CAD host's COM API (namespace Inventor): a document's parameters, kept in memory
// and evaluated through the document's UnitsOfMeasure.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Inventor
{
    public enum ParameterTypeEnum
    {
        kModelParameter = 1,
        kUserParameter = 2,
        kReferenceParameter = 3
    }

    /// <summary>Every parameter of a component definition, by 1-based position or by name.</summary>
    public class Parameters : NamedObjects<Parameter>
    {
        internal Parameters(Document document)
            : base(p => p.Name)
        {
            ModelParameters = new ModelParameters(this, document);
            UserParameters = new UserParameters(this, document);
            ReferenceParameters = new ReferenceParameters(this, document);
        }

        public ModelParameters ModelParameters { get; }

        public UserParameters UserParameters { get; }

        public ReferenceParameters ReferenceParameters { get; }
    }

    /// <summary>The parameters of one type; adding one also adds it to the whole collection.</summary>
    public abstract class TypedParameters : NamedObjects<Parameter>
    {
        private readonly Parameters m_all;
        private readonly Document m_document;
        private readonly ParameterTypeEnum m_type;

        internal TypedParameters(Parameters all, Document document, ParameterTypeEnum type)
            : base(p => p.Name)
        {
            m_all = all;
            m_document = document;
            m_type = type;
        }

        /// <summary>Throws ArgumentException when the name is taken or the expression is not valid in the units.</summary>
        public Parameter AddByExpression(string Name, string Expression, object UnitsSpecifier)
        {
            if (string.IsNullOrEmpty(Name))
                throw new ArgumentNullException(nameof(Name));
            string units = UnitsSpecifier is UnitsTypeEnum type ? m_document.UnitsOfMeasure.GetStringFromType(type) : (string)UnitsSpecifier;
            if (!m_document.UnitsOfMeasure.IsExpressionValid(Expression, units))
                throw new ArgumentException("The expression '" + Expression + "' is not valid in " + units + ".", nameof(Expression));
            var parameter = new Parameter(m_document, m_type, Name, Expression, units);
            m_all.AddItem(parameter);
            return AddItem(parameter);
        }
    }

    public class ModelParameters : TypedParameters
    {
        internal ModelParameters(Parameters all, Document document) : base(all, document, ParameterTypeEnum.kModelParameter) { }
    }

    public class UserParameters : TypedParameters
    {
        internal UserParameters(Parameters all, Document document) : base(all, document, ParameterTypeEnum.kUserParameter) { }
    }

    public class ReferenceParameters : TypedParameters
    {
        internal ReferenceParameters(Parameters all, Document document) : base(all, document, ParameterTypeEnum.kReferenceParameter) { }
    }

    public class Parameter
    {
        private readonly Document m_document;
        private string m_expression;

        internal Parameter(Document document, ParameterTypeEnum type, string name, string expression, string units)
        {
            m_document = document;
            ParameterType = type;
            Name = name;
            Units = units;
            m_expression = expression;
            ExpressionList = new ExpressionList();
            AttributeSets = new AttributeSets();
        }

        /// <summary>The document that holds the parameter.</summary>
        public object Parent => m_document;

        public string Name { get; set; }

        public ParameterTypeEnum ParameterType { get; }

        /// <summary>The units string, e.g. "mm", "deg", "ul", "Text" or "Boolean".</summary>
        public string Units { get; set; }

        /// <summary>Setting an expression that is not valid in the units throws ArgumentException.</summary>
        public string Expression
        {
            get
            {
                return m_expression;
            }

            set
            {
                string old = m_expression;
                m_expression = value;
                if (!m_document.UnitsOfMeasure.IsExpressionValid(value, Units))
                {
                    m_expression = old;
                    throw new ArgumentException("The expression '" + value + "' is not valid in " + Units + ".", nameof(value));
                }
            }
        }

        /// <summary>
        /// The evaluated expression: a double in database units (cm, rad), a string for Text, a bool
        /// for Boolean. Setting it writes the matching expression.
        /// </summary>
        public object Value
        {
            get
            {
                return m_document.UnitsOfMeasure.GetValueFromExpression(m_expression, Units);
            }

            set
            {
                if (string.Equals(Units, "Text", StringComparison.OrdinalIgnoreCase))
                    Expression = "\"" + value + "\"";
                else if (string.Equals(Units, "Boolean", StringComparison.OrdinalIgnoreCase))
                    Expression = Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? "True" : "False";
                else
                    Expression = m_document.UnitsOfMeasure.GetPreciseStringFromValue(Convert.ToDouble(value, CultureInfo.InvariantCulture), Units);
            }
        }

        public string Comment { get; set; } = string.Empty;

        public bool IsKey { get; set; }

        /// <summary>The values offered for this parameter; empty when it has none.</summary>
        public ExpressionList ExpressionList { get; }

        public AttributeSets AttributeSets { get; }
    }

    public class ExpressionList
    {
        private readonly List<string> m_expressions = new List<string>();

        internal ExpressionList()
        {
        }

        public int Count => m_expressions.Count;

        public string[] GetExpressionList() => m_expressions.ToArray();

        public void SetExpressionList(string[] Expressions)
        {
            m_expressions.Clear();
            if (Expressions != null)
                m_expressions.AddRange(Expressions);
        }
    }

    /// <summary>A read-only list of parameters, e.g. those an expression refers to.</summary>
    public class ParametersEnumerator : IEnumerable
    {
        private readonly List<Parameter> m_items;

        internal ParametersEnumerator(List<Parameter> items)
        {
            m_items = items;
        }

        public int Count => m_items.Count;

        public Parameter this[int Index] => m_items[Index - 1];

        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }
}
