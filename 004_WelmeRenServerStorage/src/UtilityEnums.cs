namespace WelmeRen.Server.Storage
{
    public enum SearchParam
    {
        Query, 
        Collection,
        Language,
        MaxResults,
        Start,
        Id,
        Owner,
        ProductVersion,
        IncludeSubscription,
        Key,
        Unit
    }

    /// <summary>
    /// Member names are kept intact, so names used in URLs or persisted values stay stable.
    /// </summary>
    [System.Reflection.Obfuscation]
    public enum FactoryServerProductVersion
    {
        None = 0,
        V_2013,
        V_2014,
        V_2015,
        V_2015R2,
        V_2016,
        V_2017,
        V_2018,
        V_2019,
        V_2020,
        /// <summary>
        /// The product this build is (set by the core at start); the same value as V_2020, so its
        /// property string is "2020".
        /// </summary>
        InventorFactory2020 = V_2020
    }

    [System.Reflection.Obfuscation]
    public enum FactoryServerMeasureType
    {
        None = 0x00,
        Imperial = 0x01,
        Metric = 0x02,
        /// <summary>
        /// All is the bitwise union of 0x01 and 0x02, 0x03, so this enum is used as flags.
        /// </summary>
        All = Imperial | Metric,
        /// <summary>
        /// Files that belong to no unit system; the same value as None, so no unit is asked for.
        /// </summary>
        NotApplicable = None,
    }
}
