namespace WelmeRen.Web.Storage.CaaS
{
    public enum CaasLinkType
    {
        /// <summary>
        /// Payloads available in the object or in the in it's child objects.
        /// </summary>
        Payloads,
        /// <summary>
        /// Link to the comment objects of an item.
        /// </summary>
        Comments,
    }
}
