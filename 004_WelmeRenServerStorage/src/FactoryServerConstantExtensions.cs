/*
 * Turns a product version enum value into its property string by trimming a fixed-length prefix
 * from the enum name.
 */
using WelmeRen.Server.CoreData;

namespace WelmeRen.Server.Storage
{
    public static class FactoryServerConstantExtensions
    {
        public static string ToPropertyString(this FactoryServerProductVersion productVersion)
        {
            string fullString = productVersion.ToString();
            if (productVersion == FactoryServerProductVersion.None)
            {
                return fullString;
            }
            // Every value other than None loses its first two characters; None is returned
            // untrimmed.
            return fullString.Substring(2);
        }
    }
}
