// Stands in for the Lucene.Net 2.9 API (Lucene.Net.Store) on top of Lucene.Net 4.8.
extern alias lucene48;
using System.IO;
using L48Store = lucene48::Lucene.Net.Store;

namespace Lucene.Net.Store
{
    /// <summary>An index directory; wraps a Lucene.Net 4.8 directory.</summary>
    public abstract class Directory
    {
        internal L48Store.Directory Inner { get; }

        protected internal Directory(L48Store.Directory inner)
        {
            Inner = inner;
        }

        public void Close()
        {
            Inner.Dispose();
        }
    }

    /// <summary>An index directory on the file system.</summary>
    public class FSDirectory : Directory
    {
        private FSDirectory(L48Store.FSDirectory inner) : base(inner)
        {
        }

        /// <summary>With create true the folder is made when absent.</summary>
        public static FSDirectory GetDirectory(DirectoryInfo dir, bool create)
        {
            if (create && !dir.Exists)
            {
                dir.Create();
            }
            return new FSDirectory(L48Store.FSDirectory.Open(dir));
        }

        public static FSDirectory GetDirectory(string path, bool create)
        {
            return GetDirectory(new DirectoryInfo(path), create);
        }
    }
}
