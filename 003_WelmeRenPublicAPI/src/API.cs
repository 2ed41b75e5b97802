/*
 * Holds the shared v2 factory API instance, assignable only within this assembly.
 */
namespace WelmeRen.PublicAPI
{
    public static class API
    {
        public static Currency.v2.IFactoryAPI Instance {get; internal set;}
    }

}
