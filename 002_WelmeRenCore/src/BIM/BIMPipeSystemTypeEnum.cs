namespace WelmeRen.Core.BIM
{
    /// An enumeration for pipe system classification for pipe connectors
    public enum BIMPipeSystemTypeEnum
    {
        /// &lt;p&gt;The pipe system classification is Domestic Cold Water&lt;/p&gt;
        kDomesticColdWaterPipeSystemType,
        /// &lt;p&gt;The pipe system classification is Domestic Hot Water&lt;/p&gt;
        kDomesticHotWaterPipeSystemType,
        /// &lt;p&gt;The pipe system classification is Fire Protection - Dry&lt;/p&gt;
        kFireProtectionDryPipeSystemType,
        /// &lt;p&gt;The pipe system classification is Fire Protection - Other&lt;/p&gt;
        kFireProtectionOtherPipeSystemType,
        /// &lt;p&gt;The pipe system classification is Fire Protection - Pre-Action&lt;/p&gt;
        kFireProtectionPreActionPipeSystemType,
        /// &lt;p&gt;The pipe system classification is Fire Protection - Wet&lt;/p&gt;
        kFireProtectionWetPipeSystemType,
        /// &lt;p&gt;The pipe system classification is Hydronic Return&lt;/p&gt;
        kHydroPonicReturnPipeSystemType,
        /// &lt;p&gt;The pipe system classification is Hydronic Supply&lt;/p&gt;
        kHydroPonicSupplyPipeSystemType,
        /// &lt;p&gt;The pipe system classification is Other&lt;/p&gt;
        kOtherPipeSystemType,
        /// &lt;p&gt;The pipe system classification is Sanitary&lt;/p&gt;
        kSanitaryPipeSystemType,
        /// &lt;p&gt;The pipe system classification is Undefined&lt;/p&gt;
        kUndefinedPipeSystemType
    }
}
