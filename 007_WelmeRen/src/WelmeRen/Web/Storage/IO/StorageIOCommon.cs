using WelmeRen.Web.Storage.Data;
using System;
using System.Net;
using System.Globalization;

namespace WelmeRen.Web.Storage.IO
{
	/// <summary>
	/// Shared setup for storage readers: builds the host info for the chosen environment, tunes the
	/// HTTP service point and proxy, then asks the subclass for the implementation.
	/// </summary>
	public abstract class StorageIOCommon
	{
		protected readonly StorageEnums.NitrogenEnvironment _targetEnvironment = StorageEnums.NitrogenEnvironment.Staging;
		protected readonly StorageEnums.ClientVersion _softwareVersion = StorageEnums.ClientVersion.FY11;

		abstract internal StorageIOComnImpl CreateStorageIOImpl(HostInfo hostInfo);
		abstract internal string GetHttpBaseUri(HostInfo hostInfo);
		internal StorageIOComnImpl StorageIOImpl
		{
			get;
			set;
		}

		public StorageIOCommon(StorageEnums.NitrogenEnvironment env, StorageEnums.ClientVersion clientVersion)
		{
			this._targetEnvironment = env;
			this._softwareVersion = clientVersion;
		}

		/// <summary>
		/// Returns false when no implementation is created or it reports no current public label.
		/// </summary>
		public virtual bool Initialize(bool disableAutoProxyDetection, bool allowSubscriptionOnlyContent)
		{
			// Work out the hostInfo for the datastore
			HostInfo hostInfo = GetHostInfo();

			System.Uri baseUri = new Uri(GetHttpBaseUri(hostInfo));
			// The connection limit applies to the service point for this base URI, so every
			// request to that host in the process shares the limit of 10.
			ServicePoint currentSp = ServicePointManager.FindServicePoint(baseUri);
			// Set service connection limit for upload/download
			currentSp.ConnectionLimit = 10;

			// Store the current proxy so it can be restored later.
			this.DefaultWebProxy = WebRequest.DefaultWebProxy;
			// The default proxy must be saved before this call, because passing false restores
			// whatever was saved here.
			SetAutoProxyDetectionStatus(disableAutoProxyDetection);

			// The implementation is created only after the proxy and connection settings are
			// applied.
			StorageIOImpl = CreateStorageIOImpl(hostInfo);

			if (StorageIOImpl == null)
			{
				return false;
			}
			StorageIOImpl.AllowSubscriptionContent = allowSubscriptionOnlyContent;
			// Non-null current label means we have access to our storage
			return StorageIOImpl.CurrentPublicLabel != null;
		}

		IWebProxy DefaultWebProxy
		{
			get;
			set;
		}

		/// <summary>
		/// True clears the process-wide default proxy. False puts back the proxy saved by
		/// Initialize, so calling this before Initialize restores null.
		/// </summary>
		public void SetAutoProxyDetectionStatus(bool disableAutoProxyDetection)
		{
			if (disableAutoProxyDetection)
			{
				// Disable Auto-detection
				WebRequest.DefaultWebProxy = null;
			}
			else
			{
				// just restore what you had
				WebRequest.DefaultWebProxy = this.DefaultWebProxy;
			}

		}

		internal HostInfo GetHostInfo()
		{
			HostInfo hostInfo = new HostInfo
			{
				TargetEnvironment = _targetEnvironment,
				SoftwareVersion = _softwareVersion,
				LanguageName = CultureInfo.CurrentUICulture.Name,
				RootId = "@root"
			};
			// Any other environment value leaves VersionFileHash and VersionFileId
			// unset.
			switch (_targetEnvironment)
			{
				case StorageEnums.NitrogenEnvironment.Dev:
					hostInfo.VersionFileHash = "OH6h";
					hostInfo.VersionFileId = "778dea21b8a1453c8807f9334b9c2719";
					break;
				case StorageEnums.NitrogenEnvironment.Staging:
					hostInfo.VersionFileHash = "X9w4NC";
					hostInfo.VersionFileId = "52d615bde0a347aa89d7df377150acac";
					break;
				case StorageEnums.NitrogenEnvironment.Production:
					hostInfo.VersionFileHash = "qEbeYh";
					hostInfo.VersionFileId = "eded3c29db7b4c078a08f408c085878b";
					break;
			}
			// The content library lives on the environment's storage service (SERVICE_INFO storageLocation).
			hostInfo.ServerHost = new Uri(new ConsumerHelpers.Settings(_targetEnvironment).SERVICE_INFO["storageLocation"]).Authority;
			return hostInfo;
		}
	}
}
