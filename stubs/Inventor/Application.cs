// Stand-in for the CAD host's COM API (namespace Inventor): the application, its open documents,
// the transient object factories and the out-of-process server object. Plain in-memory state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;

namespace Inventor
{
    /// <summary>The running application also answers as the server object (its options, projects and file locations).</summary>
    public class Application : InventorServer
    {
        public Application()
        {
            Documents = new Documents(this);
            TransientGeometry = new TransientGeometry();
            TransientObjects = new TransientObjects();
        }

        public Documents Documents { get; }

        /// <summary>The document last opened or added visibly, or activated; null when none is open.</summary>
        public Document ActiveDocument { get; internal set; }

        public TransientGeometry TransientGeometry { get; }

        public TransientObjects TransientObjects { get; }

        /// <summary>When true the host asks no questions; the stand-in never prompts either way.</summary>
        public bool SilentOperation { get; set; }
    }

    /// <summary>
    /// The open documents, keyed by full file name. Open reads nothing from the file (the stand-in
    /// has no file format): a document starts empty and its content is added through the API.
    /// </summary>
    public class Documents : IEnumerable
    {
        private readonly Application m_application;
        private readonly List<Document> m_documents = new List<Document>();

        internal Documents(Application application)
        {
            m_application = application;
        }

        public int Count => m_documents.Count;

        public Document this[int Index] => m_documents[Index - 1];

        public Document Add(DocumentTypeEnum DocumentType, string TemplateFileName = "", bool CreateVisible = true)
        {
            return AddDocument(DocumentType, string.Empty, CreateVisible);
        }

        public Document Open(string FullFileName, bool OpenVisible = true)
        {
            if (string.IsNullOrEmpty(FullFileName))
                throw new ArgumentNullException(nameof(FullFileName));
            string fullName = Path.GetFullPath(FullFileName);
            Document document = m_documents.Find(d => string.Equals(d.FullFileName, fullName, StringComparison.OrdinalIgnoreCase));
            if (document != null)
            {
                if (OpenVisible)
                    m_application.ActiveDocument = document;
                return document;
            }
            if (!File.Exists(fullName))
                throw new FileNotFoundException("The document file does not exist.", fullName);
            string extension = Path.GetExtension(fullName).ToLowerInvariant();
            if (extension == ".ipt")
                return AddDocument(DocumentTypeEnum.kPartDocumentObject, fullName, OpenVisible);
            if (extension == ".iam")
                return AddDocument(DocumentTypeEnum.kAssemblyDocumentObject, fullName, OpenVisible);
            throw new NotSupportedException("Only part (.ipt) and assembly (.iam) documents can be opened: " + fullName);
        }

        public IEnumerator GetEnumerator() => m_documents.GetEnumerator();

        internal Application Application => m_application;

        internal void Remove(Document document)
        {
            m_documents.Remove(document);
            if (m_application.ActiveDocument == document)
                m_application.ActiveDocument = m_documents.Count > 0 ? m_documents[m_documents.Count - 1] : null;
        }

        private Document AddDocument(DocumentTypeEnum type, string fullName, bool visible)
        {
            Document document;
            if (type == DocumentTypeEnum.kPartDocumentObject)
                document = new PartDocument(m_application, fullName);
            else if (type == DocumentTypeEnum.kAssemblyDocumentObject)
                document = new AssemblyDocument(m_application, fullName);
            else
                throw new ArgumentOutOfRangeException(nameof(type));
            m_documents.Add(document);
            if (visible)
                m_application.ActiveDocument = document;
            return document;
        }
    }

    public class TransientGeometry
    {
        internal TransientGeometry()
        {
        }

        /// <summary>A new identity matrix.</summary>
        public Matrix CreateMatrix() => new Matrix();

        public Point CreatePoint(double XCoord = 0, double YCoord = 0, double ZCoord = 0) => new Point(XCoord, YCoord, ZCoord);
    }

    public class TransientObjects
    {
        internal TransientObjects()
        {
        }

        public ObjectCollection CreateObjectCollection(object Vector = null)
        {
            var collection = new ObjectCollection();
            if (Vector is IEnumerable items)
            {
                foreach (object item in items)
                    collection.Add(item);
            }
            return collection;
        }
    }

    /// <summary>A 1-based list of arbitrary objects.</summary>
    public class ObjectCollection : IEnumerable
    {
        private readonly List<object> m_items = new List<object>();

        internal ObjectCollection()
        {
        }

        public int Count => m_items.Count;

        public object this[int Index] => m_items[Index - 1];

        public void Add(object Item) => m_items.Add(Item);

        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }

    /// <summary>The host's out-of-process server object: options, projects and file locations.</summary>
    public interface InventorServerObject
    {
        GeneralOptions GeneralOptions { get; }

        DesignProjectManager DesignProjectManager { get; }

        FileLocations FileLocations { get; }
    }

    /// <summary>A plain server object; the host's side creates one when it runs without a user interface.</summary>
    public class InventorServer : InventorServerObject
    {
        public InventorServer()
        {
            GeneralOptions = new GeneralOptions();
            DesignProjectManager = new DesignProjectManager();
            FileLocations = new FileLocations(DesignProjectManager);
        }

        public GeneralOptions GeneralOptions { get; }

        public DesignProjectManager DesignProjectManager { get; }

        public FileLocations FileLocations { get; }
    }

    public class GeneralOptions
    {
        internal GeneralOptions()
        {
        }

        /// <summary>The display font name.</summary>
        public string TextAppearance { get; set; } = "Arial";

        /// <summary>The display font size in points.</summary>
        public float TextSize { get; set; } = 9f;
    }

    public class DesignProjectManager
    {
        internal DesignProjectManager()
        {
        }

        /// <summary>Null until the host sets a project.</summary>
        public DesignProject ActiveDesignProject { get; set; }
    }

    public class DesignProject
    {
        /// <param name="FullFileName">The project (.ipj) file whose library paths FileLocations lists.</param>
        public DesignProject(string FullFileName)
        {
            this.FullFileName = FullFileName;
        }

        public string FullFileName { get; }

        public string ContentCenterPath { get; set; }
    }

    public class FileLocations
    {
        private readonly DesignProjectManager m_projects;

        internal FileLocations(DesignProjectManager projects)
        {
            m_projects = projects;
        }

        /// <summary>
        /// The library paths of the active project file (ProjectPath entries of type Library);
        /// relative paths are resolved against the project file's folder. No project gives none.
        /// </summary>
        public void Libraries(out int LibraryCount, ref string[] LibraryNames, ref string[] LibraryPaths)
        {
            var names = new List<string>();
            var paths = new List<string>();
            DesignProject project = m_projects.ActiveDesignProject;
            if (project != null && File.Exists(project.FullFileName))
            {
                XPathNavigator root = new XPathDocument(project.FullFileName).CreateNavigator();
                XPathNodeIterator entries = root.Select("/InventorProject/ProjectPaths/ProjectPath[@pathtype='Library']");
                while (entries.MoveNext())
                {
                    string name = (string)entries.Current.Evaluate("string(PathName)");
                    string path = (string)entries.Current.Evaluate("string(Path)");
                    if (path.Length == 0)
                        continue;
                    names.Add(name);
                    paths.Add(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(project.FullFileName)), path)));
                }
            }
            LibraryCount = names.Count;
            LibraryNames = names.ToArray();
            LibraryPaths = paths.ToArray();
        }
    }
}
