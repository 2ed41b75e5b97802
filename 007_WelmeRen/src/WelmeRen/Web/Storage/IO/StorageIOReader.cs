using System;
using System.IO;
using WelmeRen.Web.Storage.Data;

namespace WelmeRen.Web.Storage.IO
{
    /// <summary>
    /// Settings for progress reporting and change recording during publishing; every field may be
    /// left null.
    /// </summary>
    public class PublishProcessArg
    {
        /// <summary>
        /// A default of 1.0 means that, unless set, each step reports a full unit of progress.
        /// </summary>
        public PublishProcessArg()
        {
            // Default value for CurrentFraction.
            CurrentFraction = 1.0;
        }

        #region Properties
        /// <summary>
        /// Event handler used to track progress.
        /// </summary>
        public StepForwardProgressDelegate StepForwardProgressHandler { get; set; }

        /// <summary>
        /// Callback data for StepForwardProgressHandler.
        /// Sometimes handler needs a context for use.
        /// </summary>
        public object CallbackData { get; set; }

        /// <summary>
        /// Whole progress is divided into many small steps.
        /// This property describes the fraction of current step in the whole progress.
        /// </summary>
        public double CurrentFraction { get; set; }

        /// <summary>
        /// It records the changes while publishing.
        /// </summary>
        public IStorageChangeRecorder StorageChangeRecorder { get; set; }

        /// <summary>
        /// This property is used to return diagnostic information of the process.
        /// </summary>
        public PublishInfoDelegate PublishInfoHandler { get; set; }

        /// <summary>
        /// Whether this call is a refresh task.
        /// </summary>
        public bool IsRefresh { get; set; }

        /// <summary>
        /// Receives the share of the upload done so far (the storage writer's progress).
        /// </summary>
        public UploadRatioDelegate PublishRatioHandler { get; set; }

        public double Ratio { get; set; }
        #endregion
    }

    /// <summary>
    /// Every helper here accepts a null arg, so callers can leave out progress reporting.
    /// </summary>
    public static class PublishProcessArgExtensions
    {
        #region Extension methods of PublishProcessArg
        
        /// <summary>
        /// Set the new fraction value to current fraction.
        /// </summary>
        /// <param name="arg">Publish process argument.</param>
        /// <param name="newValue">New fraction value.</param>
        public static void SetCurrentFraction(this PublishProcessArg arg, double newValue)
        {
            if (arg != null)
            {
                arg.CurrentFraction = newValue;
            }
        }

        /// <summary>
        /// Get current fraction value.
        /// </summary>
        /// <param name="arg">Publish process argument.</param>
        /// <returns>The current fraction value.</returns>
        public static double GetCurrentFraction(this PublishProcessArg arg)
        {
            if (arg == null)
            {
                // Return default value if there is no argument,
                return 1.0;
            }
            return arg.CurrentFraction;
        }

        /// <summary>
        /// Get StorageChangeRecorder object in the argument.
        /// </summary>
        /// <param name="arg">Publish process argument.</param>
        /// <returns>The object of StorageChangeRecorder.</returns>
        public static IStorageChangeRecorder GetStorageChangeRecorder(this PublishProcessArg arg)
        {
            if (arg == null)
            {
                return null;
            }
            return arg.StorageChangeRecorder;
        }

        /// <summary>
        /// Move forward a step of the track bar with current fraction of progress value.
        /// </summary>
        /// <param name="arg">Publish process argument.</param>
        public static void StepForwardProgress(this PublishProcessArg arg)
        {
            if (arg != null)
            {
                // Goes through the overload so that a missing handler is also a no-op.
                StepForwardProgress(arg, arg.CurrentFraction);
            }
        }

        /// <summary>
        /// Move forward a step of the track bar with custom fraction value.
        /// </summary>
        /// <param name="arg">Publish process argument.</param>
        /// <param name="increasedRatio">Increased fraction value.</param>
        public static void StepForwardProgress(this PublishProcessArg arg, double increasedRatio)
        {
            if (arg != null && arg.StepForwardProgressHandler != null)
            {
                arg.StepForwardProgressHandler(increasedRatio, arg.CallbackData);
            }
        }

        /// <summary>
        /// Out put a progress information.
        /// </summary>
        /// <param name="arg">Publish process argument.</param>
        /// <param name="messageFormat">Progress information.</param>
        /// <param name="messageArgs">Arguments of the progress info.</param>
        public static void PublishInfo(this PublishProcessArg arg, string messageFormat, params object[] messageArgs)
        {
            // The format and arguments are passed on unformatted; formatting is left to the
            // handler.
            if (arg != null && arg.PublishInfoHandler != null)
            {
                arg.PublishInfoHandler(messageFormat, messageArgs);
            }
        }

        /// <summary>
        /// Returns whether this is a refresh.
        /// </summary>
        /// <param name="arg">Publish process argument.</param>
        /// <returns></returns>
        public static bool IsRefresh(this PublishProcessArg arg)
        {
            if (arg == null)
            {
                return false;
            }
            return arg.IsRefresh;
        }
        #endregion
    }

    /// <summary>
    /// Public APIs for the read-only operations of Storage library.
    /// All read-only operations dedicate to a scenario — "downloading content from server and cache locally".
    /// Server storage is used as a media to reuse assets or projects amount different users.
    /// The server storage contains two kinds of objects — assets (e.g doors, bridges, etc) and projects. And
    /// These objects are packeted, uploaded, and downloaded according to different requirements.
    /// </summary>
    public abstract class StorageIOComnReader : StorageIOCommon, IStorageReader
    {
        #region Constructors

        public StorageIOComnReader(StorageEnums.NitrogenEnvironment env, StorageEnums.ClientVersion clientVersion) : base(env, clientVersion){ }
        #endregion Constructors

        #region IStorageReader
        public string GetCachePath(string serverPath)
        {
            return StorageIOImpl.GetCachePath(serverPath);
        }

        public bool Exists(string serverPath)
        {
            return StorageIOImpl.Exists(serverPath);
        }

        public bool DownloadFamily(Guid familyId, string localFolder, DownloadProcessArgument arg, bool useCache)
        {
            return StorageIOImpl.DownloadFamily(familyId, localFolder, arg, useCache);
        }

        public ServerFileInfo GetServerFileInfo(string serverPath)
        {
            return StorageIOImpl.GetServerFileInfo(serverPath);
        }

        public string GetFile(string serverPath, string localFolder, bool useCache)
        {
            return StorageIOImpl.GetFile(serverPath, localFolder, useCache);
        }

        public string GetFile(string serverPath, string localFolder, string localFileName, bool useCache)
        {
            return StorageIOImpl.GetFile(serverPath, localFolder, localFileName, useCache);
        }

        public void GetFile(string serverPath, Stream outputStream, bool useCache)
        {
            StorageIOImpl.GetFile(serverPath, outputStream, useCache);
        }

        public void GetFileAsync(string serverPath, string localFolder, bool useCache, GetFinishedDelegate finishedCallback, object callbackData)
        {
            StorageIOImpl.GetFileAsync(serverPath, localFolder, useCache, finishedCallback, callbackData);
        }

        public void GetFileAsync(string serverPath, Stream outputStream, bool useCache, GetFinishedDelegate finishedCallback, object callbackData)
        {
            StorageIOImpl.GetFileAsync(serverPath, outputStream, useCache, finishedCallback, callbackData);
        }
        #endregion IStorageReader
    }

    /// <summary>
    /// Public APIs for all write operations of Storage library.
    /// All write operations dedicate to a scenario — "sending content to server and publish it". 
    /// Server storage is used as a media to reuse assets or projects amount different users.
    /// The server storage contains two kinds of objects — assets (e.g doors, bridges, etc) and projects. And
    /// These objects are packeted, uploaded, and downloaded according to different requirements.
    /// </summary>
    public abstract class StorageIOComnWriter : StorageIOComnReader, IStorageWriter
    {
        #region Constructors

        public StorageIOComnWriter(StorageEnums.NitrogenEnvironment env, StorageEnums.ClientVersion clientVersion) : base(env, clientVersion){ }
        #endregion Constructors

        #region IStorageWriter
        public bool AddCategory(string parentCategoryPath, string newCategoryName, IStorageChangeRecorder storageChangeRecorder)
        {
            return StorageIOImpl.AddCategory(parentCategoryPath, newCategoryName, storageChangeRecorder);
        }

        /// <summary>
        /// The method name is misspelled; it is part of the public API and forwards to
        /// UpdateCategory.
        /// </summary>
        public bool UpdateCatetory(string categoryPath, string newCategoryName, IStorageChangeRecorder storageChangeRecorder)
        {
            return StorageIOImpl.UpdateCategory(categoryPath, newCategoryName, storageChangeRecorder);
        }

        public bool DeleteCategory(string categoryPath, IStorageChangeRecorder storageChangeRecorder)
        {
            return StorageIOImpl.DeleteCategory(categoryPath, storageChangeRecorder);
        }

        public bool AddFamily(string familyName, string assetFolder, string parentCategoryPath, PublishProcessArg arg)
        {
            return StorageIOImpl.AddFamily(familyName, assetFolder, parentCategoryPath, arg);
        }

        public bool UpdateFamily(string assetFolder, Guid familyId, PublishProcessArg arg)
        {
            return StorageIOImpl.UpdateFamily(assetFolder, familyId, arg);
        }

        public bool DeleteFamily(Guid familyId, IStorageChangeRecorder storageChangeRecorder)
        {
            return StorageIOImpl.DeleteFamily(familyId, storageChangeRecorder);
        }

        public bool AddConnectorClass(string localFilePath, IStorageChangeRecorder storageChangeRecorder)
        {
            return StorageIOImpl.AddConnectorClass(localFilePath, storageChangeRecorder);
        }

        public bool UpdateConnectorClass(string localFilePath, string serverFileName, IStorageChangeRecorder storageChangeRecorder)
        {
            return StorageIOImpl.UpdateConnectorClass(localFilePath, serverFileName, storageChangeRecorder);
        }

        public bool DeleteConnectorClass(string serverFileName, IStorageChangeRecorder storageChangeRecorder)
        {
            return StorageIOImpl.DeleteConnectorClass(serverFileName, storageChangeRecorder);
        }

        public bool IndexAssets(IStorageChangeRecorder storageChangeRecorder)
        {
            return StorageIOImpl.IndexAssets(storageChangeRecorder);
        }

        public bool UpdateListFile(IStorageChangeRecorder storageChangeRecorder)
        {
            return StorageIOImpl.UpdateListFile(storageChangeRecorder);
        }

        public bool UpdateTOCFile(IStorageChangeRecorder storageChangeRecorder)
        {
            return StorageIOImpl.UpdateTOCFile(storageChangeRecorder);
        }
        #endregion
    }
}
