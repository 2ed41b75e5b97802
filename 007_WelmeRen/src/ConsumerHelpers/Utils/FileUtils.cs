using System.Collections.Generic;
using System.IO;
using System.Web;
using WelmeRen.Core.Misc;

namespace ConsumerHelpers.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Reads the file's bytes and adds its name (x-ads-name, URL-encoded) and CRC (x-ads-meta-crc) to the
        /// metadata headers sent with them.
        /// </summary>
        public static byte[] GetFileBytesNameCRC(string fileName, IDictionary<string, string> metadata)
        {
            byte[] data = System.IO.File.ReadAllBytes(fileName);
            metadata["x-ads-name"] = HttpUtility.UrlEncode(Path.GetFileName(fileName));
            metadata["x-ads-meta-crc"] = CrcUtil.CalcCrc(fileName);
            return data;
        }
    }
}
