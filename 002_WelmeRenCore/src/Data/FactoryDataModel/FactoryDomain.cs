/*
 * Base type for a named factory domain with its own property list; XmlInclude lets the serializer
 * read and write the layout, process and MFA subclasses wherever a FactoryDomain is expected.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    [System.Serializable]
    [XmlInclude(typeof(FactoryLayoutModel))]
    [XmlInclude(typeof(FactoryProcessModel))]
    [XmlInclude(typeof(FactoryMFAModel))]
    public class FactoryDomain
    {
        public string Name { get; set; }

        public List<Property> DomainProperties { get; set; }

        public virtual FactoryDomain Clone()
        {
            return null;
        }

        public virtual void DeleteEntity(string entityId)
        {
        }
    }
}
