/*
 * Holds process-wide static settings; on first use, the static constructor takes the host
 * environment from EnvironmentSetting and sets the service id to RTM.
 */
namespace WelmeRen.Web.Storage.CaaS
{
    public class CaasSettings
    {
        static CaasSettings()
        {
            CaasHostEnv = EnvironmentSetting.CurrentCaasEnvironment;
            CaasServiceId = CaasServiceId.RTM;
        }

        public static CaasHostEnv CaasHostEnv { get; set; }
        public static CaasServiceId CaasServiceId { get; set; }
        public static SearchServiceHostEnv SearchServiceHostEnv { get; set; }
    }
}
