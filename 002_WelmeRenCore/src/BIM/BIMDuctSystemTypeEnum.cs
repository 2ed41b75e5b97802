namespace WelmeRen.Core.BIM
{
    /// <summary>
    /// An enumeration of supported duct connections types
    /// </summary>
    public enum BIMDuctSystemTypeEnum
    {
        /// &lt;p&gt;A type that defines a Exhaust duct system&lt;/p&gt;
        kExhaustDuctSystemType,
        /// &lt;p&gt;A type that defines an other duct system&lt;/p&gt;
        kOtherDuctSystemType,
        /// &lt;p&gt;A type that defines a return duct system&lt;/p&gt;
        kReturnDuctSystemType,
        /// &lt;p&gt;A type that defines a supply duct system&lt;/p&gt;
        kSupplyDuctSystemType,
        /// &lt;p&gt;A type that defines a undefined duct system&lt;/p&gt;
        kUndefinedDuctSystemType
    }
}
