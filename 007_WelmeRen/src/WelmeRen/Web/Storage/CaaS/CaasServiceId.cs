using System.Reflection;

namespace WelmeRen.Web.Storage.CaaS
{
    /// <summary>
    /// Designates the service id of the request.Beta and RTM are the only 2 available options.
    /// If Beta amd Customer parameter specified - will not return objects.
    /// </summary>
    [Obfuscation]
    public enum CaasServiceId
    {
        /// <summary>
        /// Valid service ids for a request.
        /// </summary>
        Beta,
        RTM,
    }
}
