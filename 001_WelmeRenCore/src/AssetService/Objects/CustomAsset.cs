/*
 * Holds two string dictionaries, parameters and properties, that are written to and read from an
 * XML string through SerializableUtil. Equals compares each dictionary using that dictionary
 * type's own Equals, and it does not override object.Equals.
 */
using System.Xml.Serialization;
using WelmeRen.Utils;

namespace WelmeRen.Core.AssetService.Objects
{
  public class CustomAsset
  {
    private SerializableStringDictionary m_parameters = new SerializableStringDictionary();
    private SerializableStringDictionary m_properties = new SerializableStringDictionary();

    [XmlElement]
    public SerializableStringDictionary Parameters
    {
      get { return m_parameters; }
      set { m_parameters = value; }
    }

    [XmlElement]
    public SerializableStringDictionary Properties
    {
      get { return m_properties; }
      set { m_properties = value; }
    }

    public string SaveToString()
    {
      return SerializableUtil.SerializeToString(this);
    }

    public static CustomAsset LoadFromString(string xmlString)
    {
      return SerializableUtil.DeserializeFromString<CustomAsset>(xmlString);
    }

    public bool Equals(CustomAsset otherAsset)
    {
      // otherAsset is dereferenced without a null check.
      if (!Parameters.Equals(otherAsset.Parameters))
      {
        return false;
      }

      if (!Properties.Equals(otherAsset.Properties))
      {
        return false;
      }

      return true;
    }
  }
}
