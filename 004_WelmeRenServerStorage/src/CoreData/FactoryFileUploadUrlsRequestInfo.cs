using System.Collections.Generic;

namespace WelmeRen.Server.CoreData
{
    /// <summary>
    /// Asks the server for one upload URL per listed file.
    /// </summary>
    public class FactoryFileUploadUrlsRequestInfo
    {
        public List<FactoryFileInfo> FactoryFileInfos { get; set; }
    }

    public class FactoryFileInfo
    {
        public string FileName { get; set; }

        public string CRC { get; set; }
    }
}
