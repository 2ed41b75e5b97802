/*
 * Keeps a local cache of one server-hosted asset family in step with the server, using marker
 * files in the family's local directory as the state that survives restarts. A ready file is
 * written only once this family's files and every referenced family are in place. A downloading
 * flag whose name is unique to the running process marks work in progress. LiveState is computed
 * from these two files and the server's last-modified time. A download runs begin, adapter
 * download, then finish, or abort on failure or cancellation, and each step is broadcast through
 * FactoryCore.Messenger. A parent family listens for those messages so it can write its own ready
 * file when its last referenced family completes, and a separate data-contract type round-trips
 * asset identifiers as Base64 text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using WelmeRen.Core.Main;
using WelmeRen.Web.Storage.IO;
using WelmeRen.Core.Properties;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.AssetPublish.Objects;
using WelmeRen.Core.Misc;

namespace WelmeRen.Core.AssetService.Objects
{
    public class ServerFamily : Family
    {
        public const string CLOUD_READY_FILE = "_.ready";
        public const string PA_READY_FILE = "pa.ready";
        /// <summary>
        /// Empty until set. The Component getter treats empty as the cue to reload the name from
        /// the local family XML.
        /// </summary>
        private string m_componentName = string.Empty;
        /// <summary>
        /// Serialises DoDownloadFinishedWork when end messages from several referenced families
        /// arrive together, so only the first caller creates the ready file.
        /// </summary>
        private readonly object _syncObj = new object();

        /// <summary>
        /// Every server family is created as FamilyType.Live. Later server calls cast the adapter
        /// to ServerAssetDataAdapter, so the adapter passed here must be of that type.
        /// </summary>
        public ServerFamily(AssetDataAdapter dataAdapter)
            : base(dataAdapter, FamilyType.Live)
        {
        }

        /// <summary>
        /// Uses the write time of the ready file. That file is created as the last step of a
        /// completed download, so this is when the cache became complete.
        /// </summary>
        public DateTime TimeDownloadedUtc
        {
            get
            {
                return new FileInfo(this.ReadyFilePath).LastWriteTimeUtc;
            }
        }

        /// <summary>
        /// Measured from now, so the value grows on every read. LiveState compares only its whole
        /// Days part.
        /// </summary>
        public TimeSpan TimeSpanFromLastModified
        {
            get
            {
                return DateTime.UtcNow - this.TimeLastModifiedUtc;
            }
        }

        /// <summary>
        /// Checks are made in this order: usable cache, then this process's downloading flag, then
        /// the age on the server.
        /// </summary>
        public override LiveState LiveState
        {
            get
            {
                LiveState result = LiveState.Available;
                if (this.IsReadyToUse)
                {
                    // Gives Updated if the server changed after the ready file was written, for
                    // example ready file 3 days old and server change 1 day old. A referenced
                    // family in the Updated state also makes this parent Updated.
                    if (this.TimeDownloadedUtc < this.TimeLastModifiedUtc || IsAnyReferencedFamilyInStatus(LiveState.Updated))
                    {
                        result = LiveState.Updated;
                    }
                    else
                    {
                        result = LiveState.Ready;
                    }
                }
                else
                {
                    if (this.IsDownloading)
                    {
                        result = LiveState.Downloading;
                    }
                    else
                    {
                        // For a family not in the cache, the age since the server's last change
                        // picks the state. For example, 13 days gives NewAdded and 14 days gives
                        // Available, because only whole days are compared against NewAssetDays.
                        result = this.TimeSpanFromLastModified.Days < ServerFamily.NewAssetDays ? LiveState.NewAdded : LiveState.Available;
                    }
                }
                return result;
            }
        } 

        #region Download Related

        private string ReadyFilePath
        {
            get
            {
                return Path.Combine(this.DirectoryPath, CloudFamilyDownloadSettings.ReadyFileName);
            }
        }

        protected void CreateReadyFile()
        {
            // File.Create makes an empty file or overwrites an existing one, which also refreshes
            // its write time. The using block closes the handle at once so the marker is not left
            // locked.
            using (File.Create(this.ReadyFilePath)) { }
            // Raised after every marker change so listeners re-read LiveState, which is derived
            // from these files.
            OnLiveStateUpdated();
        }

        protected void DeleteReadyFile()
        {
            // The existence check also stops File.Delete from throwing when the family directory
            // itself is missing.
            if (File.Exists(this.ReadyFilePath))
            {
                File.Delete(this.ReadyFilePath);
            }
            OnLiveStateUpdated();
        }

        protected bool IsReadyInLocal
        {
            get { return File.Exists(this.ReadyFilePath); }
        }

        private const string DOWNLOADING_FLAG_PREFIX = "__.downloading.";

        /// <summary>
        /// Static, so the suffix is chosen once per process from a GUID's hash, which may be
        /// negative. A flag left behind by another process or an earlier run has a different name
        /// and is not seen as a running download here.
        /// </summary>
        private static string DOWNLOADING_FLAG_FILE = DOWNLOADING_FLAG_PREFIX + Guid.NewGuid().GetHashCode();

        private string DownloadingFlagFilePath
        {
            get
            {
                return Path.Combine(this.DirectoryPath, DOWNLOADING_FLAG_FILE);
            }
        }

        protected void CreateDownloadingFlag()
        {
            using (File.Create(this.DownloadingFlagFilePath)) { }
            OnLiveStateUpdated();
        }

        protected void DeleteDownloadingFlag()
        {
            if (File.Exists(this.DownloadingFlagFilePath))
            {
                File.Delete(this.DownloadingFlagFilePath);
            }
            OnLiveStateUpdated();
        }

        protected bool IsDownloading
        {
            // Only this process's flag name is checked, so a stale flag from another run does not
            // report Downloading.
            get { return File.Exists(this.DownloadingFlagFilePath); }
        }


        #endregion

        #region Connector related
        public bool HasConnectorClass
        {
            get
            {
                // True for any non-empty value. The setter is internal, so only this assembly
                // assigns it.
                return !string.IsNullOrEmpty(this.ConnectorClass);
            }
        }
        public string ConnectorClass
        {
            get;
            internal set;
        }
        #endregion


        #region Family Members

        [XmlIgnore]
        public override string FilePath
        {
            get
            {
                return this.FamilyXMLFilePath;
            }
        }

        [XmlIgnore]
        public override string DirectoryPath
        {
            get
            {
                // Asked of the adapter on every access and not cached, so every marker path
                // follows the adapter's current mapping.
                return this.DataAdapter.GetFamilyLocalPath(this);
            }
        }

        /// <summary>
        /// Prefers the server-side file and falls back to the copy in the family directory. Gives
        /// an empty string when neither exists.
        /// </summary>
        private string _DwfFilePath
        {
            get
            {
                //base.DwfFilePath is the DWF path from server, localPath is the DWF path from local
                string serverPath = base.DwfFilePath;
                string localPath = Path.Combine(this.DirectoryPath, DwfFileName);

                if (File.Exists(serverPath))
                {
                    return serverPath;
                }
                else if (File.Exists(localPath))
                {
                    return localPath;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public override string DwfFilePath
        {
            get
            {
                // If no preview is found, a preview download is requested and the lookup is
                // repeated. The result can still be empty if that download produced no file.
                if (string.IsNullOrEmpty(this._DwfFilePath))
                {
                    this.DownloadDwfPreview();
                }
                return this._DwfFilePath;
            }
        }

        public override bool Has2DRepresentation
        {
            get
            {
                // Requires the adapter to be a ServerAssetDataAdapter, otherwise the cast throws
                // InvalidCastException.
                return ((ServerAssetDataAdapter)this.DataAdapter).Has2DRepresentation(this);
            }
        }

        public override string FamilyXMLFilePath
        {
            get
            {
                return Path.Combine(this.DirectoryPath, FamilyXmlFileName);
            }
        }

        // The component name is referenced by commands which demand the assetModelInfo, for example Guide Marks palette.
        public override string Component
        {
            get
            {
                // Lazy load happens only when the ready file exists. While the XML supplies no
                // component name, each read parses the XML again.
                if (this.IsReadyInLocal && string.IsNullOrEmpty(m_componentName))
                {
                    UpdateServerFamilyFromLocal();
                }

                return m_componentName;
            }
            set
            {
                this.m_componentName = value;
            }
        }

        #endregion

        #region Download

        /// <summary>
        /// Download files the family needed.
        /// </summary>
        public void Download()
        {
            Download(CancellationToken.None);
        }

        /// <summary>
        /// Download files the family needed but allow the download to be cancelled.
        /// </summary>
        /// <param name="token"></param>
        internal void Download(CancellationToken token)
        {
            // Returns quietly rather than starting a second download while this process's flag is
            // present.
            if(this.LiveState == LiveState.Downloading)
            {
                return;
            }

            try
            {
                // Check if the download directory exist
                // In some cases, foldes under the root download folder are manually deleted
                PathUtilities.EnsureDirectoryExists(this.DirectoryPath);
            }
            catch (Exception ex)
            {
                throw new DownloadFailedException(string.Format(CultureInfo.CurrentCulture, Resource.IDS_ASSETBROWSER_DOWNLOAD_DIRECTORY_ERROR, this.DirectoryPath), ex) { Family = this, TargetPath = this.DirectoryPath };
            }
            try
            {
                // Order matters: DownloadBegun invalidates the cache and sets the flag, and
                // DownloadFinished clears the flag before it may write the ready file.
                DownloadBegun();

                this.DownloadImp(new DownloadProcessArgument(this, token));                

                DownloadFinished();
            }
            catch (Exception ex)
            {
                // Cancellation wins over failure only when the token was actually signalled. Any
                // other exception takes the failure path even if it came from the adapter.
                if (token.IsCancellationRequested)
                {
                    DownloadCanceled();
                    // Throws OperationCanceledException, so DownloadFailed and the wrapping below
                    // are skipped. Under DownloadAsync the task was started without this token, so
                    // it ends Faulted and the error report finds no DownloadFailedException to
                    // show.
                    token.ThrowIfCancellationRequested(); // token holder is the caller, so we need to notify it.
                }

                // If the download fails, do not open the file
                DownloadFailed();
                // Every non-cancel failure, including a DownloadFailedException from the adapter,
                // is wrapped again with this family and its directory attached.
                throw new DownloadFailedException(Resource.IDS_ASSETBROWSER_DOWNLOAD_UNEXPECTED_ERROR, ex) { Family = this, TargetPath = this.DirectoryPath };
            }
        }

        /// <summary>
        /// Kick off an async download operation.
        /// </summary>
        public void DownloadAsync()
        {
            // Only the newest call's source is kept in the field. CancelDownloadAsync therefore
            // reaches only the most recent download.
            if (m_downloadCancelTokenSource != null)
            {
                m_downloadCancelTokenSource.Dispose();
            }
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken token = cts.Token;
            m_downloadCancelTokenSource = cts;
            Task task = Task.Factory.StartNew(() => Download(token));
            m_downloadTask = task;
            // The report runs only on fault, on the caller's synchronization context, which
            // FromCurrentSynchronizationContext requires to exist when this method is called. The
            // second continuation then runs whatever the outcome.
            task.ContinueWith((t) => ReportDownloadAsyncFailure(t.Exception), CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext())
                          .ContinueWith((t) => 
                          {
                              // Clears and disposes only if the field still holds this call's
                              // source. A newer DownloadAsync call has already swapped in its own
                              // source and disposed this one, and it must not be overwritten.
                              if (Interlocked.CompareExchange(ref m_downloadCancelTokenSource, null, cts) == cts)
                              {
                                  cts.Dispose();
                              }
                              Interlocked.CompareExchange(ref m_downloadTask, null, task);
                          });
        }

        private void ReportDownloadAsyncFailure(AggregateException aggregateEx)
        {
            // Only the first DownloadFailedException is shown. Faults of any other type produce no
            // dialog.
            DownloadFailedException ex = aggregateEx.InnerExceptions.OfType<DownloadFailedException>().FirstOrDefault();
            if (ex != null)
            {
                FactoryCore.DialogService.ShowErrorMessage(this, ex, String.Empty, Resource.IDS_ASSETBROWSER_DOWNLOAD_FAILED_CAPTION,
                    System.Windows.MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Cancel the async operation
        /// </summary>
        public void CancelDownloadAsync()
        {
            if (m_downloadCancelTokenSource != null)
            {
                // Only signals the token. The download stops where the adapter observes it, and
                // Download then takes the cancel path.
                m_downloadCancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Wait until the async operation is completed.
        /// </summary>
        public void WaitDownloadAsyncComplete()
        {
            if (m_downloadTask != null)
            {
                // Copied to a local first because the completion continuation may null the field
                // at any moment. Wait rethrows a faulted task's error as an AggregateException.
                Task t = m_downloadTask;
                if (t != null)
                {
                    t.Wait();
                }
            }
        }

        /// <summary> 
        /// Download the actual implementation
        /// </summary>
        protected virtual void DownloadImp(DownloadProcessArgument arg)
        {
            // Progress callbacks from the adapter go to OnDownloadRatioChanged, which ignores
            // callbacks for other families.
            arg.DownloadRatioHandler = OnDownloadRatioChanged;

            ((ServerAssetDataAdapter)this.DataAdapter).DownloadFamily(this, arg);

            // The ready file was deleted in DownloadBegun, so this reload only happens for a
            // family with referenced families. Those families can become known from the downloaded
            // XML before the registration below.
            UpdateServerFamilyFromLocal();

            TryToRegisterReferencedDownloadEvents();

            // Referenced families are made ready one at a time on this thread, after this family's
            // own files. For a referenced ServerFamily that means a nested synchronous Download.
            foreach (var refFmly in this.ReferencedFamilies)
            {
                refFmly.MakeReadyToUse();
            }
        }

        /// <summary>
        /// Called when download ratio has been updated.
        /// </summary>
        /// <param name="ratio"></param>
        private void OnDownloadRatioChanged(double ratio, object callbackData)
        {
            // Filters by identity because the adapter may report ratios for other families through
            // the same handler.
            if (callbackData != this)
            {
                return;
            }

            this.m_downloadProgress = ratio;

            this.UpdateDownloadProgress();
        }

        public void DownloadDwfPreview()
        {
            // If the files are already in the local cache, do not read server data
            if (this.LiveState == LiveState.Ready)
            {
                return;
            }
            
            ((ServerAssetDataAdapter)this.DataAdapter).DownloadDwfPreview(this);
        }

        /// <summary>
        /// Ratio of the download progress
        /// </summary>
        [XmlIgnore]
        public double DownloadProgress
        {
            get
            {
                // Reported through the base ReadyRatio rather than m_downloadProgress directly.
                // After completion SelfReadyRatio reports 1.0.
                return this.ReadyRatio;
            }
        }

        private void UpdateDownloadProgress()
        {
            OnLiveStateUpdated();
            // Parents registered in TryToRegisterReferencedDownloadEvents listen for this message
            // to refresh their own progress.
            FactoryCore.Messenger.NotifyColleagues("CloudFamilyDownloadProgressUpdated", FactoryCore.AssetDataService, this);
        }

        /// <summary>
        /// Finish final task after download completed.
        /// </summary>
        protected virtual void DoDownloadFinishedWork()
        {
            // If the ready file already exists the work is done. This makes repeated calls from
            // several end messages harmless.
            if (this.IsReadyInLocal)
            {
                return;
            }

            // Waits while any referenced family is not ready. The last referenced family to finish
            // triggers this again through OnReferencedFamilyDownloadEnd.
            if (this.ReferencedFamilies.Any(f => !f.IsReadyToUse))
            {
                return;
            }

            CreateReadyFile(); // This must be the last operation after download is completed.

            // Now that the ready file exists, the reload passes its first check and fills this
            // object from the downloaded XML.
            UpdateServerFamilyFromLocal();
        }

        /// <summary>
        /// Called when family download is finished.
        /// </summary>
        private void DownloadFinished()
        {
            // The flag is removed before the ready check, so LiveState leaves Downloading even if
            // references are still outstanding.
            DeleteDownloadingFlag();

            DoDownloadFinishedWork();

            FactoryCore.Messenger.NotifyColleagues("FamilyDownloadEnd", FactoryCore.AssetDataService, this);
        }

        private void DownloadBegun()
        {
            DeleteReadyFile(); // Delete ready file to invalidate cache before the new download, so in case there is a cancel or fail operation, the possible corruption files will not be used in the future.
            // Once the ready file is gone and the flag is set, LiveState reports Downloading until
            // one of the finish or abort paths removes the flag.
            CreateDownloadingFlag();

            FactoryCore.Messenger.NotifyColleagues("FamilyDownloadBegin", FactoryCore.AssetDataService, this);

            // Registers here when the references are already known. DownloadImp tries again after
            // the XML may have added them.
            TryToRegisterReferencedDownloadEvents();
        }

        private void DownloadFailed()
        {
            // No ready file is written, so LiveState falls back to NewAdded or Available based on
            // the server's age.
            DeleteDownloadingFlag();

            FactoryCore.Messenger.NotifyColleagues("FamilyDownloadAbort", FactoryCore.AssetDataService, this);
        }

        private void DownloadCanceled()
        {
            DeleteDownloadingFlag();

            FactoryCore.Messenger.NotifyColleagues("FamilyDownloadAbort", FactoryCore.AssetDataService, this);
        }

        public MemoryStream DownloadThumbnail()
        {
            // The caller owns the returned stream and must dispose it.
            var memoryStream = new MemoryStream();
            ((ServerAssetDataAdapter)this.DataAdapter).DownloadThumbnail(this, memoryStream);
            memoryStream.Flush();
            // Rewound so the caller reads the thumbnail from its first byte.
            memoryStream.Position = 0;

            return memoryStream;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Update server family with local family member files.
        /// </summary>
        public virtual void UpdateServerFamilyFromLocal()
        {
            //(1)if family directory contain ready file
            //(2)if family is an assetchain family, it should contain referenced assetfamilies
            if (!this.IsReadyInLocal && !(this.ReferencedFamilies != null && this.ReferencedFamilies.Count > 0))
            {
                return;
            }

            // Check the family xml is successfully downloaded
            if (!File.Exists(this.FamilyXMLFilePath))
            {
                return;
            }

            // Deserialize from the file to the object
            Family obj = FamilySerializer.LoadFromFamilyXml(this.FamilyXMLFilePath);
            // A null result from the loader leaves the current properties unchanged.
            if (obj != null)
            {
                //Copy properties
                this.CopyDataFrom(obj);
            }
        }

        /// <summary>
        /// Convert FamilyXMLElement.FamilyType to display name.
        /// </summary>
        /// <returns></returns>
        public virtual string FamilyTypeDisplayName()
        {
            // Defaults to an empty name. Subclasses override it to supply one.
            return string.Empty;
        }

        /// <summary>
        /// It contains asset studio folder id and category name for CloudAssets.
        /// It contains portal api url defined in cloud resource file for PublishedAssets.
        /// </summary>
        public virtual string ServerCategoryPath
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// It indicates the publish target type of the server the family comes from.
        /// </summary>
        public virtual PublishTargetType ServerTargetType
        {
            get
            {
                // Defaults to CloudAssets unless a subclass overrides it.
                return PublishTargetType.CloudAssets;
            }
        }

        protected override Family GetAssetChainStraightSegment()
        {
            // No segment is produced until the ready file exists. A partly downloaded chain yields
            // null.
            if (!this.IsReadyInLocal)
            {
                return null;
            }

            return base.GetAssetChainStraightSegment();
        }

        /// <summary>
        /// Check if all the straight references has been downloaded and therefore ready to use.
        /// </summary>
        public override bool IsSelfReadyToUse
        {
            get
            {
                if (this.IsReadyInLocal)
                {
                    return true;
                }

                // An asset chain counts as ready without the ready file once its component, family
                // XML and thumbnail files all exist locally.
                if (this.IsAssetChain
                   && File.Exists(this.ComponentFilePath)
                   && File.Exists(this.FamilyXMLFilePath)
                   && File.Exists(this.ThumbnailFilePath))
                {
                    return true;
                }

                return false;
            }
        }
        
        protected override double SelfReadyRatio
        {
            get
            {
                if (this.IsReadyToUse)
                {
                    return 1.0;
                }

                // Between callbacks this returns the last ratio from OnDownloadRatioChanged, which
                // starts at 0.
                return this.m_downloadProgress;
            }
        }

        protected override bool MakeSelfReadyToUse()
        {
            try
            {
                if (this.IsReadyToUse)
                {
                    return true;
                }
                else
                {
                    // Downloads with no cancellation token. Any failure is caught below and
                    // reported only as false.
                    Download();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Referenced Download Events

        private void TryToRegisterReferencedDownloadEvents()
        {
            // The flag limits registration to once per instance, so handlers are not added twice
            // across DownloadBegun and DownloadImp.
            if (isReferencedDownloadEventRegistered)
            {
                return;
            }

            // A family without references has nothing to wait for, so no handlers are registered.
            if (this.ReferencedFamilies == null || this.ReferencedFamilies.Count <= 0)
            {
                return;
            }

            isReferencedDownloadEventRegistered = true;

            FactoryCore.Messenger.Register<Object>("FamilyDownloadEnd", FactoryCore.AssetDataService, OnReferencedFamilyDownloadEnd);
            FactoryCore.Messenger.Register<Object>("CloudFamilyDownloadProgressUpdated", FactoryCore.AssetDataService, OnReferencedFamilyDownloadProgressed);
        }

        private void OnReferencedFamilyDownloadEnd(object param)
        {
            if (this.ReferencedFamilies == null || this.ReferencedFamilies.Count <= 0)
            {
                return;
            }

            // Check the family xml is successfully downloaded
            if (!File.Exists(this.FamilyXMLFilePath))
            {
                return;
            }

            // Ignores the message if the ready file already exists, or if the references are not
            // all ready yet.
            if (this.IsReadyInLocal)
            {
                return;
            }

            if (!this.IsReadyToUse)
            {
                return;
            }

            Family stdFmly = param as Family;

            if (stdFmly == null)
            {
                return;
            }

            // Only end messages from this family's own references count. Messages from unrelated
            // families are dropped.
            if (!this.ReferencedFamilies.Contains(stdFmly))
            {
                return;
            }

            lock (_syncObj)
            {
                DoDownloadFinishedWork();
            }
        }

        private void OnReferencedFamilyDownloadProgressed(object param)
        {
            // Progress is only forwarded while this parent's own flag exists. Its rebroadcast can
            // in turn drive a grandparent.
            if (this.LiveState != LiveState.Downloading)
            {
                return;
            }

            if (this.ReferencedFamilies == null || this.ReferencedFamilies.Count <= 0)
            {
                return;
            }

            if (this.IsReadyToUse)
            {
                return;
            }

            Family stdFmly = param as Family;

            if (stdFmly == null || !this.ReferencedFamilies.Contains(stdFmly))
            {
                return;
            }

            this.UpdateDownloadProgress();
        }

        #endregion

        #region Constants

        /// <summary>
        /// Families changed on the server fewer than this many whole days ago report NewAdded when
        /// not cached.
        /// </summary>
        protected const int NewAssetDays = 14;
        private double m_downloadProgress;
        private Task m_downloadTask;
        private CancellationTokenSource m_downloadCancelTokenSource;
        private bool isReferencedDownloadEventRegistered;

        #endregion
    }

    #region ApiAssetId
    [DataContract]
    class ApiAssetId
    {
        [DataMember]
        internal string Name { get; set; }
        [DataMember]
        internal string ID { get; set; }
        [DataMember]
        internal string DataSourceLocation { get; set; }
        [DataMember]
        internal string DataSourceType { get; set; }
        [DataMember]
        internal string DataSourceName { get; set; }
        [DataMember]
        internal string DirectoryPath { get; set; }
        [DataMember]
        internal string ApiVersionNumber { get; set; }
        [DataMember]
        internal string VariantName { get; set; }

        /// <summary>
        /// Serialises the data members as XML without a declaration or indentation, then
        /// Base64-encodes the UTF-16 bytes. The result is text that ReadFromString turns back into
        /// an object.
        /// </summary>
        internal string WriteToString()
        {
            string tempCompData;

            try
            {
                StringWriter stringWriter = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
                using (var writer = XmlWriter.Create(stringWriter, new XmlWriterSettings() { Indent = false, OmitXmlDeclaration = true}))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(ApiAssetId));
                    serializer.WriteObject(writer, this);
                }
                tempCompData = System.Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(stringWriter.ToString()));

                return tempCompData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        internal static ApiAssetId ReadFromString(string xmlString)
        {
            ApiAssetId data = null;
            try
            {
                // Reverses WriteToString, so the input must be Base64 of UTF-16 XML. Invalid
                // Base64 throws FormatException, and the reader checks that the root element
                // matches the ApiAssetId contract name.
                string decodedString = System.Text.Encoding.Unicode.GetString(System.Convert.FromBase64String(xmlString));
                using (XmlReader reader = XmlReader.Create(new StringReader(decodedString)))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(ApiAssetId));
                    data = (ApiAssetId)serializer.ReadObject(reader, true);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return data;
        }
    }
    #endregion 
}
