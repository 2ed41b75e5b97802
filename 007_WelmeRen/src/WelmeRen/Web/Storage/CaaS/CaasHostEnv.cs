/*
 * Two host environments, development and production, with values 0 and 1.
 */
using System.Reflection;

namespace WelmeRen.Web.Storage.CaaS
{
    [Obfuscation]
    public enum CaasHostEnv
    {
        Development,
        
        Production,
    }
}
