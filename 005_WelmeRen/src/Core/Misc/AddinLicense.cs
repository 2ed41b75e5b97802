using System;
using System.ComponentModel;

namespace WelmeRen.Core.Misc
{
    public class AddinLicense : License
    {
        private LicenseInfo m_licenseInfo;
        internal AddinLicense(LicenseInfo licenseInfo, LicenseUtil licenseUtil)
        {
            m_licenseInfo = licenseInfo;
            m_licenseUtil = licenseUtil;
        }
        /// <summary>
        /// Whether or not this license has an expiration date.
        /// </summary>
        public bool HasExpiration
        {
            get
            {
                // The default DateTime.MinValue means the license was created without an expiry.
                return m_licenseInfo.ExpirationDate > DateTime.MinValue;
            }
        }
        /// <summary>
        /// Whether or not this license is expired.
        /// </summary>
        /// <returns>True if this license is expired, false otherwise.</returns>
        public bool IsExpired()
        {
            // The expiry check is skipped for licenses without an expiration date, so the registry
            // timeout data is never written for them.
            if (HasExpiration && m_licenseUtil.IsExpired(m_licenseInfo.ExpirationDate))
                return true;
            return false;
        }

        /// <summary>
        /// Gets the information saved in license.
        /// </summary>
        public LicenseInfo Info
        {
            get { return m_licenseInfo; }
        }

        /// <summary>
        /// Gets the license key granted to this component.
        /// </summary>
        public override string LicenseKey
        {
            get
            {
                // The key is the serialized license info, not a separate code.
                return m_licenseInfo.ToXml();
            }
        }
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            // No resources are held. This only stops finalization.
            GC.SuppressFinalize(this);
        }
        private LicenseUtil m_licenseUtil;
    }
}
