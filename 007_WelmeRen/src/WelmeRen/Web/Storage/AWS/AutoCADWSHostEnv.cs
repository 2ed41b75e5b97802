/*
 * Host environments with fixed values 0 to 2; AwsSettings maps each one to a host.
 */
using System.Reflection;

namespace WelmeRen.Web.Storage.AWS
{
    [Obfuscation]
    public enum AutoCADWSHostEnv
    {
        Development = 0,
        PreProduction = 1,
        Production = 2,
    }
}
