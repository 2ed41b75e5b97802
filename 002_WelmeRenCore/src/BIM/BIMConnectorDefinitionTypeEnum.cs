namespace WelmeRen.Core.BIM
{
    /// <summary>
    /// An enumeration of all supported connector definition types.
    /// </summary>
    public enum BIMConnectorDefinitionTypeEnum
    {
        /// <summary>
        /// &lt;p&gt;A type that defines a cable tray connector definition &lt;/p&gt;
        /// </summary>
        kBIMCableTrayConnectorType,
        /// &lt;p&gt;A type that defines a conduit connector definition &lt;/p&gt;
        kBIMConduitConnectorType,
        /// &lt;p&gt;A type that defines a duct connector definition &lt;/p&gt;
        kBIMDuctConnectorType,
        /// &lt;p&gt;A type that defines a electrical connector definition &lt;/p&gt;
        kBIMElectricalConnectorType,
        /// &lt;p&gt;A type that defines a pipe connector definition &lt;/p&gt;
        kBIMPipeConnectorType
    }
}
