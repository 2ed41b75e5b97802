/*
 * Search service host environments: Development is 0 and Production is 1.
 */
namespace WelmeRen.Web.Storage.CaaS
{
    public enum SearchServiceHostEnv
    {
        Development = 0,
        
        Production = 1,
    }
}
