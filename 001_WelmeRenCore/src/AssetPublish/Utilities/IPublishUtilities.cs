using Inventor;
using System;
using System.Collections.ObjectModel;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;

namespace WelmeRen.Core.AssetPublish.Utilities
{
    /// <summary>
    /// Document helpers used during asset publishing. Call AddInventorServerObject before the
    /// methods that work on a Document so the utility has its InventorServerObject.
    /// </summary>
    public interface IPublishUtilities
    {
        /// <summary>
        /// The method is used to add the variable InventorServer object in the utility class.
        /// </summary>
        /// <param name="inventorServer">Inventor server.</param>
        void AddInventorServerObject(InventorServerObject inventorServer);

        /// <summary>
        /// Gets the thumbnail of the document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>The thumbnail of the document.</returns>
        string[] GetThumbnails(Document document);

        /// <summary>
        /// Writes a DWF of the document to dwfFilePath and returns whether it succeeded.
        /// </summary>
        bool GenerateDWF(Document document, string dwfFilePath);

        /// <summary>
        /// Determines whether document has a valid landing surface.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>Whether the document has a valid landing surface</returns>
        bool HasValidLandingSurface(Document document);

        /// <summary>
        /// Determines whether the document has variants.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>Whether the document has variants.</returns>
        bool HasVariants(Document document);

        /// <summary>
        /// Determines whether the document has descriptor.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>Whether the document has descriptor.</returns>
        bool HasDescriptor(Document document);

        /// <summary>
        /// Gets the descriptor text of the document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="descriptorText">Descriptor of the document</param>
        /// <param name="extendedDescriptorText">Extended Descriptor of the document</param>
        /// <returns>Whether the descriptor text exists in the document.</returns>
        bool GetDescriptorText(Document document, out string descriptorText, out string extendedDescriptorText);

        /// <summary>
        /// Gets the type of the component.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>The component type of the document.</returns>
        int GetComponentType(Document document);

        /// <summary>
        /// Sets the type of the component.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="componentType">Type of the component.</param>
        void SetComponentType(Document document, int componentType);

        /// <summary>
        /// Copies the assets files for publishing to the temp directory on the user's machine.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="familyName">Family name of the document.</param>
        /// <param name="familyFolder">Family folder.</param>
        string CopyAssetFiles(Document document, string familyName, string familyFolder);

        /// <summary>
        /// Uploads to the vault.
        /// </summary>
        /// <param name="fullFileName">Name of the full file.</param>
        bool UploadToVault(string fullFileName);

        /// <summary>
        /// Adds the variant data to the family.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="family">The family.</param>
        bool AddVariantDataToFamily(Document document, Family family);

        /// <summary>
        /// Adds the renamed parameter data to the family.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="family">The family.</param>
        bool AddRenamedParameterDataToFamily(Document document, Family family);

        /// <summary>
        /// Builds the DWG output path for a single variant from the family folder and family name.
        /// </summary>
        string Get2dAssetVariantOutputDwgFilePath(string strFamilyFolder, string strFamilyName, string variantName);

        /// <summary>
        /// Builds the DWG output path for the asset as a whole, with no variant.
        /// </summary>
        string Get2dAssetOutputDwgFilePath(string strFamilyFolder, string strFamilyName);

        /// <summary>
        /// Records document information for publishing, including whether 2D is published and the
        /// component type as an int, the same form GetComponentType returns.
        /// </summary>
        void WriteDocumentInfo(Document document, string FullFileName, bool IsPublish2D, int ComponentType);

        /// <summary>
        /// Removes files from the managed asset folder given in mgdAssetFolder.
        /// </summary>
        void DeleteUnwantedFiles(string mgdAssetFolder);

        /// <summary>
        /// Fills the caller's collection with the document's variants instead of returning a new
        /// one.
        /// </summary>
        void GetVariants(Document document, Collection<Variant> variants);

        /// <summary>
        /// Writes the given collection of variants to the document; together with GetVariants it
        /// forms a read/write pair.
        /// </summary>
        void SetVariants(Document document, Collection<Variant> variants);

        /// <summary>
        /// Fills the given data model from the document; SetAssetPropertiesDataModel writes it
        /// back.
        /// </summary>
        void GetAssetPropertiesDataModel(Document document, Data.FactoryDataModel.AssetPropertiesDataModel dataModel);

        void SetAssetPropertiesDataModel(Document document, Data.FactoryDataModel.AssetPropertiesDataModel dataModel);

        /// <summary>
        /// Returns the plan-view sketch the user supplied for 2D output.
        /// </summary>
        PlanarSketch GetUser2dPlanViewSketch(Document document);

    }
}
