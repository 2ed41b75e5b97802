using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.Serialization;

namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// Utility class for the add-in license. It reads/writes license data in the operating system's
    /// registry, and provides a method to judge whether the license is expired or not.
    /// </summary>
    internal class LicenseUtil
    {
        private const string CLSIDRegistryPath = @"SOFTWARE\Classes\CLSID";
        private const string InProcServerKeyName = "InprocServer32";
        private const string ImplementedCategoriesKeyName = "Implemented Categories";

        /// <summary>
        /// These names hold encrypted values under the add-in's Implemented Categories key, next to
        /// the license data.
        /// </summary>
        private const string FirstRunTimeKeyName = "{E0AE489A-72E0-476D-B0B2-188B1014A479}";
        private const string LastRunTimeKeyName = "{90233724-CA98-4F7C-8666-15A016530AA0}";
        private const string HasExpiredKeyName = "{5F9C337C-BC88-4886-96F4-0A4C2CC23FAA}";
        private const string LicenseDataKeyName = "{7068DC61-4F36-409E-8507-41391BE5C15F}";

        /// <summary>
        /// Gets the registry name that saves license information.
        /// </summary>
        private string RootRegistryKeyName { get; set; }

        /// <summary>
        /// Represents the key to encrypt/decrypt license information
        /// </summary>
        private static readonly SecureString encryptKey = GetEncryptKey();

        /// <summary>
        /// Gets the encryption key.
        /// </summary>
        /// <returns>The encryption key.</returns>
        private static SecureString GetEncryptKey()
        {
            SecureString key = new SecureString();
            foreach (char c in "ENCRYPTION_KEY_PLACEHOLDER")
            {
                key.AppendChar(c);
            }
            key.MakeReadOnly();
            return key;
        }

        /// <summary>
        /// The current time.
        /// </summary>
        private DateTime m_currentTime = DateTime.Now;
        /// <summary>
        /// The encrypt/decrypt object.
        /// </summary>
        private EncryptUtil m_encryptUtil = new EncryptUtil(encryptKey);

        /// <summary>
        /// Whether this license has expired.
        /// </summary>
        private bool m_hasExpired;

        /// <summary>
        /// Initializes a new instance of the LicenseUtil class with the specified registry name
        /// which saves license information.
        /// </summary>
        /// <param name="registryKeyName">The registry root key name to save license data.</param>
        internal LicenseUtil(string registryKeyName)
        {
            RootRegistryKeyName = registryKeyName;
        }

        /// <summary>
        /// Gets license information deserialized from the registry.
        /// </summary>
        /// <returns>License information instance.</returns>
        public LicenseInfo GetLicenseInfo()
        {
            return LicenseInfo.FromXml(ReadDataValue(LicenseDataKeyName));
        }

        /// <summary>
        /// Writes license information to the registry in xml form after serializing it.
        /// </summary>
        /// <param name="licenseInfo">License information instance.</param>
        public void WriteLicenseInfo(LicenseInfo licenseInfo)
        {
            string xml = licenseInfo.ToXml();
            WriteDataValue(LicenseDataKeyName, xml);
        }

        /// <summary>
        /// Whether or not the license is expired.
        /// </summary>
        /// <param name="timeoutDate">The time limit for license</param>
        /// <returns>True if license expired, false otherwise</returns>
        public bool IsExpired(DateTime timeoutDate)
        {
            // Result is determined last time.
            if (m_hasExpired)
            {
                return true;
            }

            // Reads whether license is expired or not from the registry.
            string savedHasExpired = ReadDataValue(HasExpiredKeyName);
            if (savedHasExpired != null)
            {
                // Analyze saved data.
                if (!bool.TryParse(savedHasExpired, out m_hasExpired))
                {
                    // Stored data is malformed.
                    m_hasExpired = true;
                }

                // Result is determined from history of user operation.
                if (m_hasExpired)
                {
                    return true;
                }
            }

            // Judges whether license is expired or not.
            m_hasExpired = (m_currentTime > timeoutDate);

            // There is no data about expiration.
            if (savedHasExpired == null)
            {
                // Create data of license judgment.
                CreateTimeoutData();
            }
            else
            {
                // Update data of license judgment.
                UpdateTimeoutData();
            }

            return m_hasExpired;
        }

        #region Operations with license check data

        /// <summary>
        /// Creates data of license judgment for the first time.
        /// </summary>
        private void CreateTimeoutData()
        {
            // Writes result of license judgment.
            WriteDataValue(HasExpiredKeyName, m_hasExpired);

            // Writes time of first run.
            WriteDataValue(FirstRunTimeKeyName, m_currentTime);

            // Writes time of most recent run.
            WriteDataValue(LastRunTimeKeyName, m_currentTime);
        }

        /// <summary>
        /// Updates data of license judgment after first run.
        /// </summary>
        private void UpdateTimeoutData()
        {
            // Detects if user modifies current time.
            if ((DateTime.Parse(ReadDataValue(LastRunTimeKeyName), CultureInfo.InvariantCulture) - m_currentTime)
                .TotalHours > 24)
            {
                // Regards as user tampering system time.
                m_hasExpired = true;
            }

            // Results have been determined.
            if (m_hasExpired)
            {
                // Updates result of license judgment.
                WriteDataValue(HasExpiredKeyName, m_hasExpired);
            }
            else
            {
                // Updates time of most recent run.
                WriteDataValue(LastRunTimeKeyName, m_currentTime);
            }
        }

        #endregion

        #region Read/Write data operations

        #region Read from registry

        /// <summary>
        /// Reads from registry under current user root key first.
        /// Otherwise, it reads from registry under local machine root key.
        /// </summary>
        /// <param name="dataKeyName">The registry key name holding the data.</param>
        /// <returns>The data saved in the registry</returns>
        private string ReadDataValue(string dataKeyName)
        {
            // Current-user values take precedence. The local-machine hive is only a fallback for
            // reading, because writes always go to the current user.
            string license = ReadDataValue(Registry.CurrentUser, dataKeyName);
            if (license == null)
            {
                license = ReadDataValue(Registry.LocalMachine, dataKeyName);
            }
            return license;
        }

        /// <summary>
        /// Read data value from registry.
        /// </summary>
        /// <param name="rootKey">The root key path for registry.</param>
        /// <param name="dataKeyName">The license data key name in registry.</param>
        /// <returns>The license data extracted from the registry.</returns>
        private string ReadDataValue(RegistryKey rootKey, string dataKeyName)
        {
            // Checks if OEM is registered via CLSID.
            using (RegistryKey licenseRegistryKey = rootKey.OpenSubKey(CLSIDRegistryPath))
            {
                if (licenseRegistryKey == null)
                {
                    return null;
                }

                // Opens descriptive information's root key.
                RegistryKey infoKey = licenseRegistryKey.OpenSubKey(
                    Path.Combine(RootRegistryKeyName, ImplementedCategoriesKeyName));
                if (infoKey == null)
                {
                    return null;
                }

                // Opens license information's key.
                using (infoKey)
                {
                    RegistryKey dataKey = infoKey.OpenSubKey(dataKeyName);
                    if (dataKey == null)
                    {
                        return null;
                    }

                    // Extract string value from license registry key.
                    using (dataKey)
                    {
                        // The value is stored as the key's default value, encrypted. It is null
                        // when the key exists without one.
                        string encrypted = (string)dataKey.GetValue(null);
                        return m_encryptUtil.Decrypt(encrypted);
                    }
                }
            }
        }
        #endregion

        #region Write data to registry

        /// <summary>
        /// Writes customized registry to write data.
        /// </summary>
        /// <param name="dataKeyName">Registry key name where the data is stored.</param>
        /// <param name="value">Data message.</param>
        private void WriteDataValue(string dataKeyName, bool value)
        {
            // The invariant culture writes "True" or "False", which bool.TryParse reads back.
            WriteDataValue(dataKeyName, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes customized registry to write data.
        /// </summary>
        /// <param name="dataKeyName">Registry key name where the data is stored.</param>
        /// <param name="value">Data message.</param>
        private void WriteDataValue(string dataKeyName, DateTime value)
        {
            // The invariant culture keeps the format parseable by the invariant-culture
            // DateTime.Parse in UpdateTimeoutData.
            WriteDataValue(dataKeyName, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes customized registry to write string type message.
        /// </summary>
        /// <param name="dataKeyName">Registry key name where the data is stored.</param>
        /// <param name="value">String message.</param>
        private void WriteDataValue(string dataKeyName, string value)
        {
            // Opens/creates CLSID key.
            using (RegistryKey clsidKey = Registry.CurrentUser.CreateSubKey(CLSIDRegistryPath))
            {
                // Opens/creates custom registry key of add-in function.
                RegistryKey customKey = clsidKey.CreateSubKey(RootRegistryKeyName);

                // Opens key of add-in's assembly.
                RegistryKey assemblyKey = customKey.OpenSubKey(InProcServerKeyName, true);

                // Creates key of customized add-in assembly.
                if (assemblyKey == null)
                {
                    assemblyKey = customKey.CreateSubKey(InProcServerKeyName);

                    // Sets default value of add-in assembly. 
                    assemblyKey.SetValue(null, "axfact.dll");
                }
                assemblyKey.Close();

                // Creates sub-key to store license's information.
                using (RegistryKey infoKey = customKey.CreateSubKey(ImplementedCategoriesKeyName))
                {
                    // Creates sub-key of data for license's information.
                    using (RegistryKey dataKey = infoKey.CreateSubKey(dataKeyName))
                    {
                        // Encrypts string message.
                        string encrypted = m_encryptUtil.Encrypt(value);

                        // Sets default value for data key storing license's information.
                        dataKey.SetValue(null, encrypted);
                    }
                }
            }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// The class to store the license data
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// Gets or sets the Company name.
        /// </summary>
        public string Company { get; set; }
        /// <summary>
        /// Gets or sets the Product name.
        /// </summary>
        public string Product { get; set; }
        /// <summary>
        /// Gets or sets the expiration date.
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        public LicenseInfo()
        {
            // DateTime.MinValue marks "no expiration"; AddinLicense.HasExpiration tests against
            // it.
            ExpirationDate = DateTime.MinValue;
        }

        public static LicenseInfo FromXml(string xml)
        {
            // Null or empty data means no license is stored, and the provider then treats it as
            // absent.
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            using (TextReader sr = new StringReader(xml))
            {
                XmlSerializer xsr = new XmlSerializer(typeof (LicenseInfo));
                try
                {
                    // DTDs and external resolution are turned off, so the decrypted text is parsed
                    // as plain XML only.
                    XmlReaderSettings readerSettings = new XmlReaderSettings
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null
                    };
                    using (XmlReader reader = XmlReader.Create(sr, readerSettings))
                    {
                        LicenseInfo licInfo = (LicenseInfo)xsr.Deserialize(reader);
                        return licInfo;
                    }
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }
        public string ToXml()
        {
            XmlSerializer xsr = new XmlSerializer(typeof (LicenseInfo));
            StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
            // The declaration is omitted so the stored string holds only the serialized element.
            XmlWriterSettings setting = new XmlWriterSettings {OmitXmlDeclaration = true};
            using (XmlWriter writer = XmlWriter.Create(sw, setting))
            {
                xsr.Serialize(writer, this);
                return sw.ToString();
            }
        }
    }
}
