/*
 * Holds one named asset parameter as a set of XML-serializable strings, with a copy constructor
 * and a helper that rewrites numeric values. Type, AllowCustomValue and VariantParameter are
 * marked XmlIgnore, so XmlSerializer neither writes nor reads them; a deserialized instance keeps
 * the constructor's defaults, which makes Type String.
 */
using WelmeRen.Core.Misc;
using WelmeRen.Core.Utilities;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelmeRen.Core.Data.FactoryDataModel
{
  public class AssetKeyParameter
  {
    public string Name { get; set; }
    public string Value { get; set; }
    public string FactoryName { get; set; }
    public string ParameterTips { get; set; }
    public string GroupName { get; set; }
    public string UnitsType { get; set; }
    public string Expression { get; set; }

    [XmlIgnore]
    public PropertyDataType Type { get; set; }
    public List<string> Values { get; set; }

    public string Comment { get; set; }

    [XmlIgnore]
    public bool AllowCustomValue { get; set; }

    [XmlIgnore]
    public bool VariantParameter { get; set; }

    public AssetKeyParameter()
    {
      Type = PropertyDataType.String;      
    }

    /// <summary>
    /// Values gets a new list, so adding to or removing from the copy's list leaves the source's
    /// list unchanged; the string elements themselves are shared, which is harmless because strings
    /// are immutable.
    /// </summary>
    public AssetKeyParameter(AssetKeyParameter other)
    {
      Name = other.Name;
      Value = other.Value;
      UnitsType = other.UnitsType;
      Expression = other.Expression;
      Type = other.Type;
      if (other.Values != null)
      {
        Values = new List<string>(other.Values);
      }
      VariantParameter = other.VariantParameter;
      Comment = other.Comment;
    }

    /// <summary>
    /// Takes object and returns without effect for null or for anything that is not an
    /// AssetKeyParameter.
    /// </summary>
    public static void FixDoubleStrings(object obj)
    {
      AssetKeyParameter param = obj as AssetKeyParameter;
      if (param == null)
      {
        return;
      }
      // The unit name is matched ordinally and case-sensitively against the three enum names; any
      // other UnitsType, including null, leaves Value untouched.
      if (string.Compare(param.UnitsType, WelmeRen.Core.Utilities.UnitsType.Length.ToString(), System.StringComparison.Ordinal) == 0 ||
          string.Compare(param.UnitsType, WelmeRen.Core.Utilities.UnitsType.Angluar.ToString(), System.StringComparison.Ordinal) == 0 ||
          string.Compare(param.UnitsType, WelmeRen.Core.Utilities.UnitsType.Unitless.ToString(), System.StringComparison.Ordinal) == 0)
      {
        param.Value = param.Value.ConvertDoubleStringToInvariantCulture();
      }
    }
  } 
}
