/*
 * Holds an ordered list of component id strings and round-trips it through XML with
 * SerializableUtil, written indented and with the xsi attribute setting.
 */
using System.Collections.Generic;
using WelmeRen.Utils;

namespace WelmeRen.Core.AssetService.Objects
{
    public class AssetIdPath
    {
        private List<string> m_idPath = new List<string>();

        /// <summary>
        /// List of Component ID strings that form this path
        /// </summary>
        public List<string> IdPath
        {
            get
            {
                return m_idPath;
            }
            // Assigning swaps in a different list, so a reference taken earlier from IdPath no
            // longer sees later changes.
            set
            {
                m_idPath = value;
            }
        }

        public string WriteToString()
        {
            return SerializableUtil.SerializeToString<AssetIdPath>(this, SerializableUtil.XmlSettings.XsiAttribute | SerializableUtil.XmlSettings.IsIndentedXml);
        }

        public static AssetIdPath ReadFromString(string xmlString)
        {
            return SerializableUtil.DeserializeFromString<AssetIdPath>(xmlString);
        }
    }
}
