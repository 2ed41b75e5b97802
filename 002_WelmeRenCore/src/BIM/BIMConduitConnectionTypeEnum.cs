namespace WelmeRen.Core.BIM
{
    /// <summary>
    /// An enumeration of supported conduit connections types
    /// </summary>
    public enum BIMConduitConnectionTypeEnum
    {
        /// <summary>
        /// &lt;p&gt;A type that defines a compression conduit connection &lt;/p&gt;
        /// </summary>
        kCompressionConduitConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a glued conduit connection &lt;/p&gt;
        /// </summary>
        kGluedConduitConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a setscrew conduit connection &lt;/p&gt;
        /// </summary>
        kSetScrewConduitConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a threaded conduit connection &lt;/p&gt;
        /// </summary>
        kThreadedConduitConnectionType,
        /// <summary>
        /// &lt;p&gt;A type that defines a undefined conduit connection &lt;/p&gt;
        /// </summary>
        kUndefinedConduitConnectionType
    }
}
