namespace WelmeRen.Core.BIM
{
    /// &lt;p&gt;The loss method for pipe connectors&lt;/p&gt;
    public enum BIMPipeLossMethodEnum
    {
        /// &lt;p&gt;The pipe loss method should be none&lt;/p&gt;
        kNonePipeLossMethodType,
        /// &lt;p&gt;The pipe loss method should be K Coefficient&lt;/p&gt;
        kKCoefficientPipeLossMethodType,
        /// &lt;p&gt;The pipe loss method should be specific loss&lt;/p&gt;
        kSpecificLossPipeLossMethodType
    }
}
