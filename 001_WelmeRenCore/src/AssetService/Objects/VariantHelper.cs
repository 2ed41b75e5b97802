/*
 * XML-serializable records of which variant is active per application type for a family.
 * ActiveVariant holds the family id and a list of ActiveVariantElement entries, and each entry is
 * a variant Guid tagged with an application type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    public class ActiveVariantElement
    {
        [XmlAttribute]
        public string ApplicationType { get; set; }

        [XmlText]
        public Guid VariantID { get; set; }

        /// <summary>
        /// Starts with a fresh Guid; when the element is read from XML, the element text overwrites
        /// it.
        /// </summary>
        public ActiveVariantElement()
        {
            VariantID = Guid.NewGuid();
        }

        public ActiveVariantElement(Guid guid, string appType)
        {
            VariantID = guid;
            ApplicationType = appType;
        }

        /// <summary>
        /// An overload, not an override of object.Equals, so == and default collection equality do
        /// not use it; ApplicationType is compared ordinally and case-sensitively.
        /// </summary>
        public bool Equals(ActiveVariantElement otherElement)
        {
            if (!VariantID.Equals(otherElement.VariantID))
                return false;

            if (!ApplicationType.Equals(otherElement.ApplicationType))
                return false;

            return true;
        }
    }

    public class ActiveVariant
    {
        [XmlAttribute]
        public Guid FamilyId { get; set; }

        private List<ActiveVariantElement> m_Elements = new List<ActiveVariantElement>();

        public ActiveVariant()
        {
        }

        public ActiveVariant(Guid guid)
        {
            FamilyId = guid;
        }

        /// <summary>
        /// XmlElement writes each entry as a VariantElement child directly, with no wrapping
        /// element.
        /// </summary>
        [XmlElement("VariantElement")]
        public List<ActiveVariantElement> Elements
        {
            get
            {
                return m_Elements;
            }
            set
            {
                m_Elements = value;
            }
        }

        /// <summary>
        /// Elements are compared pairwise by index, so [A, B] and [B, A] are unequal even for the
        /// same family.
        /// </summary>
        public bool Equals(ActiveVariant otherVariant)
        {
            if (!FamilyId.Equals(otherVariant.FamilyId))
                return false;

            if (Elements.Count != otherVariant.Elements.Count)
                return false;

            for (int i = 0; i < Elements.Count; i++)
            {
                ActiveVariantElement variantElementModel = Elements[i];
                ActiveVariantElement variantElementToCompare = otherVariant.Elements[i];

                if (!variantElementModel.Equals(variantElementToCompare))
                    return false;
            }

            return true;
        }
    }
}
