/*
 * Holds a factory model as a list of domains, copies it domain by domain, and finds the layout,
 * process and MFA domains by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Utils;


namespace WelmeRen.Core.Data.FactoryDataModel
{
    [Serializable]
    public class FactoryModel
    {
        public List<FactoryDomain> Domains { get; set; }
       
        public FactoryModel()
        {
            Domains = new List<FactoryDomain>();
        }

        public FactoryModel(FactoryModel other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Each domain is copied through its virtual Clone, so a plain FactoryDomain, whose
            // Clone returns null, becomes a null entry in the copy.
            Domains = other.Domains == null ? null : other.Domains.Select(n => n.Clone()).ToList();
        }

        [XmlIgnore]
        public FactoryDomain LayoutDomain { get { return GetDomainByTypeName("Layout"); } }

        [XmlIgnore]
        public FactoryDomain ProcessDomain { get { return GetDomainByTypeName("Process"); } }

        [XmlIgnore]
        public FactoryDomain MFADomain { get { return GetDomainByTypeName("MFA"); } }

        #region private Methods
        private FactoryDomain GetDomainByTypeName(string domainTypeName)
        {
           // Returns the first domain whose Name matches, or null if none does; "Layout" matches
           // FactoryLayoutModel.DOMAIN_NAME. A null Domains list throws, as does a null entry
           // reached before a match.
           return Domains.FirstOrDefault(dom => dom.Name == domainTypeName);
        }
        #endregion // private Methods

    }
}
