using System;
using System.Linq;
using System.Reflection;

namespace WelmeRen.Web.Storage.Data
{
    public class StorageEnums
    {
        /// <summary>
        /// Enum names are written to XML as text, so renaming a member breaks parsing of existing
        /// files.
        /// </summary>
        [Obfuscation]
        public enum ClientVersion
        {
            /// <summary>
            /// Has value zero, so it is the default for an unset field and the fallback when
            /// parsing fails.
            /// </summary>
            Unknown = 0,//This is added to prevent error when parsing XML.
            FY11, // The server process defaults to lowest supported version.
            FY12,
            FY12_Beta2,
            FY12_RTM,
            FY13,
            FY13_Beta1, // Needed by Revit 2013 betas.
            FY13_RTM,	// Dropping support for all FY12 and FY13 releases. Supporting back to RTM.
            FY14,
            FY14_RTM,  // Dropping support for all FY12 and FY13 RTM releases.
            FY15,  // Revit update from FY14 to FY15
            FY15R2,  // Revit update from FY15 to FY15R2
            FY16,  // Revit update from FY15R2 to FY16
            FY17,  // Revit update from FY16 to FY17
            FY18,  // Revit update from FY17 to FY18
            FY19,  // Revit update from FY18 to FY19
            FY20   // Revit update from FY19 to FY20
        }

        [Serializable]
        [Obfuscation]
        public enum NitrogenEnvironment
        {
            /// <summary>
            /// Picks which back end the storage classes connect to.
            /// </summary>
            Dev,
            Staging,
            Production
        }
    }
}
