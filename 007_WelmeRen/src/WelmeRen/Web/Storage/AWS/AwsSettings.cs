/*
 * Maps a host environment, fixed at construction, to a host name and builds the service URLs on
 * that host.
 */
namespace WelmeRen.Web.Storage.AWS
{
    public class AwsSettings
    {
        /// <summary>
        /// These static fields are not readonly, so changing one changes the host for every
        /// instance.
        /// </summary>
        public static string AwsDevelopmentHost = "compdev.drawing-service.example";
        public static string AWSPreProductionHost = "comp.pre.drawing-service.example";
        public static string AwsProductionHost = "comp.drawing-service.example";

        private AutoCADWSHostEnv _currentEnvironment;
        public AwsSettings(AutoCADWSHostEnv currentEnvironment)
        {
            _currentEnvironment = currentEnvironment;
        }

        /// <summary>
        /// Any value outside the three named environments falls back to the development host.
        /// </summary>
        public string AutoCADWSHost
        {
            get
            {
                switch (_currentEnvironment)
                {
                    case AutoCADWSHostEnv.Development:
                        return AwsDevelopmentHost;
                    case AutoCADWSHostEnv.PreProduction:
                        return AWSPreProductionHost;
                    case AutoCADWSHostEnv.Production:
                        return AwsProductionHost;
                    default:
                        return AwsDevelopmentHost;
                }
            }
        }

        /// <summary>
        /// root folder compress url
        /// </summary>
        public string ShardDwgUrl
        {
            // The host is formatted into a plain http path ending in compress; OpenStateUrl uses
            // the same path ending in openState.
            get
            {
                return string.Format("http://{0}/main/wsServices/files/v1/folder/@root/compress", AutoCADWSHost);
            }
        }

        public string OpenStateUrl
        {
            get
            {
                return string.Format("http://{0}/main/wsServices/files/v1/folder/@root/openState", AutoCADWSHost);
            }
        }
    }
}
