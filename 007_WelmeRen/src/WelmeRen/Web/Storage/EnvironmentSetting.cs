using WelmeRen.Web.Storage.AWS;
using WelmeRen.Web.Storage.CaaS;
using static WelmeRen.Web.Storage.Data.StorageEnums;

namespace WelmeRen.Web.Storage
{
    /// <summary>
    /// The environments the storage, drawing and content services start in; NitrogenService, AwsService and
    /// CaasSettings read them once, when first used.
    /// </summary>
    public static class EnvironmentSetting
    {
        static EnvironmentSetting()
        {
            CurrentNitrogenEnvironment = NitrogenEnvironment.Production;
            CurrentAWSEnvironment = AutoCADWSHostEnv.Production;
            CurrentCaasEnvironment = CaasHostEnv.Production;
        }

        public static NitrogenEnvironment CurrentNitrogenEnvironment { get; set; }

        public static AutoCADWSHostEnv CurrentAWSEnvironment { get; set; }

        public static CaasHostEnv CurrentCaasEnvironment { get; set; }
    }
}
