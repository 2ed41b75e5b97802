namespace WelmeRen.Core.BIM
{
    /// &lt;p&gt; An enumerator of connector flow directions &lt;/p&gt;
    public enum BIMFlowDirectionEnum
    {
        /// &lt;p&gt;A type that specifies a connector flow direction whose fluid can flow in both directions&lt;/p&gt;
        kBiDirectionalFlowDirectionType,
        /// &lt;p&gt;A type that specifies a connector flow direction whose fluid can only flow in directions&lt;/p&gt;
        kInFlowDirectionType,
        /// &lt;p&gt;A type that specifies a connector flow direction whose fluid can only flow out directions&lt;/p&gt;
        kOutFlowDirectionType
    }
}
