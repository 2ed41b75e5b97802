/*
 * Holds process-wide settings for the Nitrogen service: the current environment, the proxy choice,
 * host names per environment and a cache of NitrogenIO objects keyed by service id. Host names
 * come from a table with one entry per environment, which is read and replaced for whichever
 * environment is current. Changing the environment empties the IO cache, so GetIO builds new
 * objects bound to the new environment. The static constructor raises the connection limit for the
 * current server host when the type first loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using WelmeRen.Utils;
using WelmeRen.Web.Storage.Data;
using static WelmeRen.Web.Storage.Data.StorageEnums;
using ConsumerHelpers;
using ConsumerHelpers.Identity;
using WelmeRen.Web.Storage.Log;

using ConsumerHelpers.Storage.Response.XML;

namespace WelmeRen.Web.Storage.CaaS
{
    public static class NitrogenService
    {
        private static Dictionary<string, NitrogenIO> _ios = new Dictionary<string, NitrogenIO>();
        private static bool _disableAutoProxyDetection;

        /// <summary>
        /// Captured when the type loads; clearing DisableAutoProxyDetection restores this captured
        /// proxy, not one set elsewhere since.
        /// </summary>
        private static IWebProxy _defaultWebProxy = WebRequest.DefaultWebProxy;

        private static NitrogenEnvironment _currentEnvironment = EnvironmentSetting.CurrentNitrogenEnvironment;

        private static object g_monitorObj = new object();

        /// <summary>
        /// One entry per environment, holding the server host and then the asset manager host. The
        /// array is readonly, but SetHosts replaces its entries.
        /// </summary>
        private static readonly Tuple<NitrogenEnvironment, string, string>[] EnvironmentSettings =
        {
            Tuple.Create(NitrogenEnvironment.Production, "api.vendor.example", "warehouse.vendor.example"),
            Tuple.Create(NitrogenEnvironment.Staging, "api-staging.vendor.example", "warehouse-staging.vendor.example"),
            Tuple.Create(NitrogenEnvironment.Dev, "api-dev.vendor.example", "warehouse-dev.vendor.example"),
        };

        /// <summary>
        /// Field initializers run before this body, so the environment and the host table are ready
        /// when InitInternetEnvironment reads them.
        /// </summary>
        static NitrogenService()
        {
            InitInternetEnvironment();
        }

        public static NitrogenEnvironment CurrentEnvironment
        {
            get
            {
                return _currentEnvironment;
            }
            set
            {
                if (_currentEnvironment == value)
                {
                    return;
                }

                _currentEnvironment = value;
                // Dropping cached IO objects forces new ones bound to the new environment; this
                // clear is taken under g_monitorObj.
                lock (g_monitorObj)
                {
                    _ios.Clear();
                }
            }
        }

        public static bool DisableAutoProxyDetection
        {
            get { return _disableAutoProxyDetection; }
            set
            {
                _disableAutoProxyDetection = value;
                // WebRequest.DefaultWebProxy is process-wide, so true makes every later request
                // that uses the default go without a proxy.
                WebRequest.DefaultWebProxy = _disableAutoProxyDetection ? null : _defaultWebProxy;
            }
        }

        public static NitrogenIO DefaultIO
        {
            get
            {
                return GetIO("digitalfactory");
            }
        }

        /// <summary>
        /// Checks and creates under the lock, which stops two threads both creating an IO for the
        /// same id.
        /// </summary>
        private static NitrogenIO GetIO(string serviceId)
        {
            lock (g_monitorObj)
            {
                NitrogenIO io;
                if (!_ios.TryGetValue(serviceId, out io))
                {
                    io = new NitrogenIO(
                        CurrentEnvironment,
                        serviceId);
                    _ios[serviceId] = io;
                }

                return io;
            }
        }



        /// <summary>
        /// Single throws InvalidOperationException if the current environment has no entry in the
        /// table, or more than one.
        /// </summary>
        public static string CurrentServerHost
        {
            get
            {
                return EnvironmentSettings.Single(env => env.Item1 == CurrentEnvironment).Item2;
            }
            // Sets the host of the current environment (e.g. a local server standing in for it).
            set { SetHosts(value, AssetManagerHost); }
        }

        public static string AssetManagerHost
        {
            get
            {
                return EnvironmentSettings.Single(env => env.Item1 == CurrentEnvironment).Item3;
            }
            set { SetHosts(CurrentServerHost, value); }
        }

        /// <summary>
        /// Replaces the current environment's tuple as a whole; each host setter passes the other
        /// host's present value, so only one host changes. FindIndex gives -1 when no entry
        /// matches, and the assignment then throws IndexOutOfRangeException.
        /// </summary>
        private static void SetHosts(string serverHost, string assetManagerHost)
        {
            int index = Array.FindIndex(EnvironmentSettings, env => env.Item1 == CurrentEnvironment);
            EnvironmentSettings[index] = Tuple.Create(CurrentEnvironment, serverHost, assetManagerHost);
        }

        private static string GetHttpBaseUrl()
        {
            return "http://" + CurrentServerHost;
        }

        private static void InitInternetEnvironment()
        {
            // Hack on Http settings to resolve HttpWebRequest Timeout issue
            var webCli = new Uri(GetHttpBaseUrl());
            // Runs once, for the host that is current when the type loads; hosts or environments
            // set later do not get this limit.
            ServicePointManager.FindServicePoint(webCli).ConnectionLimit = 10;
        }
    }
}
