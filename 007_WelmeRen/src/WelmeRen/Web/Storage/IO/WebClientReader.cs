/*
 * Downloads stored files over plain HTTP, addressing each file as the base URI followed by its id.
 * Only the id-based header, stream and file reads work; every listing, folder and path-based call
 * throws NotSupportedException. A full download first sends a HEAD request to learn
 * Content-Length. It then keeps opening ranged GETs from the current offset until that many bytes
 * are copied, retrying requests that fail with WebException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Diagnostics;
using ConsumerHelpers.Storage.Response.XML;
using WelmeRen.Core.Misc;
using WelmeRen.Web.Storage.Data;

namespace WelmeRen.Web.Storage.IO
{
	public class WebClientReader : IReader
	{
		string _baseUri;

		#region private WebClient
		/// <summary>
		/// WebClient whose every request asks for the bytes from a given offset to the end, so a
		/// download can resume after a short read.
		/// </summary>
		private class MyWebClient : WebClient
		{
			long m_startPos = 0;
			internal MyWebClient(long startPos)
			{
				m_startPos = startPos;
			}

			protected override WebRequest GetWebRequest(Uri address)
			{
				var httpReq = (HttpWebRequest)base.GetWebRequest(address);
				// A single-argument AddRange requests from that offset to the end of the file; it
				// is sent even when the offset is 0.
				httpReq.AddRange(this.m_startPos);
				return httpReq;
			}
		}
		#endregion

		public WebClientReader(string baseUri)
		{
			if (String.IsNullOrEmpty(baseUri))
				throw new ArgumentNullException("baseUir");
			_baseUri = baseUri;
		}

		public IEnumerable<StoredItem> List(ResourceId folderId, ListType listType)
		{
			throw new NotSupportedException();
		}

		public IEnumerable<StoredItem> List(string serverFolderPath, ListType listType)
		{
			throw new NotSupportedException();
		}

		public IDictionary<string, StoredItem> List(ResourceId parentFolderId, bool recursive)
		{
			throw new NotSupportedException();
		}

		public IDictionary<string, StoredItem> List(string basePath, bool recursive)
		{
			throw new NotSupportedException();
		}

		public WebHeaderCollection GetFileHeaders(ResourceId folderId, ResourceId fileId)
		{
			string uri = GetFileUri(fileId);
			// The counter is decremented before the test, so the WebException is rethrown only on
			// the fourth failure, after three retries.
			int retryCount = 3;
			while (true)
			{
				try
				{
					WebRequest request = WebRequest.Create(new Uri(uri));
					request.Method = "HEAD";
					using (WebResponse resource = request.GetResponse())
					{
						return resource != null ? resource.Headers : null;
					}
				}
				catch (WebException exc)
				{
					Trace.WriteLine(String.Format("Exception during GetFileHeaders on URI = {0}: {1}", uri, exc.Message));
					if (--retryCount < 0)
						throw;
					Trace.WriteLine(" -- Retrying");
				}
			}
		}

		public WebHeaderCollection GetFileHeaders(string serverFilePath)
		{
			throw new NotSupportedException();
		}

		public string GetFile(ResourceId folderId, ResourceId fileId, string localFilePath)
		{
			PathUtilities.EnsureDirectoryExists(Path.GetDirectoryName(localFilePath));
			// FileMode.Create overwrites any existing file at this path.
			using (FileStream fs = new FileStream(localFilePath, FileMode.Create))
				GetFile(folderId, fileId, fs);
			return localFilePath;
		}

		public string GetFile(string serverPath, string localFilePath)
		{
			throw new NotSupportedException();
		}

		public void GetFile(ResourceId folderId, ResourceId fileId, Stream outputStream)
		{
			WebHeaderCollection headers = GetFileHeaders(folderId, fileId);
			// The total size comes from the HEAD response; a missing Content-Length header makes
			// Int64.Parse throw.
			long contentLength = Int64.Parse(headers["Content-Length"]);
			long offset = 0;
			while (true)
			{
				// Each pass resumes at offset. For a 1000-byte file, a first stream yielding 600
				// bytes leaves offset at 600, and the next request starts from byte 600. After 400
				// more bytes, offset reaches 1000 and the loop ends.
				using (Stream stream = GetFileStream(folderId, fileId, offset))
				{
					long readCount = Utils.StreamMethods.CopyStream(stream, outputStream);
					offset += readCount;
					if (offset >= contentLength)
						break;
					// Without this check, a stream that keeps returning no bytes before the length
					// is reached would loop forever.
					if (readCount == 0)
						throw new IOException(String.Format("Stream ended at offset {0} of {1} bytes.", offset, contentLength));
				}
			}
		}

		public void GetFile(string serverPath, Stream outputStream)
		{
			throw new NotSupportedException();
		}

		public Stream GetFileStream(ResourceId folderId, ResourceId fileId, long startFrom)
		{
			string uri = GetFileUri(fileId);
			int retryCount = 3;
			Stream resultStream = null;
			using (WebClient webClient = new MyWebClient(startFrom))
			{
				while (true)
				{
					try
					{
						// Only opening the response is retried. The stream is returned still open,
						// and the caller must dispose it.
						resultStream = webClient.OpenRead(uri);
						break;
					}
					catch (WebException exc)
					{
						Trace.WriteLine(String.Format("Exception during FetchFileStream on URI = {0}: {1}", uri, exc.Message));
						if (--retryCount < 0)
							throw;
						Trace.WriteLine(" -- Retrying");
					}
				}
			}
			return resultStream;
		}

		public Stream GetFileStream(string serverPath, long startPosition)
		{
			throw new NotSupportedException();
		}

		public bool DownloadFolder(ResourceId folderId, string serverFolderPath, string localFolder)
		{
			throw new NotSupportedException();
		}

		public bool DownloadFolder(string serverPath, string localFolder)
		{
			throw new NotSupportedException();
		}

		public bool DownloadFolder(ResourceId folderId, string localFolder)
		{
			throw new NotSupportedException();
		}


		string GetFileUri(ResourceId fileId)
		{
			// This is plain concatenation, so the base URI must already end with a slash.
			return this._baseUri + fileId.Value;
		}
	}
}
