using System.Collections.Generic;

namespace WelmeRen.Server.CoreData
{
    /// <summary>
    /// The server's answer to a FactoryFileUploadUrlsRequestInfo: where and how to send each file.
    /// </summary>
    public class FactoryFileUploadUrlInfo
    {
        public List<FileUploadUrlInfo> UploadUrlInfos { get; set; }
    }

    public class FileUploadUrlInfo
    {
        public string FileName { get; set; }

        public string AbsoluteUrl { get; set; }

        public string HttpMethod { get; set; }
    }
}
