namespace WelmeRen.Core.BIM
{
    /// Specifies the loss method for duct connectors.
    public enum BIMDuctLossMethodEnum
    {
        /// &lt;p&gt;A type indicates no loss method.&lt;/p&gt;
        kNoneDuctLossMethodType,
        /// &lt;p&gt;A type indicates loss coefficient (K Factor) method.&lt;/p&gt;
        kCoefficientDuctLossMethodType,
        /// &lt;p&gt;A type indicates loss is defined per unit length.&lt;/p&gt;
        kSpecificLossDuctLossMethodType
    }
}
