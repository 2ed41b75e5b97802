/*
 * Holds the layer settings as one lazily created shared instance persisted as XML: a default layer
 * file, an automatic-layering flag and a custom colour with its flag. The first read of
 * CurrentSettings loads the per-user app-data file, falling back to a common file and then to
 * defaults. UpdateLayerSettings copies new values into the shared instance and rewrites the
 * per-user file only when they differ, and it raises no event.
 */
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using System;
using System.IO;
using System.Windows.Media;
using System.Xml.Serialization;

namespace WelmeRen.Core.Settings
{
    [Serializable]
    [XmlRoot("LayerSettings")]
    public sealed class LayerSettings
    {
        #region Constants
        /// <summary>
        /// Default File Name for the layer settings file
        /// </summary>
        private const string FactoryLayerSettingFilePath = "LayerSetting.xml";
        #endregion
        #region Variables
        /// <summary>
        /// Read outside the lock in CreateInstance; volatile keeps that read from seeing a partly
        /// built instance.
        /// </summary>
        private static volatile LayerSettings sCurrentSettings;
        private static object syncRoot = new Object();

        #endregion

        #region Properties
        /// <summary>
        /// Public properties
        /// </summary>
        public static LayerSettings CurrentSettings
        {
            get
            {
                // The first access anywhere loads the saved file, and later reads return the same
                // object.
                CreateInstance();
                return sCurrentSettings;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public LayerSettings()
        {
            // XmlSerializer constructs through this constructor, so elements missing from the file
            // keep these defaults.
            SetDefault();
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="useSavedSettings">Use default or saved setting</param>
        private LayerSettings(bool useSavedSettings)
        {
            // Only CreateInstance passes true, so only the shared instance starts from the saved
            // file.
            if (useSavedSettings)
            {
                Read();
            }
            else
            {
                SetDefault();
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cloneSource">source LayerSetting to create a new instance ffrom</param>
        public LayerSettings(LayerSettings cloneSource)
        {
            // Public copy constructor: it copies the four settings and applies no defaults first.
            CloneFrom(cloneSource);
        }
        #endregion
        #region Methods
        private static void CreateInstance()
        {
            if (sCurrentSettings == null)
            {
                lock (syncRoot)
                {
                    // The second test stops a thread that waited on the lock from building another
                    // instance.
                    if (sCurrentSettings == null)
                    {
                        sCurrentSettings = new LayerSettings(true);
                    }
                }
            }
        }

        public void Read()
        {
            // No value is repaired after loading, so an empty DefaultLayerFile stays empty.
            LayerSettings temp = DeserializeFromXml();
            CloneFrom(temp);
        }

        private void Write()
        {
            // Writes this instance's full state to the per-user file, whichever instance it is
            // called on.
            SerializeToXml();
        }

        /// <summary>
        /// These values are also what DeserializeFromXml returns when no file exists or parsing
        /// fails.
        /// </summary>
        public void SetDefault()
        {
            DefaultLayerFile = string.Empty;
            EnableAutomaticLayering = true;
            EnableCustomColor = true;
            CustomColor = System.Windows.Media.Colors.Red;
        }

        /// <summary>
        /// Here target is the source being copied from; all four settings are copied, so any new
        /// setting must be added here and in Equals.
        /// </summary>
        private void CloneFrom(LayerSettings target)
        {
            DefaultLayerFile = target.DefaultLayerFile;
            EnableAutomaticLayering = target.EnableAutomaticLayering;
            EnableCustomColor = target.EnableCustomColor;
            CustomColor = target.CustomColor;
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            LayerSettings target = obj as LayerSettings;
            if (target == null)
            {
                return false;
            }

            if (EnableAutomaticLayering != target.EnableAutomaticLayering)
            {
                return false;
            }

            // A differing colour makes the settings unequal even when EnableCustomColor is false
            // on both sides.
            if ((EnableCustomColor != target.EnableCustomColor) || (CustomColor != target.CustomColor))
            {
                return false;
            }

            // Null and empty layer file names count as equal; any other pair must match ignoring
            // case.
            if (string.IsNullOrEmpty(DefaultLayerFile))
            {
                if (!string.IsNullOrEmpty(target.DefaultLayerFile))
                {
                    return false;
                }
            }
            else
            {
                if (DefaultLayerFile.Equals(target.DefaultLayerFile, StringComparison.OrdinalIgnoreCase) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Get Hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Update the layer Settings
        /// </summary>
        /// <param name="source"></param>
        public static void UpdateLayerSettings(LayerSettings source)
        {
            // An unchanged source leaves both the shared instance and the file untouched.
            if (!source.Equals(CurrentSettings))
            {
                CurrentSettings.CloneFrom(source);
                // Copies and then writes the whole instance; no event is raised, so nothing else
                // is told of the change.
                CurrentSettings.Write();
            }
        }

        /// <summary>
        /// Public properties
        /// </summary>
        [XmlElement("DefaultLayerFile")]
        public string DefaultLayerFile { get; set; }

       #region Private Statics
        /// <summary>
        /// Full path to LayerSetting.xml
        /// </summary>
        private static string LayerSettingFilePath
        {
            get
            {
                string factoryCoreAppDataDir = FactoryCoreSettings.FactorySuiteAppDataPath;
                // Reading this path creates the app-data folder if it is missing, so Write always
                // has a folder to write into.
                PathUtilities.EnsureDirectoryExists(factoryCoreAppDataDir);
                return Path.Combine(factoryCoreAppDataDir, FactoryLayerSettingFilePath);
            }
        }

        [XmlElement("EnableAutomaticLayering")]
        public bool EnableAutomaticLayering { get; set; }

        [XmlElement("EnableCustomColor")]
        public bool EnableCustomColor { get; set; }

        /// <summary>
        /// Color is a struct, so CloneFrom copies the value and later changes to the source do not
        /// affect this instance.
        /// </summary>
        [XmlElement("CustomColor")]
        public Color CustomColor { get; set; }

        /// <summary>
        /// Full path to common LayerSetting.xml
        /// </summary>
        private static string LayerSettingsCommonFilePath =>
            Path.Combine(FactoryCoreSettings.FactorySuiteCommonPath, FactoryLayerSettingFilePath);

        /// <summary>
        /// Deserize xml into LayerSetting object
        /// </summary>
        /// <returns>LayerSetting object</returns>
        private static LayerSettings DeserializeFromXml()
        {
            // Returned when no file exists or deserialization throws, because the empty catch
            // keeps this default object.
            LayerSettings settings = new LayerSettings();

            // The per-user file is preferred; the common file is only read as a fallback and is
            // never written here.
            var filePath = (File.Exists(LayerSettingFilePath)) ?
                LayerSettingFilePath
                : LayerSettingsCommonFilePath;

            if (File.Exists(filePath))
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(LayerSettings));
                        settings = (LayerSettings)serializer.Deserialize(reader);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Serialize current settings
        /// </summary>
        private void SerializeToXml()
        {
            // Always the per-user path, so after the first save the common file is no longer read.
            var filePath = LayerSettingFilePath;
            // StreamWriter replaces the whole file, and write errors are not caught here, so they
            // reach the caller.
            using (TextWriter tw = new StreamWriter(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LayerSettings));
                serializer.Serialize(tw, this);
            }
        }
        #endregion Private Statics
        #endregion
    }
}
