using System.Linq;
using ConsumerHelpers.Storage.Response.XML;

namespace WelmeRen.Web.Storage.Utils
{
    public static class ResponseMethods
    {
        /// <summary>
        /// The file of the listing with this name, or null.
        /// </summary>
        public static File GetFile(Response response, string fileName)
        {
            return response.Files == null ? null : response.Files.FirstOrDefault(it => it.name == fileName);
        }

        /// <summary>
        /// The folder of the listing with this name, or null.
        /// </summary>
        public static Folder GetFolder(Response response, string folderName)
        {
            return response.Folders == null ? null : response.Folders.FirstOrDefault(it => it.name == folderName);
        }
    }
}
