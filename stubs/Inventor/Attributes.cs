// Stand-in for the CAD host's COM API (namespace Inventor): named attribute sets attached to a
// document, its parameters and its occurrences, kept in memory, and the search over them.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Inventor
{
    public enum ValueTypeEnum
    {
        kIntegerType = 1,
        kStringType = 2
    }

    public class AttributeSets : NamedObjects<AttributeSet>
    {
        internal AttributeSets()
            : base(s => s.Name)
        {
        }

        /// <summary>Throws ArgumentException when a set of that name exists already.</summary>
        public AttributeSet Add(string AttributeSetName, bool CopyWithOwner = false)
        {
            return AddItem(new AttributeSet(AttributeSetName));
        }
    }

    /// <summary>A named set of attributes; enumerating it gives its attributes.</summary>
    public class AttributeSet : NamedObjects<Attribute>
    {
        internal AttributeSet(string name)
            : base(a => a.Name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>Throws ArgumentException when an attribute of that name exists already.</summary>
        public Attribute Add(string AttributeName, ValueTypeEnum ValueType, object Value)
        {
            return AddItem(new Attribute(AttributeName, ValueType, Value));
        }
    }

    public class Attribute
    {
        internal Attribute(string name, ValueTypeEnum valueType, object value)
        {
            Name = name;
            ValueType = valueType;
            Value = value;
        }

        public string Name { get; }

        public ValueTypeEnum ValueType { get; }

        public object Value { get; set; }
    }

    public class AttributeManager
    {
        private readonly Document m_document;

        internal AttributeManager(Document document)
        {
            m_document = document;
        }

        /// <summary>
        /// The document, parameters and occurrences that carry an attribute set and attribute of
        /// these names ("*" or null matches any) whose value equals AttributeValue (null matches any;
        /// values compare as invariant strings, so 1 matches "1").
        /// </summary>
        public ObjectCollection FindObjects(string AttributeSetName = "*", string AttributeName = "*", object AttributeValue = null)
        {
            var found = new ObjectCollection();
            var owners = new List<KeyValuePair<object, AttributeSets>> { new KeyValuePair<object, AttributeSets>(m_document, m_document.AttributeSets) };
            if (m_document.Definition != null)
            {
                foreach (Parameter parameter in m_document.Definition.Parameters)
                    owners.Add(new KeyValuePair<object, AttributeSets>(parameter, parameter.AttributeSets));
                if (m_document.Definition is AssemblyComponentDefinition assembly)
                {
                    foreach (ComponentOccurrence occurrence in assembly.Occurrences)
                        owners.Add(new KeyValuePair<object, AttributeSets>(occurrence, occurrence.AttributeSets));
                }
            }
            foreach (KeyValuePair<object, AttributeSets> owner in owners)
            {
                if (Carries(owner.Value, AttributeSetName, AttributeName, AttributeValue))
                    found.Add(owner.Key);
            }
            return found;
        }

        private static bool Carries(AttributeSets sets, string setName, string attributeName, object value)
        {
            foreach (AttributeSet set in sets)
            {
                if (!Matches(set.Name, setName))
                    continue;
                foreach (Attribute attribute in set)
                {
                    if (Matches(attribute.Name, attributeName) &&
                        (value == null || string.Equals(Convert.ToString(attribute.Value, CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture), StringComparison.Ordinal)))
                        return true;
                }
            }
            return false;
        }

        private static bool Matches(string name, string pattern) => pattern == null || pattern == "*" || pattern == name;
    }
}
