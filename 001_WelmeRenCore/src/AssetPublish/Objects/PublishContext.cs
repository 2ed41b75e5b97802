using System;
using System.Collections.Generic;
using System.Linq;
using WelmeRen.Web.Storage.IO;
using WelmeRen.Utils;

using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.Analytics;
using WelmeRen.Core.Data.FactoryDataModel;

namespace WelmeRen.Core.AssetPublish.Objects
{
    using System.IO;
    using System.Threading;

    using WelmeRen.Core.AssetVariant.ViewModels;
    using WelmeRen.Core.AssetService.Objects;
    using WelmeRen.Core.Data.AssetService.Objects;
    using WelmeRen.Core.Main;

    using Utilities;
    using AssetVariant;

    /// <summary>
    /// Holds the settings, input and output for the model.
    /// </summary>
    public class PublishContext
    {
        private readonly PublishSettings     m_PublishSettings;
        private readonly PublishInput        m_PublishInput;
        private readonly PublishOutput       m_PublishOutput;

        /// <summary>
        /// Ctor.
        /// </summary>
        public PublishContext()
        {
            // Input and output receive this context before the delegates are set, so their
            // constructors must not call the progress delegates.
            this.m_PublishSettings = new PublishSettings();
            this.m_PublishInput    = new PublishInput(this);
            this.m_PublishOutput   = new PublishOutput(this);

            // No-op defaults let publish code call every callback without a null check when no UI
            // is attached; assigning null later would bring back the NullReferenceException.
            this.UpdateProgressStepLabel = this.UpdateProgressStepLabelNoOp;
            this.StepForwardProgress     = this.UpdateProgressNoOp;
            this.UpdateVariantProgress   = this.UpdateVariantProgressNoOp;
            this.EnablePublishCancel     = this.EnablePublishCancelNoOp;
        }

        /// <summary>
        /// Gets the settings for the publish.
        /// </summary>
        public PublishSettings  PublishSettings
        {
            get
            {
                return m_PublishSettings;
            }
        }

        /// <summary>
        /// Gets the input for the publish.
        /// </summary>
        public PublishInput PublishInput
        {
            get
            {
                return m_PublishInput;
            }
        }

        /// <summary>
        /// Gets the output for the publish.
        /// </summary>
        public PublishOutput    PublishOutput
        {
            get
            {
                return m_PublishOutput;
            }
        }


        public bool InEditMode { get; set; }

        public CancellationToken CancelToken { get; set; }
        /// <summary>
        /// when designer does not like the 2D generation, we need to delete 2D files in the temporary directory.
        /// </summary>
        public string           TemporaryPublishDirectory { get; set; }

        public event EventHandler<VariantGenerationErrorArgs> VariantGenerationErrors;

        public void OnVariantGenerationErrors(object sender, VariantGenerationErrorArgs e)
        {
            // Every reported variant error cancels the publish before subscribers run; a handler
            // may set CancelPublish back to false to override that.
            e.CancelPublish = true;

            // The null check keeps raising the event without subscribers from throwing.
            if (VariantGenerationErrors != null)
            {
                VariantGenerationErrors(sender, e);
            }
        }


        /// <summary>
        /// Retrieves a value indicating whether error incurs when publishing variants, when such error occurs, publish has been cancelled
        /// </summary>
        public bool VariantPublishErrors
        {
            get; set;
        }

        #region UI thread update callbacks

        /// <summary>
        /// Gets or sets the external progress label update delegate attached.
        /// </summary>
        public UpdateProgressStepLabel      UpdateProgressStepLabel     { get; set; }

        private void UpdateProgressStepLabelNoOp(string label)
        {

        }

        /// <summary>
        /// Gets or sets the external progress update delegate attached.
        /// </summary>
        public StepForwardProgressDelegate  StepForwardProgress         { get; set; }

        /// <summary>
        /// Default progress update, does nothing.
        /// </summary>
        /// <param name="increaseRatio"></param>
        /// <param name="callbackData"></param>
        private void UpdateProgressNoOp(double increaseRatio, object callbackData)
        {

        }

        /// <summary>
        /// Gets or sets the external variant progress update delegate attached.
        /// </summary>
        public UpdateVariantProgressDelegate UpdateVariantProgress { get; set; }

        private void UpdateVariantProgressNoOp()
        {

        }

        /// <summary>
        /// Gets or sets the external publish cancel enabling delegate attached.
        /// </summary>
        public EnablePublishCancelDelagate  EnablePublishCancel     { get; set; }

        private void EnablePublishCancelNoOp(bool flag)
        {

        }

        #endregion

        #region Validations

        /// <summary>
        /// Validates if token has the access to publish target directory.
        /// </summary>
        public void CheckPublishDirectoryAccess()
        {
            // Throws a NullReferenceException if TargetDataSource has not been set.
            this.PublishInput.TargetDataSource.CheckPublishDirectoryAccess(this.PublishInput.OriginalFamily, this.PublishInput.AssetName, this.PublishInput.TargetCategoryLocalPath);
        }

        #endregion

        /// <summary>
        /// Publish a family to a data source.
        /// </summary>
        /// <param name="sourceDirectory">The source directory storing publish files.</param>
        public bool PublishAsset(string sourceDirectory, PublishProcessArg arg, Family family)
        {
            // Stays null for local targets, so local publishes pass no options to the data source.
            PublishOptions publishOptions = null;

            // add destination
            AnalyticsDataRecorder.QueueUpExtraDataForCommand(
                "destination",
                PublishInput.TargetDataSource.DataSourceType.ToString());

            // Options are built only for cloud and DM targets.
            if (PublishInput.PublishTargetType == PublishTargetType.CloudAssets ||
                PublishInput.PublishTargetType == PublishTargetType.DMAssets)
            {
                List<Property> properties = new List<Property>();
                // add properties
                PropertyGroup summaryPropertyGroup = this.PublishInput.InstanceProperties.SummaryPropertiesGroup(false);
                if (summaryPropertyGroup != null)
                {
                    foreach (Property property in summaryPropertyGroup.Properties)
                    {
                        properties.Add(new Property(property, true));
                    }
                }

                PropertyGroup projectPropertyGroup = this.PublishInput.InstanceProperties.ProjectPropertiesGroup(false);
                if (projectPropertyGroup != null)
                {
                    foreach (Property property in projectPropertyGroup.Properties)
                    {
                        properties.Add(new Property(property, true));
                    }
                }

                // The Select is lazy, so FamilyProperty objects are created only when the data
                // source enumerates the sequence.
                var indexedProperties = properties.Select(it => new FamilyProperty(it.InvariantName, it.Value, it.ExpressionResult));

                PropertyGroup customPropertyGroup = this.PublishInput.InstanceProperties.CustomPropertiesGroup(false);
                // Null rather than empty when there is no custom group, so consumers of
                // NonIndexedProperties must handle null.
                var nonIndexedProperties = customPropertyGroup == null ? null : customPropertyGroup.Properties.Select(it => new FamilyProperty(it.InvariantName, it.Value, it.ExpressionResult));

                publishOptions = new PublishOptions
                {
                    Availability = this.PublishInput.Shared ? Web.Storage.CaaS.CaasAvailabilityType.Plant : Web.Storage.CaaS.CaasAvailabilityType.Company,
                    ProductVersions = new[] { family.ConsumableByVersion },
                    ConnectorClassPath = this.PublishInput.ConnectorClassPath,
                    IndexedProperties = indexedProperties,
                    NonIndexedProperties = nonIndexedProperties,
                    IsPublish2D = this.PublishSettings.IsPublish2D
                };
            }

            if (this.PublishInput.IsRepublish)
            {
                // just in case we lost connection when publishing, so to republish the same asset multiple times (we don't really know if the publish has been interrupted or not)
                // the republish shouldd be idempotent.
                bool preserveExistingAlternativeRepresentations = this.PublishSettings.IsPublish2D && this.PublishSettings.Generate2D == Generate2D.PreserveExisting;

                // A republish replaces OriginalFamily and ignores AssetName and
                // TargetCategoryPath.
                return this.PublishInput.TargetDataSource.RepublishAsset(this.PublishInput.OriginalFamily, sourceDirectory, publishOptions, arg, preserveExistingAlternativeRepresentations);
            }

            return this.PublishInput.TargetDataSource.PublishAsset(this.PublishInput.AssetName, sourceDirectory, this.PublishInput.TargetCategoryPath, publishOptions, arg);
        }


        public void GenerateTempPublishDirectory()
        {
            // The new GUID folder keeps two publishes of the same asset name from sharing a temp
            // directory, e.g. %TEMP%\FactoryPublish\<guid>\Pump.
            string baseTmpDir = Path.Combine( Path.GetTempPath(), "FactoryPublish" );
            string tmpAssetName = Path.Combine(baseTmpDir, Guid.NewGuid().ToString());

            // AssetName must be set before this call; a null name makes Path.Combine throw.
            TemporaryPublishDirectory = Path.Combine(tmpAssetName, this.PublishInput.AssetName);
        }

        /// <summary>
        /// Validates if any setting in input is different, update to the current input
        /// </summary>
        /// <param name="settings">input settings need to validate</param>
        public void ValidatePublishSettings(PublishSettings settings)
        {
            // if settings is different than all input settings then update the settings to the first one 
            if (!PublishInput.DesignViewRepresentations.Contains(settings.DesignViewRepresentation)
                && PublishInput.DesignViewRepresentations.Count > 0)
            {
                // An unknown saved name falls back to the current setting, not to the first list
                // entry as ReadFromScript does; an empty list keeps the saved name unchanged.
                settings.DesignViewRepresentation = this.PublishSettings.DesignViewRepresentation;
            }

            if (!PublishInput.PositionalRepresentations.Contains(settings.PositionalRepresentation)
                && PublishInput.PositionalRepresentations.Count > 0)
            {
                settings.PositionalRepresentation = this.PublishSettings.PositionalRepresentation;
            }

            if (!PublishInput.LevelOfDetailRepresentations.Contains(settings.LevelOfDetailRepresentation)
                && PublishInput.LevelOfDetailRepresentations.Count > 0)
            {
                settings.LevelOfDetailRepresentation = this.PublishSettings.LevelOfDetailRepresentation;
            }

            // The Sketch getter returns an empty string unless Generate2D is FromSketch, so in
            // other modes the empty string is tested against the list.
            if (!PublishInput.Sketches.Contains(settings.Sketch)
                && PublishInput.Sketches.Count > 0)
            {
                settings.Sketch = this.PublishSettings.Sketch;
            }
        }

        /// <summary>
        /// Use the transcript recorded in script to update publish setttings and input
        /// </summary>
        /// <param name="transcriptXML">The XML string retrieved from Transcript string attribute</param>
        public void ReadFromScript(string transcriptXML)
        {
            // Null or empty transcripts leave settings and input untouched.
            if (string.IsNullOrEmpty(transcriptXML))
            {
                return;
            }

            PublishTranscript transcript =
                SerializableUtil.DeserializeFromString<PublishTranscript>(transcriptXML);

            if (transcript == null)
            {
                return;
            }

            // validate the information to make sure we don't get some thing not in list
            if (!PublishInput.DesignViewRepresentations.Contains(transcript.PublishSettings.DesignViewRepresentation)
                && PublishInput.DesignViewRepresentations.Count > 0)
            {
                // Names that are not in the current model fall back to the first list entry; an
                // empty list keeps the transcript value.
                transcript.PublishSettings.DesignViewRepresentation = this.PublishInput.DesignViewRepresentations[0];
            }

            if (!PublishInput.PositionalRepresentations.Contains(transcript.PublishSettings.PositionalRepresentation)
                && PublishInput.PositionalRepresentations.Count > 0)
            {
                transcript.PublishSettings.PositionalRepresentation = this.PublishInput.PositionalRepresentations[0];
            }

            if (!PublishInput.LevelOfDetailRepresentations.Contains(transcript.PublishSettings.LevelOfDetailRepresentation)
                && PublishInput.LevelOfDetailRepresentations.Count > 0)
            {
                transcript.PublishSettings.LevelOfDetailRepresentation = this.PublishInput.LevelOfDetailRepresentations[0];
            }

            if (!PublishInput.Sketches.Contains(transcript.PublishSettings.Sketch)
                && PublishInput.Sketches.Count > 0)
            {
                transcript.PublishSettings.Sketch = this.PublishInput.Sketches[0];
            }

            // Settings are validated before the copy, so the context never takes a representation
            // name that is not in the lists.
            transcript.PublishSettings.CopyTo(this.PublishSettings);

            this.PublishInput.AssetName = transcript.AssetName;
            this.PublishInput.AssetType = transcript.AssetType;

            this.PublishInput.TargetCategoryPath = transcript.TargetCategoryPath;
            // Only the root path is stored in the transcript, so the data source is resolved again
            // by path when read back.
            this.PublishInput.TargetDataSource = FactoryCore.AssetDataService.AssetDataSources.GetDataSourceByPath(transcript.DataSourceRootPath);
        }

        /// <summary>
        /// Write the current setting and input to a transcript 
        /// </summary>
        /// <returns>A serialized xml string</returns>
        public string WriteToScript()
        {
            PublishTranscript transcript = new PublishTranscript();

            this.PublishSettings.CopyTo(transcript.PublishSettings);
            transcript.AssetName = this.PublishInput.AssetName;
            transcript.AssetType = this.PublishInput.AssetType;
            transcript.TargetCategoryPath = this.PublishInput.TargetCategoryPath;
            // Throws if TargetDataSource is null.
            transcript.DataSourceRootPath = this.PublishInput.TargetDataSource.RootPath;

            return SerializableUtil.SerializeToString(transcript, SerializableUtil.XmlSettings.StructuredAndManualEncoding);
        }
    }
}
