using System.Collections.Generic;
using System.Linq;
using ConsumerHelpers.Storage.Response.XML;
using File = ConsumerHelpers.Storage.Response.XML.File;

namespace WelmeRen.Web.Storage.CaaS
{
    /// <summary>
    /// CaaS file with a specific type.
    /// </summary>
    public class CaasTypedFile : System.Tuple<File, CaasBinaryType>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CaasTypedFile" /> class.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="type">The CaaS file type.</param>
        public CaasTypedFile(File file, CaasBinaryType type)
            : base(file, type)
        {
        }

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <value>
        /// The file.
        /// </value>
        public File File
        {
            get { return Item1; }
        }

        /// <summary>
        /// Gets the CaaS file type.
        /// </summary>
        /// <value>
        /// The CaaS file type.
        /// </value>
        public CaasBinaryType Type
        {
            get { return Item2; }
        }
    }

    /// <summary>
    /// CaaS typed file list.
    /// </summary>
    public class CaasTypedFileList : List<CaasTypedFile>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CaasTypedFileList" /> class.
        /// </summary>
        public CaasTypedFileList()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CaasTypedFileList" /> class.
        /// </summary>
        /// <param name="files">The files.</param>
        public CaasTypedFileList(IEnumerable<CaasTypedFile> files)
            : base(files)
        {
        }

        /// <summary>
        /// Gets the typed <see cref="File"/>.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>CaaS file.</returns>
        public File this[CaasBinaryType fileType]
        {
            get
            {
                // Returns null when no file has the type; with duplicates, the first one added
                // wins.
                return GetAll(fileType).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets all the files of the specified type.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <returns>CaaS files.</returns>
        public IEnumerable<File> GetAll(CaasBinaryType fileType)
        {
            // Deferred query: it reads the list each time it is enumerated, so changes made to the
            // list after the call still show up, and changing the list while enumerating throws.
            return this.Where(f => f.Type == fileType).Select(f => f.File);
        }
    }
}
