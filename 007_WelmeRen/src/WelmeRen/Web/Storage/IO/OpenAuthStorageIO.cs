/*
 * Supplies the OpenAuth-backed storage implementation for a given host and that host's HTTP base
 * URI. HostInfo carries the per-host details: server host, root id, version file data, language
 * and environment.
 */
namespace WelmeRen.Web.Storage.IO
{
    public class OpenAuthStorageIO : StorageIOComnWriter
        {
            public OpenAuthStorageIO(WelmeRen.Web.Storage.Data.StorageEnums.NitrogenEnvironment env, WelmeRen.Web.Storage.Data.StorageEnums.ClientVersion clientVersion)
                : base(env, clientVersion)
            {
            }

            // CREATE APIs
            internal override StorageIOComnImpl CreateStorageIOImpl(HostInfo hostInfo)
            {
                // No converter is passed yet, because the StorageIOComnImpl that acts as converter
                // exists only after this line.
                var ioObj = new OpenAuthIO(_targetEnvironment, null);
                var retVal = new StorageIOComnImpl(ioObj, ioObj, hostInfo, false);
                // Completes the cycle between the IO object and the impl. Path resolution through
                // the IO object cannot work before this assignment.
                ioObj.PathIdConverter = retVal;
                return retVal;
            }

            internal override string GetHttpBaseUri(HostInfo hostInfo)
            {
                // Always plain http, with the host followed by a single '/'.
                return string.Format("http://{0}/", hostInfo.ServerHost);
            }
        }

        internal class HostInfo
        {
            public string ServerHost { get; set; }

            public string RootId { get; set; }

            public string VersionFileHash { get; set; }

            public string VersionFileId { get; set; }

            public string LanguageName { get; set; }

            public WelmeRen.Web.Storage.Data.StorageEnums.NitrogenEnvironment TargetEnvironment { get; set; }

            public WelmeRen.Web.Storage.Data.StorageEnums.ClientVersion SoftwareVersion { get; set; }
        }
}
