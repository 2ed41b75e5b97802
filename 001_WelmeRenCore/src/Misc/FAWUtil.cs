using System;
using System.Globalization;
using System.Windows;
using WelmeRen.Core.Main;

namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// FAW utilities.
    /// </summary>
    public static class FAWUtil
    {
        /// <summary>
        /// Builds the asset manager url from the configured host.
        /// </summary>
        public static Uri WebManagerUri
        {
            get
            {
                return new Uri(string.Format(CultureInfo.InvariantCulture, "http://{0}/",
                                             Web.Storage.CaaS.NitrogenService.AssetManagerHost));
            }
        }

        /// <summary>
        /// Opens the manager with the system's default handler for the URL.
        /// </summary>
        public static void Execute()
        {
            System.Diagnostics.Process.Start(WebManagerUri.ToString());
        }
    }
}
