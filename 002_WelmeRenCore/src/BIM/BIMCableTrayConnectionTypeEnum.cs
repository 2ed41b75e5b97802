namespace WelmeRen.Core.BIM
{
    /// <summary>
    /// An enumeration of supported cable tray connections types
    /// </summary>
    public enum BIMCableTrayConnectionTypeEnum
    {
        /// <summary>
        /// &lt;p&gt;A type that defines a electrically bonded cable tray connection &lt;/p&gt;
        /// </summary>
        kElectricallyBondedConnectionType,
        /// &lt;p&gt;A type that defines a undefined cable tray connection &lt;/p&gt;
        kUndefinedConnectionType
    }
}
