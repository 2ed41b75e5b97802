namespace WelmeRen.Web.Storage.CaaS
{
    /// <summary>
    /// Controls whether a metadata entry is shown to customers.
    /// </summary>
    public enum CaasMetadataAvailabilityType
    {
        /// <summary>
        /// Intended for internal use only. This metadata will not be visible to customers.
        /// </summary>
        Internal,

        /// <summary>
        /// Intended for customer use. This metadata will be visible to the customers.
        /// </summary>
        Customer,
    }
}
