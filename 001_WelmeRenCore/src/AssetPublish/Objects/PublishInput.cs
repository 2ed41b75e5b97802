using System;
using System.Windows.Media;
using System.Collections.Specialized;
using WelmeRen.Core.AssetVariant.ViewModels;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;

namespace WelmeRen.Core.AssetPublish.Objects
{
    using System.Collections.ObjectModel;
    using System.IO;



    using Utilities;

    /// <summary>
    /// The basic information which will affect the whole asset.
    /// </summary>
    public sealed class PublishInput
    {
        private readonly PublishContext		m_PublishContext;
	    private FactoryLayer m_layerProperty = null;
	    /// <summary>
	    /// Created eagerly, so InstanceProperties is non-null unless a caller sets it to null.
	    /// </summary>
	    private FactoryAssetInstancePropertyModel m_instanceProperties = FactoryAssetInstancePropertyModel.Create();
		private StringCollection m_DesignViewRepresentations = new StringCollection();
    	private StringCollection m_PositionalRepresentations = new StringCollection();
		private StringCollection m_LevelOfDetailRepresentations = new StringCollection();
    	private StringCollection m_Sketches = new StringCollection();
        private SimulationProperty m_simulationProperty = new SimulationProperty();
		private Collection<VariantViewModel> m_variants = new Collection<VariantViewModel>();

        /// <summary>
        /// Presset version when republish the standard part
        /// </summary>
        private Guid m_presetFamilyId = Guid.Empty;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="context">The parent publish context.</param>
	    public PublishInput(PublishContext context)
        {
			this.m_PublishContext = context;
            
			// Defaults are a standard asset published to local assets.
			this.AssetType        = AssetType.Standard;
            this.PublishTargetType= PublishTargetType.LocalAssets;
        }

        /// <summary>
        /// Gets the model context.
        /// </summary>
		public PublishContext PublishContext
        {
            get
            {
                return this.m_PublishContext;
            }
        }

		/// <summary>
		/// Gets or sets the category path where we want to publish.
		/// </summary>
		public string TargetCategoryPath
		{
			get;
			set;
		}
		/// <summary>
		/// Gets the category local path after resolve the hosts
		/// </summary>
		public string TargetCategoryLocalPath
		{
			get
			{
				string path = TargetCategoryPath;

				ServerAssetDataAdapter dataAdapter = null;
				// Non-server adapters, or a missing data source, fall through and return
				// TargetCategoryPath unchanged.
				if (TargetDataSource != null)
				{
					dataAdapter = TargetDataSource.DataAdapter as ServerAssetDataAdapter;
				}

				if (dataAdapter != null)
				{
					return dataAdapter.GetCategoryLocalPath(TargetCategoryPath);
				}

				return path;
			}
		}

        /// <summary>
        /// Gets or sets the thumbnail of the Family.
        /// </summary>
        public ImageSource  AssetThumbnail
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the Family.
        /// </summary>
        public string       AssetName
        {
			get;
			set;
        }


		/// <summary>
		/// Gets the asset type
		/// </summary>
		public AssetType AssetType
        {
			get;
			set;
        }

		/// <summary>
		/// Gets a value indicating whether more simplified file structure is needed(file structure will be sharable with others)
		/// </summary>        
        public bool SimplifyFileStructure
        {
            get;
            set;
        }

        public string SimplifyOptionFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// the class path provided for connector, see IConnectorFinder
        /// </summary>
        public string ConnectorClassPath
        {
            get;
            set;
        }

	    /// <summary>
	    /// Gets or sets the asset description which will be displayed in asset browser
	    /// </summary>
	    public string AssetDescriptorText
	    {
		    get;
		    set;
	    }
        
	    /// <summary>
	    /// Gets or sets the extended asset description which will be displayed in asset lite
        /// It is html formated text, not just plain text
	    /// </summary>
	    public string AssetExtendedDescriptorText
	    {
		    get;
		    set;
	    }

        /// <summary>
        /// Gets the set of simulation properties.
        /// </summary>
        public SimulationProperty SimulationProperty
        {
            get
            {
                return this.m_simulationProperty;
            }
            private set
            {
                this.m_simulationProperty = value;
            }
        }

	    public bool HasSimulationProperties { get; set; }

        /// <summary>
        /// Gets or sets the sheet metal and route layer.
        /// </summary>
        public FactoryLayer  LayerProperty
        {
            get
            {
                return this.m_layerProperty;
            }

            set
            {
                this.m_layerProperty = value;
            }
        }

        /// <summary>
        /// Gets the status whether the layer properties is available.
        /// </summary>
        public bool     HasLayerProperty
        {
            get
            {
                return LayerProperty != null;
            }
        }

	    public FactoryAssetInstancePropertyModel InstanceProperties
	    {
		    get
		    {
			    return m_instanceProperties;
		    }
		    set
		    {
				m_instanceProperties = value;
		    }
	    }

		/// <summary>
		/// Gets or sets the collection of variant in the asset.
		/// </summary>
		public Collection<VariantViewModel> Variants
		{
			get
			{
				return m_variants;
			}
			private set
			{
				m_variants = value;
			}
		}

		/// <summary>
		/// Gets a collection stores the name of the design view representations.
		/// </summary>
        public StringCollection DesignViewRepresentations
		{
			get
			{
				return m_DesignViewRepresentations;
			}
			private set
			{
			    m_DesignViewRepresentations = value;
			}
		}

		/// <summary>
		/// Gets a collection stores the name of the positional representations.
		/// </summary>
        public StringCollection PositionalRepresentations
		{
			get
			{
				return m_PositionalRepresentations;
			}
			private set
			{
			    m_PositionalRepresentations = value;
			}
		}

		/// <summary>
		/// Gets a collection stores the name of the Level Of Detail (LOD) representations.
		/// </summary>
        public StringCollection LevelOfDetailRepresentations
		{
			get
			{
				return m_LevelOfDetailRepresentations;
			}
			private set
			{
			    m_LevelOfDetailRepresentations = value;
			}
		}

        /// <summary>
        /// Gets the collection of sketches.
        /// </summary>
        public StringCollection Sketches
		{
			get
			{
				return m_Sketches;
			}
			private set
			{
			    m_Sketches = value;
			}
		}

        /// <summary>
        /// Gets or sets the generated 2D DWG file path.
        /// </summary>
        public string DWGFilePath
        {
            get;
            set;
        }

        public bool HasLandingSurface { get; set; }
        /// <summary>
        /// Gets or sets the Family component file path.
        /// </summary>
		public string SourceComponentFilePath
		{
			get;
			set;
		}

		/// <summary>
		/// Gets componen file name.
		/// </summary>
		public string ComponentFileName
		{
			get
			{
				// AssetName plus the source file extension, e.g. "Pump" with C:\x\Pump_v2.ipt
				// gives "Pump.ipt".
				return AssetName + Path.GetExtension(SourceComponentFilePath);
			}
		}

		/// <summary>
		/// Gets the publish type.
		/// </summary>
		public PublishType PublishType
		{
			get
			{
				// Republish is defined only by OriginalFamily being set, with no separate flag.
				if (OriginalFamily == null)
				{
					return PublishType.Publish;
				}
				else
				{
					return PublishType.Republish;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the current publish is republish.
		/// </summary>
		public bool IsRepublish
		{
			get
			{
				return this.PublishType == PublishType.Republish;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the Family is shared.
		/// </summary>
		public bool Shared
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the family to be replaced when the publish is republish.
		/// </summary>
        public Family OriginalFamily
        {
            get;
            set;
        }
		/// <summary>
		/// If it is republish, Get the family id from original else if it is new, get from property set
		/// </summary>
		public Guid FamilyID
		{
			get 
			{
				// On republish the setter value is ignored and the original family's ID always
				// wins.
				if (PublishType == PublishType.Republish)
				{
					return OriginalFamily.Id;
				}
				else
				{
					return m_presetFamilyId;
				}
			}
			set
			{
				m_presetFamilyId = value;
			}
		}

        /// <summary>
        /// Gets the publish settings XML file path.
        /// </summary>
        public string PublishSettingsFilePath
        {
            get
            {
                // Sits next to the source component file; throws if SourceComponentFilePath is
                // null or empty.
                FileInfo info = new FileInfo( SourceComponentFilePath );
                return Path.Combine( info.Directory.FullName, "PublishSettings.xml" );
            }
        }

		/// <summary>
		/// Gets a value indicating the type of the publish target.
		/// </summary>
		public PublishTargetType PublishTargetType
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the target data source, 
		/// when publishing to vault data source, if the source data source is same as target data source, local asset will be updated
		/// </summary>
		public AssetDataSource TargetDataSource
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the intended asset editor.
		/// </summary>
        public InstanceEditorType InstanceEditor
        {
            get;
            set;
        }
    }
}
