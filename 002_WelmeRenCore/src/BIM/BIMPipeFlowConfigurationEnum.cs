namespace WelmeRen.Core.BIM
{
    /// <summary>
    /// An enumerator of pipe flow configurations for a pipe connector
    /// </summary>
    public enum BIMPipeFlowConfigurationEnum
    {
        /// &lt;p&gt;A type that indicates pipe flow is calculated &lt;/p&gt;
        kCalculatedFlowConfigurationType,
        /// &lt;p&gt;A type that indicates pipe flow is preset &lt;/p&gt;
        kPresetFlowConfigurationType,
        /// &lt;p&gt;A type that indicates pipe flow is determined by pipe system &lt;/p&gt;
        kSystemFlowConfigurationType,
        /// &lt;p&gt;A type that indicates pipe flow is calculated by fixture units &lt;/p&gt;
        kFixtureUnitsFlowConfigurationType
    }
}
