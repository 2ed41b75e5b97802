/*
 * Gives the storage layer an HTTP reader rooted at the shared folder on the host's server, wrapped
 * in a StorageIOComnImpl.
 */
using System;
using WelmeRen.Web.Storage.Data;

namespace WelmeRen.Web.Storage.IO
{
	public class WebClientStorageReader : StorageIOComnReader
	{
		public WebClientStorageReader(StorageEnums.NitrogenEnvironment env, StorageEnums.ClientVersion clientVersion) : base(env, clientVersion)
		{}

		internal override StorageIOComnImpl CreateStorageIOImpl(HostInfo hostInfo)
		{
			WebClientReader reader = new WebClientReader(GetHttpBaseUri(hostInfo));
			return new StorageIOComnImpl(reader, null, hostInfo, true);
		}
		internal override string GetHttpBaseUri(HostInfo hostInfo)
		{
			// The trailing slash is needed because WebClientReader appends file ids directly.
			return String.Format("http://{0}/{1}/", hostInfo.ServerHost, @"shared");
		}
	}
}
