/*
 * Holds what a download callback is given: context data supplied by the caller, an optional
 * progress-ratio handler, and a cancellation token.
 */
using ConsumerHelpers.Storage;
using ConsumerHelpers.Storage.Response.XML;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace WelmeRen.Web.Storage.IO
{


	public sealed class DownloadProcessArgument
	{
		public DownloadProcessArgument(object context, System.Threading.CancellationToken cancellationToken)
		{
			CallbackData = context;
			CancellationToken = cancellationToken;
		}

		public DownloadRatioDelegate DownloadRatioHandler { get; set; }

		public object CallbackData { get; set; }

		/// <summary>
		/// The token is set only by the constructor. The handler and the context data can be
		/// replaced after construction.
		/// </summary>
		public System.Threading.CancellationToken CancellationToken { get; private set; }
	}
}
