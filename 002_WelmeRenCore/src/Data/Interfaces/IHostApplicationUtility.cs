using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

using WelmeRen.Core.Data.FactoryDataModel;

namespace WelmeRen.Core.Data.Interfaces
{
    /// <summary>
    /// A collection of utilities designed to allow the Factory Data Library to access the Host CAD API while remaining CAD neutral.
    /// </summary>
    public interface IHostApplicationUtility
    {
        /// <summary>
        /// Returns a windows handle for the active Host CAD Application
        /// </summary>
        IntPtr MainWindowHandle { get; }

        /// <summary>
        /// Gets the document entity (the active document if the path is null) for a given layout file (local path resolution)
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        object FindExistingDocumentEntity(string filePath);

        /// <summary>
        /// Opens an existing document in the host application associated with a given file path, assumes that the file on disk is a valid
        /// CAD file.
        /// </summary>
        object OpenDocumentEntity(string filePath);

        /// <summary>
        /// Closes an existing document in the host application associated with a given file path, assumes that the file on disk is a valid
        /// CAD file.
        /// </summary>
        bool CloseDocumentEntity(object documentEntity);


        /// <summary>
        /// Invokes and waits for a given Host CAD affiliated Command to finish executing before returning
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        bool InvokeCommand(HostApplicationCommand command);

        /// <summary>
        /// Updates the host application view with the latest data, this is requried if objects are added, updated or removed from an open document.
        /// </summary>
        void UpdateView();

        /// <param name="filePath">Local Layout File Path</param>
        /// <param name="bUpdateIfOpen">Flag to indicate whether the already open layout should be updated from disk</param>
        /// <returns></returns>
        object OpenLayoutFile(string layoutFilePath, bool bUpdateIfOpen);

        /// <summary>
        /// Creates a layout file based on a template if supplied.
        /// </summary>
        /// <returns>The document entity associated with the new file</returns>
        object CreateLayoutFile(string filePath, string templateFilePath, bool bNewLayout);

        /// <summary>
        /// Retrieves the native active document entity.  This can be null if no document is active.
        /// </summary>
        object ActiveDocumentEntity
        {
            // Read-only, and may be null when no document is active. Check it before passing it to
            // methods documented as needing a non-null document, such as
            // GetFactoryModelFromCADLayout.
            get;
        }

        /// <summary>
        /// Checks whether the given Document Entity is a Factory Layout of the same domain as the current library. 
        /// </summary>
        /// <param name="documentEntity"></param>
        /// <returns></returns>
        bool IsFactoryLayoutFile(object documentEntity);

        /// <summary>
        /// Gets the SubLayout file path from the local project file. The subLayout VaultPathName might be vault path while the local layout file format is $image;path
        /// </summary>
        /// <param name="subLayoutNativeObject"></param>
        /// <returns></returns>
        string GetSubLayoutLocalFilePath(object parentDocumentEntity, object subLayoutNativeObject);

        /// <summary>
        /// Gets an object which will allow us to access an instance from both the UI and the API, i.e. a native object or it's key
        /// </summary>
        /// <param name="nativeObject"></param>
        /// <returns></returns>
        object GetAssetInstanceKey(object nativeObject);

        /// <summary>
        /// Select the instance in current active document according to the given key
        /// </summary>
        /// <param name="instanceKey">The instance unique key, represent an instance</param>
        void Select(object instanceKey);

        /// <summary>
        /// Unlike Select(object instanceKey), this overload takes entities rather than keys. Use
        /// the single-key overload for keys obtained from GetAssetInstanceKey.
        /// </summary>
        void Select(IEnumerable<object> entities);

        /// <summary>
        /// Selection and highlighting are kept apart. Clearing selections does not remove
        /// highlights; use ClearHighlights or RemoveHighlight for those.
        /// </summary>
        void ClearSelections();

        /// <summary>
        /// Highlight the instance in current active document according to the given key
        /// </summary>
        /// <param name="instanceKey">The instance unique key, represent an instance</param>
        void Highlight(object instanceKey);

        /// <summary>
        /// Remove highlight the instance in current active document according to the given key
        /// </summary>
        /// <param name="instanceKey">The instance unique key, represent an instance</param>
        void RemoveHighlight(object instanceKey);

        /// <summary>
        /// Clear all the highlighted instances in current active document
        /// </summary>
        void ClearHighlights();

        /// <summary>
        /// Start measuring a distance for a property, reporting back through the given callbacks
        /// </summary>
        /// <param name="ICmdCallback">The callbacks notified by the measure command</param>
        void MeasurePropertyDistance(ICommandCallbacks ICmdCallback);

        /// <summary>
        /// Cancel the running property distance measurement
        /// </summary>
        void CancelMeasureProperty();

        /// <summary>
        /// Get the bool value to show if current library can modify the active document.
        /// </summary>
        /// <returns></returns>
        bool IsActiveDocumentModifiable();

        /// <summary>
        /// Get the bool value to show if current library can proceed the VaultCommand(Check In, Open, Get and so on) in current environment.
        /// Currently, starts a r14 AutoCAD, and execute this function, it only returns false.
        /// If you open 18.2.3 AutoCAD, then execute checkin, it will return false. After, this function will return true.
        /// It is caused by different version of AutoCAD. So we have to wait until Autocad fully started when user want to Check In data.
        /// </summary>
        /// <returns></returns>
        bool CanVaultCommandBeExecuted();

        /// <summary>
        /// Lock the active document to write when associated factory module is running.
        /// </summary>
        IDisposable LockActiveDocument(string reason);

        /// <summary>
        /// Start the transaction to update asset instance.
        /// </summary>
        ITransactionWrapper StartTransaction(object nativeObject, string reason);

        /// <summary>
        /// Refresh the property palette
        /// </summary>
        void RefreshPropertyPalette();

        /// <summary>
        /// Show asset help document
        /// </summary>
        void AssetPropertyDoHelp();

        /// <summary>
        /// Show palettes browser help document
        /// </summary>
        void PalettesBrowserDoHelp();

        /// <summary>
        /// Get all Layers of all the Asset instances contained within a given Instance.  This method is useful for getting the Layers referenced by Nested Assets and Blocks. 
        /// </summary>
        /// <param name="instanceObject"></param>
        /// <returns></returns>
        IList<FactoryLayerModel> GetAllLayers(object instanceObject);

        /// <summary>
        /// Boolean property to indicate whether the asset instances can be rendered in 3D with the DisplayIn3D utility.
        /// </summary>
        /// <returns></returns>
        bool DisplayInCADSupported
        {
            // Read-only and set by the host. Check it before offering the DisplayIn3D utility,
            // since hosts that return false do not support rendering asset instances in 3D.
            get;
        }

        /// <summary>
        /// Show the windows as modal windows(no way to resize the windows and no minimize and maximize buttons)
        /// </summary>
        /// <param name="dialog"></param>
        void ShowModalWindow(Window dialog);

        /// <summary>
        /// Property to indicate whether the host appliation analytics is enabled
        /// </summary>
        /// <returns></returns>
        bool AnalyticsEnabled { get; }

        /// <summary>
        /// Property to indicate the host application product name
        /// </summary>
        /// <returns></returns>
        string ProductName { get; }

        /// <summary>
        /// Return the custom asset editor control
        /// </summary>
        /// <param name="assets"></param>
        /// <returns></returns>
        UIElement CustomAssetEditor(IList<FactoryAssetInstanceModel> assets);

        /// <summary>
        /// Set this to 'true' if your CAD application allows modifications to the Factory DataModel and subsequent writing to file
        /// </summary>
        bool CanModifyFactoryDataModel { get; }

        /// <summary>
        /// Supporting opening other Layout File in a Layout File? Mainly for Inventor Iterate
        /// </summary>
        bool SupportSubLayout { get; }
    }
}
