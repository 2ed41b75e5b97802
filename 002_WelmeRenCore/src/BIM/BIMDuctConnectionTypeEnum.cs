namespace WelmeRen.Core.BIM
{
    /// <summary>
    /// An enumeration of supported duct connections types
    /// </summary>
    public enum BIMDuctConnectionTypeEnum
    {
        /// <summary>
        /// &lt;p&gt;A type that defines a banded duct connection &lt;/p&gt;
        /// </summary>
        kBandedDuctConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a clipped duct connection &lt;/p&gt;
        /// </summary>
        kClippedDuctConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a flanged duct connection &lt;/p&gt;
        /// </summary>
        kFlangeDuctConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a meastic duct connection &lt;/p&gt;
        /// </summary>
        kMasticDuctConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines an overcollard duct connection &lt;/p&gt;
        /// </summary>
        kOverCollarDuctConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a rawedge duct connection &lt;/p&gt;
        /// </summary>
        kRawEdgeDuctConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a slipdrive duct connection &lt;/p&gt;
        /// </summary>
        kSlipDriveDuctConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a slipjoint duct connection &lt;/p&gt;
        /// </summary>
        kSlipJointDuctConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a undefined duct connection &lt;/p&gt;
        /// </summary>
        kUndefinedDuctConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a vanstone duct connection &lt;/p&gt;
        /// </summary>
        kVanStoneDuctConnectionType
    }
}
