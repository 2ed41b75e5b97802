/*
 * Picks the registry key under which the inherited license check reads and writes its data:
 * FactoryLicenseProvider.GetLicense passes this name to LicenseUtil, which nests it under the
 * CLSID path.
 */
namespace WelmeRen.Core.Misc
{
    public class AddinLicenseProvider : FactoryLicenseProvider
    {
        #region Registry Names

        private const string SlaterLabs_RootRegistryKeyName = "{B212C827-20DC-41CE-899D-4D4C2EEFECC8}";
        private const string SlaterBeta1_RootRegistryKeyName = "{6F145436-9B7A-427F-8AD0-884E4B1E0289}";
        private const string SlaterRTM_RootRegistryKeyName = "{A56697C1-E9A8-4989-83E0-6D1EFF5C088A}";
        
        private const string EastmanPreRelease_RootRegistryKeyName = "{7961BB9E-92C9-4490-BA3A-D8823201ED80}";
        private const string EastmanBeta1_RootRegistryKeyName = "{5BD6C129-DFE0-4DA8-B42C-DF8D71595BAE}";
        private const string EastmanRTM_RootRegistryKeyName = "{2AC5839C-AD07-4F57-8AD8-1D6F35D1E41C}";

        private const string FordPreRelease_RootRegistryKeyName = "{63918427-67AD-4E54-BD81-24D5414D22F1}";

        #endregion

        /// <summary>
        /// Returning another name makes license lookups start from a different key, so data saved
        /// under the previous one is no longer read.
        /// </summary>
        protected override string LicenseRootRegistryKey
        {
            get
            {
                return FordPreRelease_RootRegistryKeyName;
            }
        }
    }
}
