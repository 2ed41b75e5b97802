namespace WelmeRen.Core.BIM
{
    /// <summary>
    /// An enumeration of supported shapes for duct and electrical connectors
    /// </summary>
    public enum BIMConnectorShapeEnum
    {
        /// <summary>
        /// &lt;p&gt;A type that specifies a circular shape for connectors&lt;/p&gt;
        /// </summary>
        kCircularShapeConnector,
        /// <summary>
        ///  &lt;p&gt; A type that specifies an oval shape for connectors &lt;/p&gt;
        /// </summary>
        kOvalShapeConnector,
        /// <summary>
        ///  &lt;p&gt; A type that specifies an rectangular shape for connectors &lt;/p&gt;
        /// </summary>
        kRectangularShapeConnector,
        /// <summary>
        ///  &lt;p&gt; A type that specifies an undefined shape for connectors &lt;/p&gt;
        /// </summary>
        kUndefinedShapeConnector
    }
}
