using WelmeRen.Core.Data.FactoryDataModel;

namespace WelmeRen.Core.Data.Interfaces
{
    /// <summary>
    /// A string value converter to support unit converters.
    /// </summary>
    public interface IStringValueConverter
    {
        /// <summary>
        /// Convert between stored string value of native CAD instance and unit display string value.
        /// </summary>
        /// <param name="nativeObject">The native CAD instance entity</param>
        /// <param name="stringValue">The property value in string format</param>
        /// <param name="unitsType">The connversion unit type</param>
        /// <param name="dataModelToDocument">A boolean value, true to convert stored string to display string, false to display string to convert stored string</param>
        /// <returns>Converted string value</returns>
        string ValueAsString(object nativeObject, string stringValue, string unitsType, bool dataModelToDocument, bool includeUnits);
    }
}
