/*
 * Models one asset family as read from its XML description, and works out where the family's
 * component, DWG, DWF, NWC/NWD and thumbnail files sit on disk, preferring a unit-specific
 * subfolder when one exists. Variants and parameters come from lazily filled fields, and asset
 * chains hand every variant query to the straight-segment family named in their chaining style.
 * Expressions are evaluated against a parameter dictionary that is rebuilt from FamilyParameters
 * on every call. Readiness is tracked across referenced families: BuildReferencedFamilyList fills
 * the shared list and found-all flag, and IsReadyToUse, ReadyRatio and MakeReadyToUse then read
 * them, so their answers are only as current as the last build.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.AssetChaining;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Settings;
using WelmeRen.Core.Utilities;
using WelmeRen.Core.Data;
using WelmeRen.Core.Data.Interfaces;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;
using WelmeRen.FactoryHost;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Inherits Name, DirectoryPath, FilePath, Flags and Id, which drive most of the paths and
    /// lookups below. IDataCopier is served by CopyTo/CopyFrom, and IExpressionEvaluator by
    /// Evaluate together with EvaluationParameters.
    /// </summary>
    public class Family : AssetInfo, IDataCopier<FamilyData>, IExpressionEvaluator
    {
        #region Constants
        internal const string FamilyXmlFileName = "Family.xml";
        /// <summary>
        /// Together with DwgFileExtension this gives the 2D drawing location: a family named "Pump"
        /// resolves to "&lt;representation folder&gt;\2d\Pump.dwg".
        /// </summary>
        internal const string DwgDirectoryName = "2d";
        internal const string DwgFileExtension = ".dwg";
        
        #endregion

        #region Fields

        /// <summary>
        /// Cache for PropertiesFullText; null means "not built yet", and ClearPropertiesFullText
        /// puts it back to null.
        /// </summary>
        string m_PropertiesFullText;
        /// <summary>
        /// Cached result of the straight-segment lookup; a failed lookup leaves it null, so the
        /// lookup is retried on the next access.
        /// </summary>
        Family m_assetChainStraightSegment;
        Collection<Variant> m_Variants;
        /// <summary>
        /// Lazily loaded from the unit-specific XML files; both stay null until first read and are
        /// not reloaded afterwards.
        /// </summary>
        Collection<InventorParameter> m_metricParameters;
        Collection<InventorParameter> m_imperialParameters;
        Collection<InventorParameter> m_familyParameters;
        SimulationProperty m_SimulationProperty;
        FactoryLayer m_LayerProperty;
        FactoryAssetInstancePropertyModel m_instanceProperties;
        /// <summary>
        /// Zero is treated as "not yet counted" by the NumberOfVariants getter.
        /// </summary>
        int m_NumberOfVariants;

        /// <summary>
        /// Starts as an empty dictionary so that old files without a Properties element still give
        /// a non-null value.
        /// </summary>
        private SerializableStringDictionary m_deprecatedProperties = new SerializableStringDictionary();
        /// <summary>
        /// Starts true so that readiness checks pass until a build of the referenced-family list
        /// actually finds a missing family.
        /// </summary>
        private bool _allReferncedFamiliesFound = true;
        FamilyCollection _referencedFamilies;

        /// <summary>
        /// Scales SelfReadyRatio down when referenced families are missing: a self ratio of 1
        /// yields about 0.333.
        /// </summary>
        private const double SELF_READY_FACTOR = 0.33333333333333331; 

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Parameterless path used for XML deserialization; after chaining to the main constructor
        /// it lowers both version stamps to V_2013, so a file that omits those elements reads as
        /// V_2013 while a file that has them overwrites these values through the string setters.
        /// </summary>
        public Family() : this(null, FamilyType.Local)
        {
            ConsumableByVersionEnum = FactoryVersion.V_2013;
            SavedByVersionEnum = FactoryVersion.V_2013;
            LoadUnitSpecificParameters = true;
            InstanceEditor = InstanceEditorType.Default;
            Version = string.Empty;
        } 
        #region xml DE-SERIALIZATION

        /// <summary>
        /// Set by the owning category; Delete uses it to unregister the family after its folder is
        /// gone. Being internal, it is not part of the XML.
        /// </summary>
        internal Category Category { get; set; }

        [XmlElement]
        public string Thumbnail { get; set; }

        [XmlElement]
        public virtual string Component { get; set; }

        [XmlElement]
        public UnitType Unit { get; set; }

        [XmlElement]
        public string Version { get; set; }

        /// <summary>
        /// Re-reads the family XML from disk on every access, so callers should not call it in
        /// tight loops.
        /// </summary>
        [XmlIgnore]
        public string VersionOnDisk
        {
            get
            {
                var familyOnDisk = FamilySerializer.LoadFromFamilyXml(FamilyXMLFilePath);
                // With no readable file on disk, the in-memory version is reported, which makes
                // IsVersionMatched succeed.
                if (familyOnDisk == null)
                    return Version;

                if (familyOnDisk.IsVersionKnown)
                    return familyOnDisk.Version;
                 
                // A local family without a stored version falls back to its modification time in
                // invariant format; any other family type returns the empty version.
                if(FamilyType == FamilyType.Local)
                    return familyOnDisk.TimeLastModifiedUtc.ToString(CultureInfo.InvariantCulture);
                return familyOnDisk.Version;
            }
        }

        /// <summary>
        /// Both sides null counts as a match and exactly one null as a mismatch; otherwise the
        /// comparison is ordinal and ignores case, so "1.2A" matches "1.2a". Each call reads the
        /// file on disk through VersionOnDisk.
        /// </summary>
        public bool IsVersionMatched()
        {
            var versionInFamily = Version;
            var versinoOnDisk = VersionOnDisk;

            if (versionInFamily == null && versinoOnDisk == null)
                return true;

            if (versionInFamily == null)
                return false;

            if (versinoOnDisk == null)
                return false;

            return String.Compare(versionInFamily,versinoOnDisk, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Virtual so that derived families can keep their XML somewhere other than FilePath;
        /// IsPathValid and VersionOnDisk both use it.
        /// </summary>
        public virtual string FamilyXMLFilePath
        {
            get { return FilePath; }
        }

        [XmlIgnore]
        public bool IsVersionKnown
        {
            // An empty string counts as unknown, and both constructors start with an empty string,
            // so a family is unknown until a version is read or copied in.
            get { return !string.IsNullOrEmpty(Version); }
        }

        /// <summary>
        /// XML form of SavedByVersionEnum: written through ToPropertyString and parsed back through
        /// ToFactoryVersion, so the enum is the value actually held.
        /// </summary>
        [XmlElement]
        public string SavedByVersion
        {
            get
            {
                return SavedByVersionEnum.ToPropertyString();
            }
            set
            {
                SavedByVersionEnum = value.ToFactoryVersion();
            }
        }

        [XmlIgnore]
        public FactoryVersion SavedByVersionEnum { get; set; }
        [XmlElement]
        public string ConsumableByVersion
        {
            get
            {
                return ConsumableByVersionEnum.ToPropertyString();
            }
            set
            {
                ConsumableByVersionEnum = value.ToFactoryVersion();
            }
        }

        [XmlIgnore]
        public FactoryVersion ConsumableByVersionEnum { get; set; }
        [XmlElement]
        public InstanceEditorType InstanceEditor { get; set; }

        /// <summary>
        /// Joins the trimmed, non-empty expression results of the summary group and then the
        /// project group with single spaces; for example, results " Pump ", "" and "A1" give "Pump
        /// A1". Null properties and null results are skipped.
        /// </summary>
        internal void GeneratePropertiesFullText()
        {
            StringBuilder builder = new StringBuilder();
            PropertyGroup summaryGroup = this.InstanceProperties.SummaryPropertiesGroup(false);
            if (summaryGroup != null)
            {
                foreach (var property in summaryGroup.Properties)
                {
                    if (property == null || property.ExpressionResult == null) { continue; }
                    string pval = property.ExpressionResult.Trim();

                    if (pval.Length > 0)
                    {
                        if (builder.Length > 0)
                            builder.Append(" ");
                        builder.Append(pval);
                    }                    
                }
            }

            PropertyGroup projectGroup = this.InstanceProperties.ProjectPropertiesGroup(false);
            if (projectGroup != null)
            {
                foreach (var property in projectGroup.Properties)
                {
                    if (property == null || property.ExpressionResult == null) { continue; }
                    string pval = property.ExpressionResult.Trim();

                    if (pval.Length > 0)
                    {
                        if (builder.Length > 0)
                            builder.Append(" ");
                        builder.Append(pval);
                    }
                }
            }
            m_PropertiesFullText = builder.ToString();
        }

        /// <summary>
        /// Forces PropertiesFullText to rebuild on its next read; call it after instance property
        /// values change.
        /// </summary>
        internal void ClearPropertiesFullText()
        {
            m_PropertiesFullText = null;
        }

        [XmlIgnore]
        public string PropertiesFullText
        {
            get
            {
                // An empty result is cached as an empty string rather than null, so it is not
                // rebuilt until it is cleared.
                if (m_PropertiesFullText == null)
                    GeneratePropertiesFullText();
                return m_PropertiesFullText;
            }
        }

        [XmlIgnore]
        public FamilyType FamilyType { get; set; }

        /// <summary>
        /// The base family is always in the default state; derived types override this and raise
        /// LiveStateUpdated through OnLiveStateUpdated.
        /// </summary>
        [XmlIgnore]
        public virtual LiveState LiveState => LiveState.Default;

        public event EventHandler<EventArgs> LiveStateUpdated;

        protected void OnLiveStateUpdated()
        {
            if (LiveStateUpdated != null)
                this.LiveStateUpdated(this, EventArgs.Empty);
        }

        #region Asset Chain

        [XmlIgnore]
        public bool IsAssetChain
        {
            // Stored as one bit of Flags; the setter sets or clears only that bit and leaves the
            // other flags as they are.
            get { return Flags.HasFlag(AssetFlags.AssetChain); }
            internal set
            {
                if (value)
                    Flags |= AssetFlags.AssetChain;
                else
                    Flags &= ~AssetFlags.AssetChain;
            }
        }

       

        #endregion Asset Chain
        #endregion xml DE-SERIALIZATION
        [XmlIgnore]
        public DateTime TimeLastModifiedUtc { get; set; }

        /// <summary>
        /// Main constructor: the version stamps come from the running core's current file-format
        /// and code versions, and Unit starts as Unknown until the XML supplies it.
        /// </summary>
        public Family(AssetDataAdapter adapter, FamilyType familyType)
        {
            this.DataAdapter = adapter;
            this.FamilyType = familyType;
            this.Unit = UnitType.Unknown;
            this.LoadUnitSpecificParameters = true;
            m_assetChainStraightSegment = null;
            ConsumableByVersionEnum = FactoryCore.CurrentFileFormatVersion;
            SavedByVersionEnum = FactoryCore.CurrentCodeVersion;
            InstanceEditor = InstanceEditorType.Default;
            Version = string.Empty;
        }

        /// <summary>
        /// The base path, the component path and the DWG path must all be valid; on the first
        /// failure the family XML path is recorded in the adapter's InvalidAssetPaths, so a
        /// DataAdapter is needed whenever a check fails.
        /// </summary>
        public override bool IsPathValid()
        {
            bool valid = true;

            if (!base.IsPathValid() ||
                !PathUtilities.IsPathValid(ComponentFilePath) ||
                !PathUtilities.IsPathValid(DwgFilePath))
            {
                valid = false;
            }

            if (!valid)
                this.DataAdapter.AssetDataSource.InvalidAssetPaths.Add(FamilyXMLFilePath);

            return valid;
        }

        /// <summary>
        /// Read from the legacy "Properties" element only: ShouldSerializeDeprecatedProperties
        /// returns false, so XmlSerializer never writes it back, and CopyFrom migrates its contents
        /// into InstanceProperties.
        /// </summary>
        [XmlElement("Properties")]
        public SerializableStringDictionary DeprecatedProperties
        {
            get { return m_deprecatedProperties; }
            set { m_deprecatedProperties = value; }
        }

        [XmlElement("AssetDescriptorTest")]
        public string DeprecatedDescriptorText { get; set; }

        [XmlElement("AssetExtendedDescriptorText")]
        public string DeprecatedExtendedDescriptorText { get; set; }

        /// <summary>
        /// XmlSerializer calls these ShouldSerialize methods by naming convention; returning false
        /// keeps the three legacy elements out of newly saved files.
        /// </summary>
        public bool ShouldSerializeDeprecatedProperties()
        {
            return false;
        }

        public bool ShouldSerializeDeprecatedDescriptorText()
        {
            return false;
        }

        public bool ShouldSerializeDeprecatedExtendedDescriptorText()
        {
            return false;
        }

        /// <summary>
        /// Builds a new dictionary on every access, keyed by each property's InvariantName, with
        /// summary properties first and project properties second; changes to the returned
        /// dictionary do not flow back.
        /// </summary>
        [XmlIgnore]
        public SerializableStringDictionary FamilyPropertyValues
        {
            get
            {
                var retVal = new SerializableStringDictionary();

                var summaryGroup = this.InstanceProperties.SummaryPropertiesGroup(false);
                if (summaryGroup != null)
                {
                    foreach (var property in summaryGroup.Properties)
                    {
                        retVal.Add(property.InvariantName, property.Value);
                    }
                }

                var projectGroup = this.InstanceProperties.ProjectPropertiesGroup(false);
                if (projectGroup != null)
                {
                    foreach (var property in projectGroup.Properties)
                    {
                        retVal.Add(property.InvariantName, property.Value);
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Shorthand for a full copy, variants included.
        /// </summary>
        public void CopyDataFrom(Family sourceFamily)
        {
            CopyDataFrom(sourceFamily, true);
        }

        /// <summary>
        /// Copies the base data and then the family fields; the collections are assigned by
        /// reference, so the two families share the same parameter and variant collections
        /// afterwards.
        /// </summary>
        public void CopyDataFrom(Family sourceFamily, bool copyVariants)
        {
            // copy the base.
            base.CopyDataFrom(sourceFamily);

            this.TimeLastModifiedUtc = sourceFamily.TimeLastModifiedUtc;

            this.Thumbnail = sourceFamily.Thumbnail;
            this.Component = sourceFamily.Component;
            this.Unit = sourceFamily.Unit;

            // pick up from code based serialization
            this.m_familyParameters = sourceFamily.m_familyParameters;
            this.m_imperialParameters = sourceFamily.m_imperialParameters;
            this.m_metricParameters = sourceFamily.m_metricParameters;
            this.DeprecatedProperties = sourceFamily.DeprecatedProperties;

            this.SimulationProperty = sourceFamily.SimulationProperty;
            this.LayerProperty = sourceFamily.LayerProperty;

            // Copied through the string properties, so each value passes through ToPropertyString
            // and back through ToFactoryVersion.
            this.SavedByVersion = sourceFamily.SavedByVersion;
            this.ConsumableByVersion = sourceFamily.ConsumableByVersion;
            this.InstanceEditor = sourceFamily.InstanceEditor;
            // With copyVariants false, this family keeps its own variants and variant count.
            if (copyVariants)
            {
                this.Variants = sourceFamily.Variants;
                this.NumberOfVariants = sourceFamily.NumberOfVariants;
            }
            this.InstanceProperties = sourceFamily.InstanceProperties;

            // An unknown source version does not overwrite a version this family already has.
            if (sourceFamily.IsVersionKnown)
                this.Version = sourceFamily.Version;
            this.IsAssetChain = sourceFamily.IsAssetChain;
        }

        #endregion

        #region Properties

        public string DwgFileName
        {
            get { return Name + DwgFileExtension; }
        }

        /// <summary>
        /// If neither the unit folder nor the family folder exists, the representation folder is
        /// empty and the result is the relative path "2d\&lt;Name&gt;.dwg".
        /// </summary>
        public string DwgFilePath
        {
            get { return Path.Combine(RepresentationFolderPath, DwgDirectoryName, DwgFileName); }
        }

        /// <summary>
        /// Prefers the unit-specific subfolder, then the family folder, and gives an empty string
        /// when neither exists on disk.
        /// </summary>
        private string RepresentationFolderPath
        {
            get
            {
                string unitSpecificPath = Path.Combine(DirectoryPath, AssetConfiguration.UnitFolder);
                if (Directory.Exists(unitSpecificPath))
                    return unitSpecificPath;

                if (Directory.Exists(DirectoryPath))
                    return DirectoryPath;

                return String.Empty;
            }
        }

        /// <summary>
        /// Checks the disk on every access.
        /// </summary>
        public virtual bool Has2DRepresentation
        {
            get
            {
                return File.Exists(DwgFilePath);
            }
        }

        /// <summary>
        /// With no DirectoryPath the answer is false. Asset chains ask their style file whether it
        /// holds two styles, while ordinary families check that the component file also exists
        /// inside the unit-specific folder.
        /// </summary>
        [XmlIgnore]
        public virtual bool HasTwoUnitTypes
        {
            get
            {
                if (string.IsNullOrEmpty(DirectoryPath)) return false;

                if (IsAssetChain)
                {
                    // Asset chain has two unit-specific styles
                    var cp = new ChainingStyleProvider { StyleFile = ComponentFilePath };
                    return cp.HasTwoStyles;
                }

                // Regular family has two unit-specific folders.
                else
                {
                    return File.Exists(Path.Combine(Path.Combine(DirectoryPath, AssetConfiguration.UnitFolder), Component));
                }
            }
        }

        [XmlIgnore]
        public bool HasAssociated3dModel
        {
            // NwsFilePath falls back to the .nwc path, so this is true when either a .nwc or a
            // .nwd file exists.
            get
            {
                if (
                        !File.Exists(NwsFilePath)
                    )
                    return false;
                return true;
            }
        }
        [XmlIgnore]
        public string NwsFilePath
        {
            // Prefers "<Name>.nwc", then "<Name>.nwd", in the component's folder; when neither
            // exists the .nwc path is still returned, so callers must check for existence
            // themselves.
            get
            {
                var nwcFileName = Path.Combine(ComponentDirectoryPath, Name + ".nwc");
                if (File.Exists(nwcFileName))
                    return nwcFileName;

                var nwdFileName = Path.Combine(ComponentDirectoryPath, Name + ".nwd");
                if (File.Exists(nwdFileName))
                    return nwdFileName;

                return nwcFileName;
            }
        }

        [XmlIgnore]
        public virtual string DwfFilePath
        {
            // Looks in the component's folder first and then in the family folder; an empty string
            // means no .dwf was found in either.
            get
            {
                var dwfFilePath = Path.Combine(ComponentDirectoryPath , DwfFileName);
                if (File.Exists(dwfFilePath))
                    return dwfFilePath;
                var filePath = Path.Combine(DirectoryPath, DwfFileName);
                if (File.Exists(filePath))
                    return filePath;
                return String.Empty;
            }
        }

        public string DwfFileName
        {
            get { return Name + ".dwf"; }
        }


        [XmlIgnore]
        public string ThumbnailFilePath
        {
            // No existence check is made; the combined path is returned whether or not the
            // thumbnail file is there.
            get
            {
                return Path.Combine(DirectoryPath, Thumbnail);
            }
        }

        [XmlIgnore]
        public virtual string ComponentFilePath
        {
            get
            {
                // Empty when either the folder or the component name is missing, so callers can
                // test for empty instead of catching path errors.
                if (string.IsNullOrEmpty(DirectoryPath) || string.IsNullOrEmpty(Component)) return string.Empty;

                var path = Path.Combine(DirectoryPath, Component);
                // When the component is not at the family root and the unit subfolder exists, the
                // unit subfolder path is returned even if the file is missing there too; otherwise
                // the root path is returned as it is.
                if (!File.Exists(path))
                {
                    string unitSpecificDir = Path.Combine(this.DirectoryPath, AssetConfiguration.UnitFolder);
                    string unitSpecificFile = Path.Combine(unitSpecificDir, this.Component);
                    if (Directory.Exists(unitSpecificDir))
                    {
                        path = unitSpecificFile;
                    }
                }
                return path;
            }
        }

        /// <summary>
        /// English maps to the "Imperial" subfolder and any other known unit to "Metric"; Unknown
        /// leaves the path empty, and File.Exists on an empty path is false, so the result falls
        /// back to ComponentFilePath.
        /// </summary>
        public string GetComponentFilePathByUnitType(UnitType unitType)
        {
            string path = String.Empty;

            if (unitType != UnitType.Unknown)
            {
                string unitStr = (unitType == UnitType.English) ? "Imperial" : "Metric";
                path = Path.Combine(DirectoryPath, unitStr, this.Component);
            }

            if (!File.Exists(path))
                path = ComponentFilePath;

            return path;
        }

        /// <summary>
        /// Gives null for non-chain families and for chains whose style cannot be read
        /// (GetChainingStyle throws InvalidOperationException); otherwise the straight segment's
        /// FamilyId is looked up through the asset data service.
        /// </summary>
        protected virtual Family GetAssetChainStraightSegment()
        {
            if (!IsAssetChain)
                return null;

            ChainingStyle style = null;
            try
            {
                style = GetChainingStyle();
            }
            catch (InvalidOperationException)
            {
                return null;
            }

            return FactoryCore.AssetDataService.SearchResult(style.StraightSegmentTemplate.FamilyId);
        }

        /// <summary>
        /// Cached once found; while the lookup keeps returning null it is repeated on every access.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Collapsed)]
        public Family AssetChainStraightSegmentFamily
        {
            get
            {
                if (m_assetChainStraightSegment == null)
                    m_assetChainStraightSegment = GetAssetChainStraightSegment();

                return m_assetChainStraightSegment;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException for non-chain families and when the style file is
        /// missing. The style is chosen by the family's Unit, or by the configured unit type when
        /// Unit is Unknown.
        /// </summary>
        internal ChainingStyle GetChainingStyle()
        {
            if (!IsAssetChain)
                throw new InvalidOperationException();

            if (string.IsNullOrEmpty(ComponentFilePath) || !File.Exists(ComponentFilePath))
                throw new InvalidOperationException();

            var cp = new ChainingStyleProvider { StyleFile = ComponentFilePath };
            UnitType unitType = Unit == UnitType.Unknown ? AssetConfiguration.UnitType : Unit;

            return cp.GetStyle(unitType);
        }

        /// <summary>
        /// The setter always stores the value, but for asset chains the getter ignores it.
        /// </summary>
        [XmlArrayItem("Variant", typeof(Variant))]
        public Collection<Variant> Variants
        {
            get
            {
                // Asset chains don't have variants of their own; they
                // get variants from the straight segment.
                if (IsAssetChain)
                {
                    if (AssetChainStraightSegmentFamily != null)
                        return AssetChainStraightSegmentFamily.Variants;
                    // A new empty collection on every call, so items added to it are not kept.
                    return new Collection<Variant>();
                }

                if (m_Variants == null)
                    m_Variants = new Collection<Variant>();
                return m_Variants;
            }
            set
            {
                m_Variants = value;
            }
        }

        [XmlIgnore]
        public bool LoadUnitSpecificParameters { get; set; }

        /// <summary>
        /// Loads the whole unit-specific XML as a Family and takes only its FamilyParameters. Every
        /// unit type other than English, Unknown included, reads the metric file, and a missing
        /// file gives an empty collection.
        /// </summary>
        private Collection<InventorParameter> GetUnitSpecificParameters(UnitType unitType)
        {
            string xmlFileName;
            if (unitType == UnitType.English)
                xmlFileName = Path.Combine("Imperial", @"family.unit.imperial.xml");
            else
                xmlFileName = Path.Combine("Metric", @"family.unit.metric.xml");

            Collection<InventorParameter> parameters = new Collection<InventorParameter>();
            string xmlFilePath = Path.Combine(DirectoryPath, xmlFileName);
            if (File.Exists(xmlFilePath))
            {
                Family f = SerializableUtil.Load<Family>(xmlFilePath);
                parameters = f.FamilyParameters;
            }

            return parameters;
        }

        /// <summary>
        /// Null when the family lacks two unit types; otherwise loaded once and cached, and the
        /// cache is kept even if HasTwoUnitTypes later changes.
        /// </summary>
        [XmlIgnore]
        internal Collection<InventorParameter> MetricParameters
        {
            get
            {
                if (!HasTwoUnitTypes) return null;

                if (m_metricParameters == null)
                    m_metricParameters = GetUnitSpecificParameters(UnitType.Metric);
                return m_metricParameters;
            }
        }

        [XmlIgnore]
        internal Collection<InventorParameter> ImperialParameters
        {
            get
            {
                if (!HasTwoUnitTypes) return null;
                if (m_imperialParameters == null)
                    m_imperialParameters = GetUnitSpecificParameters(UnitType.English);
                return m_imperialParameters;
            }
        }

        /// <summary>
        /// Because HasTwoUnitTypes checks the disk, a value set through the setter may not be what
        /// the getter returns.
        /// </summary>
        [XmlArrayItem("FamilyParameter", typeof(InventorParameter))]
        public Collection<InventorParameter> FamilyParameters
        {
            get
            {
                // The choice follows the configured unit type, not this family's Unit: English
                // returns the imperial set and any other value the metric set.
                if (HasTwoUnitTypes && LoadUnitSpecificParameters)
                {
                    if (AssetConfiguration.UnitType == UnitType.English)
                    {
                        return ImperialParameters;
                    }
                    return MetricParameters;
                }

                // Asset chains always get a new empty collection, which also replaces whatever was
                // stored before.
                if (IsAssetChain || m_familyParameters == null) {
                    m_familyParameters = new Collection<InventorParameter>();
                }

                return m_familyParameters;
            }
            set
            {
                m_familyParameters = value;
            }
        }

        [XmlElement]
        public SimulationProperty SimulationProperty
        {
            // Never returns null: a null field, including one set through the setter, is replaced
            // by a new default on the next read. HasSimulationProperty therefore depends only on
            // CurrentCategory.
            get
            {
                if (m_SimulationProperty == null)
                    m_SimulationProperty = new SimulationProperty();
                return m_SimulationProperty;
            }
            set 
            {
                m_SimulationProperty = value;
            }      
        }

        public bool HasSimulationProperty
        {
            get { return this.SimulationProperty != null && this.SimulationProperty.CurrentCategory != null; }
        }

        [XmlElement]
        public FactoryLayer LayerProperty
        {
            get
            {
                return m_LayerProperty;
            }
            set
            {
                m_LayerProperty = value;
            }
        }

        [XmlElement]
        public FactoryAssetInstancePropertyModel InstanceProperties
        {
            // Created on first read through FactoryAssetInstancePropertyModel.Create, so
            // PropertiesFullText, FamilyPropertyValues and CopyFrom can use it without a null
            // check.
            get
            {
                if (m_instanceProperties == null)
                {
                    m_instanceProperties = FactoryAssetInstancePropertyModel.Create();
                }
                return m_instanceProperties;
            }
            set
            {
               m_instanceProperties = value;
            }
        }       

        /// <summary>
        /// LayerProperty has no lazy default, so this is the only null guard Equals relies on
        /// before comparing layers.
        /// </summary>
        public bool HasLayerProperty
        {
            get { return this.LayerProperty != null; }
        }

        public bool HasVariants
        {
            get
            {
                if (!IsAssetChain)
                    return Variants.Count > 0;
                return AssetChainStraightSegmentFamily != null && AssetChainStraightSegmentFamily.HasVariants;
            }
        }

        [XmlIgnore]
        public int NumberOfVariants
        {
            // While the stored count is zero it is recounted from Variants on each read. A nonzero
            // value set from outside wins: after setting 3, the getter returns 3 even if Variants
            // holds 5.
            get
            {
                // Special logic for old versions of FactoryDS to calculate NumberOfVariants property.
                if (m_NumberOfVariants == 0)
                    m_NumberOfVariants = Variants.Count;
                return m_NumberOfVariants;
            }
            set
            {
                m_NumberOfVariants = value;
            }
        }

        public Variant DefaultVariant
        {
            get
            {
                if (!IsAssetChain)
                {
                    // The first variant marked as default, or null if none is marked.
                    return Variants.FirstOrDefault(v => v.IsDefault);
                }
                if (AssetChainStraightSegmentFamily != null)
                    return AssetChainStraightSegmentFamily.DefaultVariant;
                return null;
            }
        }

        /// <summary>
        /// Starts from the default variant and, when variants exist, looks up the saved active
        /// variant ID for this family's Id. A saved ID that no longer matches a variant is removed
        /// from the store and the default is used instead. Asset chains return the straight
        /// segment's active variant, or null if the segment is not found.
        /// </summary>
        public Variant GetActiveVariant()
        {
            if (!IsAssetChain)
            {
                Variant retVar = DefaultVariant;
                if (HasVariants)
                {
                    // Get the saved active variant.
                    Guid? activeVariantID = ActiveVariants.GetActiveVariantID(this.Id);

                    if (activeVariantID != null)
                    {
                        var savedVar = GetVariantWithID((Guid)activeVariantID);

                        // Check if the variant is still avaiable as a valid variant.
                        if (savedVar != null)
                        {
                            retVar = savedVar;
                        }
                        else
                        {
                            // Variant not found, so remove save variant and return the default variant.
                            ActiveVariants.RemoveActiveVariant(this.Id, (Guid)activeVariantID);
                            retVar = DefaultVariant;
                        }
                    }
                }

                return retVar;
            }
            if (AssetChainStraightSegmentFamily != null)
                return AssetChainStraightSegmentFamily.GetActiveVariant();
            return null;
        }

        public string ComponentDirectoryPath
        {
            get
            {
                // Empty when ComponentFilePath is empty; otherwise the folder of the resolved
                // component, which may be the unit-specific subfolder.
                string path = ComponentFilePath;
                if (string.IsNullOrEmpty(path)) return string.Empty;
                return System.IO.Path.GetDirectoryName(path);
            }
        }


        public Variant GetVariantWithName(string variantName)
        {
            if (!IsAssetChain)
            {
                // Name matching uses string equality, so it is ordinal and case-sensitive. For
                // asset chains the straight segment is used directly and must resolve.
                return Variants.FirstOrDefault(p => p.VariantName == variantName);
            }
            else
            {
                return AssetChainStraightSegmentFamily.GetVariantWithName(variantName);
            }
        }

        public Variant GetVariantWithID(Guid variantID)
        {
            if (!IsAssetChain)
            {
                return Variants.FirstOrDefault(p => p.ID == variantID);
            }
            else
            {
                return AssetChainStraightSegmentFamily.GetVariantWithID(variantID);
            }
        }

        /// <summary>
        /// Each block name is this family's Id, an underscore and the variant name; for an asset
        /// chain this renames the straight segment's variants with the chain's Id.
        /// </summary>
        public void GenerateVariantBlockNames()
        {
            foreach (Variant v in Variants)
            {
                v.BlockName = this.Id + "_" + v.VariantName;
            }
        }

        /// <summary>
        /// The category entry is removed only when the folder delete reports success, so a failed
        /// delete leaves the family registered.
        /// </summary>
        public virtual bool Delete()
        {
            bool deleted = FileUtil.DeleteDirectory(DirectoryPath, false, true);
            if (deleted && this.Category != null)
            {
                this.Category.RemoveFamily(this, true);
            }
            return deleted;
        }

        #endregion Methods

        #region Equality

        /// <summary>
        /// Variants are compared pairwise in order, so the same variants in a different order make
        /// the families unequal. Layers must be present on both or on neither before their values
        /// are compared.
        /// </summary>
        public bool Equals(Family otherFamily)
        {
            if (!base.Equals(otherFamily))
                return false;

            // These properties are skipped by the generic property comparison.
            string[] propNamesToIgnore =
            {
                "Thumbnail",
                "Component",
                "Unit",
                "PropertiesFullText"
            };
            if (!this.ObjectPropertiesEqual(otherFamily, propNamesToIgnore))
                return false;

            if (this.Variants.Count != otherFamily.Variants.Count)
                return false;

            for (int i=0; i<this.Variants.Count; i++)
            {
                Variant thisVar = this.Variants[i];
                Variant otherVar = otherFamily.Variants[i];
                if (!thisVar.Equals(otherVar))
                    return false;
            }

            if (!this.SimulationProperty.Equals(otherFamily.SimulationProperty))
                return false;

            if (this.HasLayerProperty != otherFamily.HasLayerProperty)
                return false;

            if (this.HasLayerProperty && !this.LayerProperty.Equals(otherFamily.LayerProperty))
                return false;

            if (!this.InstanceProperties.Equals(otherFamily.InstanceProperties))
                return false;

            return true;
        }

        #endregion Equality

        #region IDataCopier<FamilyData> Members

        /// <summary>
        /// Only the properties that FamilyData defines as writable are copied.
        /// </summary>
        public void CopyTo(FamilyData target)
        {
            DataSerializationHelper.CopyWritableProperties(typeof(FamilyData), this, target);
        }

        /// <summary>
        /// After the writable properties are copied, legacy data is migrated: the deprecated
        /// property dictionary is loaded into InstanceProperties, this family's copy is cleared,
        /// and the old descriptor texts are handed to the instance property model. The order
        /// matters, because the clear comes after the copy that filled DeprecatedProperties.
        /// </summary>
        public void CopyFrom(FamilyData source)
        {
            DataSerializationHelper.CopyWritableProperties(typeof(FamilyData), source, this);

            this.InstanceProperties.LoadOldDefinitionPropertiesFrom(source.DeprecatedProperties);

            if (this.DeprecatedProperties != null) this.DeprecatedProperties.Clear();

            this.InstanceProperties.SetAssetDescriptorData(source.DeprecatedDescriptorText,
                                                           true,
                                                           source.DeprecatedExtendedDescriptorText,
                                                           false);
        }

        #endregion

        #region IExpressionEvaluator Members
        [XmlIgnore]
        public Dictionary<string, WelmeRen.Utils.Misc.FactoryParameter> EvaluationParameters
        {
            // A new dictionary on every access, keyed by ParameterName, so a later parameter with
            // the same name replaces an earlier one. Without a string value converter the raw
            // expression is used; with one, the value is formatted by units type.
            get
            {
                var parameters = new Dictionary<string, WelmeRen.Utils.Misc.FactoryParameter>();
                if (FamilyParameters == null)
                    return parameters;

                foreach (var param in FamilyParameters)
                {
                    var factoryParam = new WelmeRen.Utils.Misc.FactoryParameter();
                    factoryParam.FactoryName = param.FactoryName;

                    if (WelmeRen.FactoryHost.Host.StringValueConverter == null)
                    {
                        factoryParam.ParameterValue = param.ParameterExpression;
                    }
                    else
                    {
                        factoryParam.ParameterValue = WelmeRen.FactoryHost.Host.StringValueConverter.ValueAsString(null, param.ParameterValue, param.ParameterUnitsType, true, true);
                    }
                    parameters[param.ParameterName] = factoryParam;
                }

                return parameters;
            }
        }

        /// <summary>
        /// Registers this family as the evaluator of its instance properties, so their expressions
        /// resolve through Evaluate.
        /// </summary>
        public void InitPropertiesEvaluator()
        {
            if (this.InstanceProperties != null)
                this.InstanceProperties.SetEvaluator(this);
        }

        /// <summary>
        /// Text that is not an expression comes back unchanged; otherwise the parameter dictionary
        /// is rebuilt, which can touch the disk through HasTwoUnitTypes.
        /// </summary>
        public string Evaluate(string expression)
        {
            if (!ExpressionParseUtils.IsExpression(expression))
                return expression;

            return ExpressionParseUtils.ParseExpression(expression, EvaluationParameters);
        }


        #endregion

        #region Referenced Familes

        /// <summary>
        /// Checks whether any of the referenced _families is in the specified status.
        /// </summary>
        public bool IsAnyReferencedFamilyInStatus(LiveState checkStatus)
        {
            // Reading ReferencedFamilies here can trigger a rebuild of the list.
            if (ReferencedFamilies == null || ReferencedFamilies.Count <= 0)
                return false;
            return ReferencedFamilies.Any(f => f.LiveState == checkStatus);
        }

        /// <summary>
        /// Reflects the last BuildReferencedFamilyList run and does not itself trigger a rebuild.
        /// </summary>
        [XmlIgnore]
        public bool IsAnyReferencedFamilyMissing => !_allReferncedFamiliesFound;

        [XmlIgnore]
        public FamilyCollection ReferencedFamilies
        {
            get
            {
                // if we've already searched and all family references are OK, avoid checking again
                if (_referencedFamilies != null && _allReferncedFamiliesFound)
                    return _referencedFamilies;

                // Create this before calling searchResult
                if (_referencedFamilies == null)
                    _referencedFamilies = new FamilyCollection();
               
                // Any exception from the build is swallowed and the list is returned as far as it
                // got, which may be empty or partial.
                try
                {
                    BuildReferencedFamilyList();
                }
                catch
                {
                    // "cancel" would cause this, do nothing
                }

                return _referencedFamilies;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance and all its referenced _families are ready to use.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is ready to use; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsReadyToUse
        {
            get
            {
                // A missing reference makes the family not ready, whatever its own state.
                if (!_allReferncedFamiliesFound)
                    return false;

                if (!IsSelfReadyToUse)
                    return false;

                if (ReferencedFamilies == null || ReferencedFamilies.Count <= 0)
                    return true;

                // Recurses into each referenced family, so one family that is not ready makes the
                // whole chain not ready.
                foreach (var f in ReferencedFamilies)
                {
                    if (!f.IsReadyToUse)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns the ratio of "Ready to use" completeness.
        /// </summary>
        [XmlIgnore]
        public double ReadyRatio
        {
            get
            {
                // With missing references the self ratio is cut to a third; for example, 0.6
                // becomes about 0.2.
                if (!_allReferncedFamiliesFound)
                    return SelfReadyRatio*SELF_READY_FACTOR; 

                if (ReferencedFamilies == null || ReferencedFamilies.Count <= 0)
                    return SelfReadyRatio;

                // Averages this family's ratio with every referenced family's ratio: self 1 with
                // references at 0.5 and 0 gives (1 + 0.5 + 0) / 3 = 0.5.
                double totalRatio = SelfReadyRatio;

                foreach (var fam in ReferencedFamilies)
                {
                    totalRatio += fam.ReadyRatio;

                }
                var ratioSingle = 1 + ReferencedFamilies.Count;
                return totalRatio / ratioSingle;
            }
        }

        /// <summary>
        /// Makes this family and all its referenced _families ready to use.
        /// </summary>
        /// <returns></returns>
        public bool MakeReadyToUse()
        {
            // Uses the flag from the last build, so a family already known to have missing
            // references fails before any work is done.
            if (!_allReferncedFamiliesFound)
                return false;

            if (!MakeSelfReadyToUse())
                return false;

            // Rebuilt here outside the try/catch that ReferencedFamilies uses, so errors from the
            // build reach the caller.
            BuildReferencedFamilyList();
            if (ReferencedFamilies == null || ReferencedFamilies.Count <= 0)
                return IsReadyToUse;

            foreach (var fam in ReferencedFamilies)
            {
                // Families that are already ready are skipped, and the loop stops at the first one
                // that cannot be made ready.
                if (fam.IsReadyToUse)
                    continue;
                if (!fam.MakeReadyToUse())
                    return false;
            }

            return IsReadyToUse;
        }

        /// <summary>
        /// Tells whether this family is ready to use. 
        /// </summary>
        [XmlIgnore]
        public virtual bool IsSelfReadyToUse => true;

        /// <summary>
        /// Returns the ratio of completeness of the readying process for this specific family.
        /// </summary>
        [XmlIgnore]
        protected virtual double SelfReadyRatio => 1;

        /// <summary>
        /// Makes this family ready to use.
        /// </summary>
        /// <returns></returns>
        protected virtual bool MakeSelfReadyToUse()
        {
            return true;
        }
        #endregion

        #region Internal Methods

        public void BuildReferencedFamilyList()
        {
            // Only asset chains have referenced families; for other families the list and flag are
            // left as they are.
            if (IsAssetChain)
            {
                // A missing style file marks references as missing and returns without clearing
                // the previous list.
                if (!File.Exists(ComponentFilePath))
                {
                    _allReferncedFamiliesFound = false;
                    return;
                }
                if (_referencedFamilies == null)
                    _referencedFamilies = new FamilyCollection();
                else
                    _referencedFamilies.Clear();

                // Segment family IDs are deduplicated, so segments using IDs A, A and B need two
                // families. The query is deferred and is enumerated again by Count.
                var styleGuids = GetChainingStyle().ChainSegments.Select(it => it.FamilyId).Distinct();
                var families = FactoryCore.AssetDataService.SearchResult(styleGuids);
                // Any shortfall, such as finding one family for two IDs, marks references as
                // missing, but the families that were found are still added.
                if (families.Count() != styleGuids.Count())
                {
                    _allReferncedFamiliesFound = false;
                }
                else
                {
                    _allReferncedFamiliesFound = true;
                }

                _referencedFamilies.AddRange(families);
            }
        }

        /// <summary>
        /// Takes an object and ignores anything that is not FamilyData. Files saved by V_2017 or
        /// later are left untouched.
        /// </summary>
        public static void FixDoubleStrings(object obj)
        {
            FamilyData familyData = obj as FamilyData;
            if (familyData == null) return;

            if (familyData.SavedByVersion.ToFactoryVersion() >= FactoryVersion.V_2017)
                return;

            foreach (InventorParameter parm in familyData.FamilyParameters)
            {
                // Only Distance, Angle and Volume parameters are rewritten; the names are compared
                // ordinally, so "distance" in lower case is not matched.
                if (string.Compare(parm.ParameterUnitsType, UnitsType.Distance.ToString(), StringComparison.Ordinal) != 0 && 
					string.Compare(parm.ParameterUnitsType, UnitsType.Angle.ToString(), StringComparison.Ordinal)    != 0 &&
                    string.Compare(parm.ParameterUnitsType, UnitsType.Volume.ToString(), StringComparison.Ordinal)   != 0)
                    continue;

                // Rewrites the stored number text into invariant-culture form through
                // ConvertDoubleStringToInvariantCulture.
                parm.ParameterValue = parm.ParameterValue.ConvertDoubleStringToInvariantCulture();
            }
        }

        #endregion Internal Methods
    }
}
