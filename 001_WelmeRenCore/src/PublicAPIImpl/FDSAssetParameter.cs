using WelmeRen.FDSAPI.Currency;

namespace WelmeRen.Core.PublicAPIImpl
{
    /// <summary>   An asset parameter. </summary>
    ///
    /// <seealso cref="T:WelmeRen.FDSAPI.Currency.IFDSAssetParameter"/>

    public class FDSAssetParameter : IFDSAssetParameter
    {
        /// <summary>   Gets or sets the name. </summary>
        ///
        /// <value> The name. </value>

        public string Name { get; set; }

        /// <summary>   Gets or sets the value. </summary>
        ///
        /// <value> The value. </value>

        public string Value { get; set; }
    }
}
