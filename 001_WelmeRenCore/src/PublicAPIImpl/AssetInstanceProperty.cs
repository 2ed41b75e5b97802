/*
 * Mutable IInstanceProperty record: Value stays a string, paired with a PropertyDataType tag, a
 * category and an edit flag.
 */
using WelmeRen.PublicAPI.Currency;

namespace WelmeRen.Core.PublicAPIImpl
{
    public class AssetInstanceProperty : IInstanceProperty
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string Value { get; set; }
        public PropertyDataType DataType { get; set; }
        public bool EditableByUser { get; set; }
    }
}
