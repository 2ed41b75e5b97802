using System;
using System.ComponentModel;

namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// License provider for the add-in. It persists license data in the registry under a key
    /// which depends on the concrete provider. It corresponds to the LicenseUtil class.
    /// </summary>
    public abstract class FactoryLicenseProvider : LicenseProvider
    {
        protected DateTime? LicenseExpirationDate;
        protected string LicensedCompany = "Autodesk, Inc.";
        protected string LicensedProduct = "WelmeRen Design Suite";
        protected bool AutoLicense;

        protected abstract string LicenseRootRegistryKey { get; }

        public sealed override License GetLicense(LicenseContext context, Type type, object instance,
            bool allowExceptions)
        {
            // A new LicenseUtil per call means its cached expiry result and its captured time are
            // fresh on each request.
            LicenseUtil licenseUtil = new LicenseUtil(LicenseRootRegistryKey);
            // Reads license information from persisted registry data
            LicenseInfo info = licenseUtil.GetLicenseInfo();

            // License information is found in the persisted data,
            // uses it to judge whether the license is valid.
            if (info != null)
            {
                // Checks whether the license information valid or not
                if (LicenseInfoIsValid(info))
                {
                    return new AddinLicense(info, licenseUtil);
                }
                // Without exceptions allowed, null signals that no license was granted.
                if (allowExceptions)
                {
                    throw new LicenseException(type);
                }
                return null;
            }
            // With no stored data, an auto-license is written to the registry, so later calls find
            // and validate it.
            if (AutoLicense)
            {
                info = new LicenseInfo { Company = LicensedCompany, Product = LicensedProduct };
                // With no expiration date set, the info keeps DateTime.MinValue and never expires.
                if (LicenseExpirationDate.HasValue)
                {
                    info.ExpirationDate = LicenseExpirationDate.Value;
                }
                licenseUtil.WriteLicenseInfo(info);
                return new AddinLicense(info, licenseUtil);
            }
            if (allowExceptions)
            {
                throw new LicenseException(type);
            }
            return null;
        }
        private bool LicenseInfoIsValid(LicenseInfo licenseInfo)
        {
            // Both values must match exactly and case-sensitively the provider's configured
            // strings.
            if (licenseInfo == null || licenseInfo.Company != LicensedCompany ||
                licenseInfo.Product != LicensedProduct)
            {
                return false;
            }
            return true;
        }
    }
}
