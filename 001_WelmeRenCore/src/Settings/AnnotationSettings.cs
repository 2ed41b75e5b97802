/*
 * Holds the annotation font name and height. XmlSerializer reads them from a file in the suite's
 * application data folder the first time CurrentSettings is read, and the result is cached from
 * then on. The constructor's values (Arial, 2.5) are what a missing or unreadable file gives.
 * XmlSerializer runs that constructor before filling elements, so they also stand for any element
 * absent from the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using WelmeRen.Core.Main;

namespace WelmeRen.Core.Settings
{
    /// <summary>
    /// Annotation text settings, read once from AnnotationSetting.xml in the user's application
    /// data folder; a missing or bad file gives the defaults.
    /// </summary>
    [Serializable]
    [XmlRoot("AnnotationSettings")]
    public sealed class AnnotationSettings
    {
        private const string AnnotationSettingFileName = "AnnotationSetting.xml";
        /// <summary>
        /// Lazy runs Read once per process, so later edits to the file are not seen until the next
        /// start.
        /// </summary>
        private static readonly Lazy<AnnotationSettings> sCurrentSettings = new Lazy<AnnotationSettings>(Read);

        public AnnotationSettings()
        {
            AnnotationFontName = "Arial";
            AnnotationFontHeightValue = 2.5;
        }

        public static AnnotationSettings CurrentSettings
        {
            get { return sCurrentSettings.Value; }
        }

        public string AnnotationFontName { get; set; }

        public double AnnotationFontHeightValue { get; set; }

        private static AnnotationSettings Read()
        {
            string filePath = Path.Combine(FactoryCoreSettings.FactorySuiteAppDataPath, AnnotationSettingFileName);
            if (File.Exists(filePath))
            {
                // Only deserialization failures, which XmlSerializer reports as
                // InvalidOperationException, fall back to the defaults; other exceptions propagate
                // to whoever first reads CurrentSettings.
                try
                {
                    using (var reader = new StreamReader(filePath))
                        return (AnnotationSettings)new XmlSerializer(typeof(AnnotationSettings)).Deserialize(reader);
                }
                catch (InvalidOperationException)
                {
                }
            }
            return new AnnotationSettings();
        }
    }
}
