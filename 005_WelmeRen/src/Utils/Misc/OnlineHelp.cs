/*
 * Opens the online help page by handing the URL stored in the project resources to Process.Start.
 */
using System.Diagnostics;

namespace WelmeRen.Utils.Misc
{
    public static class OnlineHelp
    {
        public static string OnlineHelpUrl
        {
            get
            {
                return Properties.Resources.OnlineHelpPageURL;
            }
        }

        public static void Execute()
        {
            Process.Start(OnlineHelpUrl);
        }
    }
}
