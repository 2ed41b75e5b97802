/*
 * Product releases; None is 0 and each later member counts up by one, so V_2013 is 1.
 */
using System.Reflection;

namespace WelmeRen.Web.Storage.CaaS
{
    [Obfuscation]
    public enum CaasProductVersion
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
    }
}
