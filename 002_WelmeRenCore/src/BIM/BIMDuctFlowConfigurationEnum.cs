namespace WelmeRen.Core.BIM
{
    /// <summary>
    /// An enumeration of supported duct flow configuration for a duct connector
    /// </summary>
    public enum BIMDuctFlowConfigurationEnum
    {
        /// <summary>
        /// &lt;p&gt;A type that indicates duct rate flow is calculated &lt;/p&gt;
        /// </summary>
        kCalculatedDuctFlowConfigurationType,
        /// <summary>
        /// &lt;p&gt;A type that indicates duct rate flow is preset &lt;/p&gt;
        /// </summary>
        kPresetDuctFlowConfigurationType,
        /// <summary>
        /// &lt;p&gt;A type that indicates duct rate flow is determined by duct system &lt;/p&gt;
        /// </summary>
        kSystemDuctFlowConfigurationType
    }
}
