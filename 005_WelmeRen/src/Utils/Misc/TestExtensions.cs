using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace WelmeRen.Utils.Misc
{
    /// <summary>
    /// Value comparisons of objects and of named properties.
    /// </summary>
    public static class TestExtensions
    {
        /// <summary>
        /// Whether the two objects hold equal values in every named public property. Values are
        /// compared with ObjectsAreEqual. A name the object's type lacks throws ArgumentException.
        /// </summary>
        public static bool ObjectPropertiesEqual(this object obj, object other, string[] propertyNames)
        {
            if (obj == null || other == null)
            {
                return obj == other;
            }
            foreach (string name in propertyNames)
            {
                PropertyInfo property = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                PropertyInfo otherProperty = other.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || otherProperty == null)
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "No public property '{0}' to compare.", name), nameof(propertyNames));
                }
                if (!property.GetValue(obj, null).ObjectsAreEqual(otherProperty.GetValue(other, null)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null equals only null; collections (but strings) are equal item by item; other values by Equals.
        /// </summary>
        public static bool ObjectsAreEqual(this object obj, object other)
        {
            if (obj == null || other == null)
            {
                return obj == other;
            }
            if (!(obj is string) && obj is IEnumerable items && other is IEnumerable otherItems)
            {
                IEnumerator e1 = items.GetEnumerator();
                IEnumerator e2 = otherItems.GetEnumerator();
                while (true)
                {
                    bool has1 = e1.MoveNext();
                    if (has1 != e2.MoveNext())
                    {
                        return false;
                    }
                    if (!has1)
                    {
                        return true;
                    }
                    if (!e1.Current.ObjectsAreEqual(e2.Current))
                    {
                        return false;
                    }
                }
            }
            return obj.Equals(other);
        }
    }
}
