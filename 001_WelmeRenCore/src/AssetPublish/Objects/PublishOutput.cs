using System;
using System.Collections.Generic;
using System.IO;

namespace WelmeRen.Core.AssetPublish.Objects
{    
    /// <summary>
    /// Stores the output files path.
    /// </summary>
    public sealed class PublishOutput
    {
        private readonly PublishContext m_PublishContext;

        private string m_PublishSettingsFilePath;
        
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="context">The parent context.</param>
        public PublishOutput(PublishContext context)
        {
            this.m_PublishContext = context;
        }

        /// <summary>
        /// Gets the context object.
        /// </summary>
        public PublishContext PublishContext
        {
            get
            {
                return m_PublishContext;
            }
        }

        /// <summary>
        /// Gets the directory to store Family files.
        /// </summary>
        public string FamilyDirectory
        {
            get
            {
                // Every output path depends on this and follows later changes to the category or
                // AssetName.
                return Path.Combine(PublishContext.PublishInput.TargetCategoryLocalPath, PublishContext.PublishInput.AssetName);
            }
        }

        /// <summary>
        /// Gets the component file path.
        /// </summary>
        public string TargetComponentFilePath
        {
            get
            {
                return Path.Combine( FamilyDirectory, PublishContext.PublishInput.ComponentFileName );
            }
        }

        /// <summary>
        /// Gets the publish settings XML file path.
        /// </summary>
        public string PublishSettingsFilePath
        {
            get
            {
                // Computed once and cached, so later changes to AssetName or the category do not
                // move the cached path.
                if (string.IsNullOrEmpty(m_PublishSettingsFilePath))
                {
                    m_PublishSettingsFilePath = Path.Combine(FamilyDirectory, "PublishSettings.xml");
                }

                return m_PublishSettingsFilePath;
            }
            set
            {
                m_PublishSettingsFilePath = value;
            }
        }

        /// <summary>
        /// Gets the Family XML file path.
        /// </summary>
        public string FamilyFilePath
        {
            get
            {
                return Path.Combine( FamilyDirectory, "Family.xml" );
            }
        }

        /// <summary>
        /// Gets the thumbnail file name.
        /// </summary>
        public string ThumbnailFileName
        {
            get
            {
                return PublishContext.PublishInput.AssetName + ".png";
            }
        }

        /// <summary>
        /// Gets the thumbnail file path.
        /// </summary>
        public string ThumbnailFilePath
        {
            get
            {
                return Path.Combine( FamilyDirectory, ThumbnailFileName );
            }
        }

		/// <summary>
		/// Obsolete, use TargetComponentFilePath instead
		/// </summary>
        public string ComponentFilePath
        {
            get
            {
                return Path.Combine( FamilyDirectory, PublishContext.PublishInput.ComponentFileName );
            }
        }

        /// <summary>
        /// Gets the 2D asset file directory.
        /// </summary>
        public string Asset2dPath
        {
            get
            {
                return Path.Combine(FamilyDirectory, "2d");
            }
        }

	    /// <summary>
		/// Obsolete, use 2D DWG List
	    /// </summary>
        public string DWGFilePath
        {
            get
            {
                string fileName = PublishContext.PublishInput.AssetName + ".dwg";
                // The DWG goes under the "2d" subfolder, while the DWF below sits directly in
                // FamilyDirectory.
                return Path.Combine(Asset2dPath, fileName);
            }
        }

		/// <summary>
		/// Gets the 2d DWF file path 
		/// </summary>
		public string DWFFilePath
		{
			get
			{
				string fileName = PublishContext.PublishInput.AssetName + ".dwf";
				return Path.Combine(FamilyDirectory, fileName);
			}
		}
    }
}
