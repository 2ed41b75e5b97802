using System;
using System.Xml.Serialization;
using WelmeRen.Utils;

namespace WelmeRen.Core.AssetPublish.Objects
{
    /// <summary>
    /// The transcript for publish
    /// </summary>
    [Serializable]
    [XmlRoot("Publish")]
    public class PublishTranscript
    {
		/// <summary>
		/// NonSerialized affects only binary serialization; the XML serializer still writes the
		/// public PublishSettings property.
		/// </summary>
		[NonSerialized]
		private PublishSettings m_PublishSettings;

        /// <summary>
        /// Ctor.
        /// </summary>
        public PublishTranscript()
        {
            this.m_PublishSettings = new PublishSettings();
        }

		/// <summary>
		/// Gets or sets the publish settings.
		/// </summary>
        public PublishSettings PublishSettings
        {
            get
            {
                return this.m_PublishSettings;
            }
            set
            {
                this.m_PublishSettings = value;
            }
        }

        /// <summary>
        /// Gets or sets the data source root path.
        /// </summary>
        public string DataSourceRootPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the target category path.
        /// </summary>
        public string TargetCategoryPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the asset name.
        /// </summary>
        public string AssetName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the asset type.
        /// </summary>
        public AssetType AssetType
        {
            get;
            set;
        }
    }
}
