/*
 * Namespaces that metadata entries are grouped under: internal, custom or simulation.
 */
namespace WelmeRen.Web.Storage.CaaS
{
    public enum CaasMetadataNamespace
    {
        Internal,
        Custom,
        Simulation,
    }
}
