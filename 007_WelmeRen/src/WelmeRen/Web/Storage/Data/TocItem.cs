/*
 * Defines the common data for a table-of-contents entry that XmlSerializer can read and write. The
 * name, display name and full path are stored as XML attributes. Flags itself is not serialized;
 * it is carried through the integer "flags" attribute instead. SubscriptionOnly reads and writes a
 * single bit of Flags, and CopyTo lets subclasses copy these shared values onto another entry.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace WelmeRen.Web.Storage.Data
{
    public abstract class TOCItem
    {
        protected TOCItem()
        {
        }

        protected TOCItem(string name)
        {
            this.Name = name;
        }

        [XmlIgnore]
        public TOCFlags Flags
        {
            get;
            set;
        }

        /// <summary>
        /// The getter and setter just cast between int and TOCFlags, so any integer survives a
        /// round trip, including bits with no named enum member. Because of DefaultValue(0), the
        /// serializer leaves the attribute out when no flag is set.
        /// </summary>
        [XmlAttribute("flags")]
        [DefaultValue(0)]
        public int NumericFlags
        {
            get
            {
                return (int)Flags;
            }
            set
            {
                Flags = (TOCFlags)value;
            }
        }

        [XmlIgnore]
        public bool SubscriptionOnly
        {
            get { return Flags.HasFlag(TOCFlags.SubscriptionOnly); }
            set
            {
                // True ORs in the bit and false masks it out, so other flags are left as they
                // were; for example, setting false on Flags with this bit plus one more keeps the
                // other bit.
                if (value)
                {
                    Flags |= TOCFlags.SubscriptionOnly;
                }
                else
                {
                    Flags &= ~TOCFlags.SubscriptionOnly;
                }
            }
        }

        [XmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        [XmlAttribute("displayName")]
        public string DisplayName
        {
            get;
            set;
        }

        [XmlAttribute("fullPath")]
        public string FullPath
        {
            get;
            set;
        }

        /// <summary>
        /// Only these four base values are copied, with Flags copied as a whole rather than bit by
        /// bit; a subclass must copy its own fields separately.
        /// </summary>
        protected void CopyTo(TOCItem toItem)
        {
            toItem.Name = this.Name;
            toItem.Flags = this.Flags;
            toItem.DisplayName = this.DisplayName;
            toItem.FullPath = this.FullPath;
        }
    }
}
