using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    /// <summary>
    /// Constants for assembly or asset instance property or group name
    /// </summary>
    public static class InstancePropertiesConstants
    {
        /// <summary>
        /// Legacy property group name
        /// </summary>
        public const string SUMMARY_PROPERTY_GROUP_NAME = "Summary";

        /// <summary>
        /// Legacy property group name
        /// </summary>
        public const string PROJECT_PROPERTY_GROUP_NAME = "Project";

        /// <summary>
        /// Asset tag property group name
        /// </summary>
        public const string ASSETTAG_PROPERTY_GROUP_NAME = "AssetTag";

        /// <summary>
        /// Descriptor property group name
        /// </summary>
        public const string DESCRIPTOR_PROPERTY_GROUP_NAME = "Descriptor";

        /// <summary>
        /// Custom property group name
        /// </summary>
        public const string CUSTOM_PROPERTY_GROUP_NAME = "Custom";

        /// <summary>
        /// Sytem parameter, Formula value group name
        /// </summary>
        public const string PARAMETER_GROUP_NAME = "Parameter";

        /// <summary>
        /// Process group name
        /// </summary>
        public const string PROCESS_GROUP_NAME = "Process";

        /// <summary>
        /// Asset tag property name
        /// </summary>
        public const string ASSETTAG_PROPERTY_NAME = "Asset Tag";

        /// <summary>
        /// Asset tag extended property name
        /// </summary>
        public const string ASSETTAGEXT_PROPERTY_NAME = "Extended Asset Tag";

        /// <summary>
        /// Descriptor property name
        /// </summary>
        public const string DESCRIPTOR_PROPERTY_NAME = "Descriptor";

        /// <summary>
        /// Descriptor extended property name
        /// </summary>
        public const string DESCRIPTOREXT_PROPERTY_NAME = "DescriptorExt";

        /// <summary>
        /// Station property name
        /// </summary>
        public const string STATION_PROPERTY_NAME = "Station";

        /// <summary>
        /// IncludedInProcess property name
        /// </summary>
        public const string INCLUDED_IN_PROCESS_PROPERTY_NAME = "IncludedInProcess";

        /// <summary>
        /// Received descriptor value and will be replaced with popular format Descriptor value
        /// </summary>
        public const string DESCRIPTOR_PROPERTY_VALUE = "=<Factory_Descriptor>";

        /// <summary>
        /// Received descriptor value and will be replaced with popular format Descriptor Extension value
        /// </summary>
        public const string DESCRIPTOREXT_PROPERTY_VALUE = "=<Factory_Descriptor_Ext>";

        /// <summary>
        /// Custom is deliberately absent, so IsKnownGroupName returns false for the user-editable
        /// custom group.
        /// </summary>
        static List<string> knownGroupNames = new List<string>
        {
           SUMMARY_PROPERTY_GROUP_NAME,
           PROJECT_PROPERTY_GROUP_NAME,
           ASSETTAG_PROPERTY_GROUP_NAME,
           DESCRIPTOR_PROPERTY_GROUP_NAME,
           PARAMETER_GROUP_NAME,
           PROCESS_GROUP_NAME
        };

        /// <summary>
        /// Exact, case-sensitive match. "summary" is not treated as known.
        /// </summary>
        public static bool IsKnownGroupName(string groupName)
        {
            return knownGroupNames.Contains(groupName);
        }
    }
}
