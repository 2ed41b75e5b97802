using Autodesk.ConsumerHelpers.Storage;
using Autodesk.ConsumerHelpers.Storage.Response.XML;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace WelmeRen.Web.Storage.IO
{


	/// <summary>
	/// Download progress callback; ratio is the share done, customData is the caller's own value
	/// passed through.
	/// </summary>
	public delegate void DownloadRatioDelegate(double ratio, string itemName, object customData);


	public sealed class DownloadProcessArgument
	{
		/// <summary>
		/// The token lets the caller cancel a running download; it is fixed once constructed.
		/// </summary>
		public DownloadProcessArgument(object context, System.Threading.CancellationToken cancellationToken)
		{
			CallbackData = context;
			CancellationToken = cancellationToken;
		}

		public DownloadRatioDelegate DownloadRatioHandler { get; set; }

		/// <summary>
		/// Passed back unchanged to the progress handler as customData.
		/// </summary>
		public object CallbackData { get; set; }

		public System.Threading.CancellationToken CancellationToken { get; private set; }
	}

	public interface IReader
	{
		IEnumerable<StoredItem> List(ResourceId folderId, ListType listType);

		IEnumerable<StoredItem> List(string parentFolderPath, ListType listType);

		IDictionary<string, StoredItem> List(ResourceId baseFolderId, bool recursive);

		IDictionary<string, StoredItem> List(string basePath, bool recursive);

		WebHeaderCollection GetFileHeaders(ResourceId folderId, ResourceId fileId);


		WebHeaderCollection GetFileHeaders(string serverFilePath);

		string GetFile(ResourceId folderId, ResourceId fileId, string localFilePath);

		string GetFile(string serverPath, string localFilePath);

		void GetFile(ResourceId folderId, ResourceId fileId, Stream outputStream);

		void GetFile(string serverPath, Stream outputStream);

		Stream GetFileStream(ResourceId folderId, ResourceId fileId, long startFrom);

		Stream GetFileStream(string serverPath, long startFrom);

		bool DownloadFolder(string serverFolderPath, string localFolderPath);

		bool DownloadFolder(ResourceId folderId, string localFolderPath);
	}
}
