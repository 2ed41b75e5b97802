// Stand-in for the CAD host's COM API (namespace Inventor): documents, component definitions,
// occurrences, work features, sketches and representations, as plain in-memory objects. There is no
// geometry engine: range boxes are what the host's side sets, and assemblies combine them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Inventor
{
    /// <summary>
    /// Models the host's documents and everything hung under them as in-memory objects. A part or
    /// assembly document builds its component definition, and that definition builds its parameter
    /// list, its work-feature and sketch collections and a representations manager. Placing a file
    /// as an occurrence goes through Documents.Open, which returns a document that is already open,
    /// so a file placed twice shares one definition. Each read of an assembly's RangeBox recomputes
    /// it from all eight corners of each occurrence's box, passed through that occurrence's Matrix.
    /// </summary>
    public enum DocumentTypeEnum
    {
        kPartDocumentObject = 1,
        kAssemblyDocumentObject = 2
    }

    public class Document
    {
        private readonly Application m_application;

        internal Document(Application application, DocumentTypeEnum type, string fullFileName)
        {
            m_application = application;
            DocumentType = type;
            FullFileName = fullFileName;
            UnitsOfMeasure = new UnitsOfMeasure(this);
            AttributeManager = new AttributeManager(this);
            AttributeSets = new AttributeSets();
        }

        public DocumentTypeEnum DocumentType { get; }

        /// <summary>Empty for a document added and never saved.</summary>
        public string FullFileName { get; }

        public UnitsOfMeasure UnitsOfMeasure { get; }

        public AttributeManager AttributeManager { get; }

        public AttributeSets AttributeSets { get; }

        public void Activate()
        {
            m_application.ActiveDocument = this;
        }

        /// <summary>
        /// SkipSave is ignored and nothing is written to disk: the document is only dropped from
        /// the open list, and the active document moves to the last one still open. The host, by
        /// contrast, may save or ask to save a changed document unless SkipSave is true.
        /// </summary>
        public void Close(bool SkipSave = false)
        {
            m_application.Documents.Remove(this);
        }

        internal Application Application => m_application;

        internal ComponentDefinition Definition { get; set; }
    }

    public class PartDocument : Document
    {
        internal PartDocument(Application application, string fullFileName)
            : base(application, DocumentTypeEnum.kPartDocumentObject, fullFileName)
        {
            Definition = new PartComponentDefinition(this);
        }

        public PartComponentDefinition ComponentDefinition => (PartComponentDefinition)Definition;
    }

    public class AssemblyDocument : Document
    {
        internal AssemblyDocument(Application application, string fullFileName)
            : base(application, DocumentTypeEnum.kAssemblyDocumentObject, fullFileName)
        {
            Definition = new AssemblyComponentDefinition(this);
        }

        public AssemblyComponentDefinition ComponentDefinition => (AssemblyComponentDefinition)Definition;
    }

    public abstract class ComponentDefinition
    {
        private readonly Document m_document;

        internal ComponentDefinition(Document document)
        {
            m_document = document;
            Parameters = new Parameters(document);
            WorkPlanes = new WorkPlanes();
            WorkAxes = new WorkAxes();
            WorkPoints = new WorkPoints();
            Sketches = new PlanarSketches();
            iMateDefinitions = new iMateDefinitions();
            RepresentationsManager = new RepresentationsManager();
            OwnRangeBox = new Box();
        }

        /// <summary>The document that holds this definition.</summary>
        public object Document => m_document;

        public Parameters Parameters { get; }

        public WorkPlanes WorkPlanes { get; }

        public WorkAxes WorkAxes { get; }

        public WorkPoints WorkPoints { get; }

        public PlanarSketches Sketches { get; }

        public iMateDefinitions iMateDefinitions { get; }

        public RepresentationsManager RepresentationsManager { get; }

        /// <summary>The extent in database units (cm).</summary>
        public abstract Box RangeBox { get; }

        internal Box OwnRangeBox { get; }
    }

    public class PartComponentDefinition : ComponentDefinition
    {
        internal PartComponentDefinition(Document document)
            : base(document)
        {
        }

        /// <summary>
        /// The part's own box; empty (all zero) until the host's side sets its MinPoint and MaxPoint.
        /// </summary>
        public override Box RangeBox => OwnRangeBox;
    }

    public class AssemblyComponentDefinition : ComponentDefinition
    {
        internal AssemblyComponentDefinition(Document document)
            : base(document)
        {
            Occurrences = new ComponentOccurrences(document);
        }

        public ComponentOccurrences Occurrences { get; }

        /// <summary>
        /// The box around every occurrence's range box placed by its transformation; without
        /// occurrences, the assembly's own (empty) box.
        /// </summary>
        public override Box RangeBox
        {
            get
            {
                Box result = null;
                foreach (ComponentOccurrence occurrence in Occurrences)
                {
                    Box box = occurrence.Definition.RangeBox;
                    foreach (double x in new[] { box.MinPoint.X, box.MaxPoint.X })
                        foreach (double y in new[] { box.MinPoint.Y, box.MaxPoint.Y })
                            foreach (double z in new[] { box.MinPoint.Z, box.MaxPoint.Z })
                            {
                                Point corner = occurrence.Transformation.Transform(new Point(x, y, z));
                                if (result == null)
                                    result = new Box(corner, corner);
                                else
                                    result.Extend(corner);
                            }
                }
                return result ?? OwnRangeBox;
            }
        }
    }

    public class ComponentOccurrences : IEnumerable
    {
        private readonly Document m_assembly;
        private readonly List<ComponentOccurrence> m_items = new List<ComponentOccurrence>();

        internal ComponentOccurrences(Document assembly)
        {
            m_assembly = assembly;
        }

        public int Count => m_items.Count;

        public ComponentOccurrence this[int Index] => m_items[Index - 1];

        /// <summary>Places the part or assembly file (opened without showing it) at Position.</summary>
        public ComponentOccurrence Add(string FullDocumentName, Matrix Position)
        {
            Document document = m_assembly.Application.Documents.Open(FullDocumentName, false);
            string baseName = Path.GetFileNameWithoutExtension(document.FullFileName);
            int number = 1;
            while (m_items.Exists(o => o.Name == baseName + ":" + number))
                number++;
            var occurrence = new ComponentOccurrence(baseName + ":" + number, document.Definition, Position ?? new Matrix());
            m_items.Add(occurrence);
            return occurrence;
        }

        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }

    public class ComponentOccurrence
    {
        internal ComponentOccurrence(string name, ComponentDefinition definition, Matrix transformation)
        {
            Name = name;
            Definition = definition;
            Transformation = transformation;
            AttributeSets = new AttributeSets();
        }

        public string Name { get; set; }

        public ComponentDefinition Definition { get; }

        public Matrix Transformation { get; set; }

        public AttributeSets AttributeSets { get; }
    }

    /// <summary>A 1-based collection whose items are found by position or by name.</summary>
    public abstract class NamedObjects<T> : IEnumerable where T : class
    {
        private readonly Func<T, string> m_nameOf;
        private readonly List<T> m_items = new List<T>();

        internal NamedObjects(Func<T, string> nameOf)
        {
            m_nameOf = nameOf;
        }

        public int Count => m_items.Count;

        /// <summary>Index is a 1-based position or a name.</summary>
        public T this[object Index]
        {
            get
            {
                if (Index is string name)
                    return Find(name) ?? throw new ArgumentException("No item is named '" + name + "'.", nameof(Index));
                int position = Convert.ToInt32(Index);
                if (position < 1 || position > m_items.Count)
                    throw new ArgumentOutOfRangeException(nameof(Index));
                return m_items[position - 1];
            }
        }

        public IEnumerator GetEnumerator() => m_items.GetEnumerator();

        internal T Find(string name) => m_items.Find(item => m_nameOf(item) == name);

        internal T AddItem(T item)
        {
            if (Find(m_nameOf(item)) != null)
                throw new ArgumentException("The name '" + m_nameOf(item) + "' is already used.");
            m_items.Add(item);
            return item;
        }
    }

    public class WorkPlane
    {
        public string Name { get; set; }
    }

    public class WorkPlanes : NamedObjects<WorkPlane>
    {
        internal WorkPlanes() : base(x => x.Name) { }

        public WorkPlane Add(string Name) => AddItem(new WorkPlane { Name = Name });
    }

    public class WorkAxis
    {
        public string Name { get; set; }
    }

    public class WorkAxes : NamedObjects<WorkAxis>
    {
        internal WorkAxes() : base(x => x.Name) { }

        public WorkAxis Add(string Name) => AddItem(new WorkAxis { Name = Name });
    }

    public class WorkPoint
    {
        public string Name { get; set; }
    }

    public class WorkPoints : NamedObjects<WorkPoint>
    {
        internal WorkPoints() : base(x => x.Name) { }

        public WorkPoint Add(string Name) => AddItem(new WorkPoint { Name = Name });
    }

    public class PlanarSketch
    {
        public string Name { get; set; }
    }

    public class PlanarSketches : NamedObjects<PlanarSketch>
    {
        internal PlanarSketches() : base(x => x.Name) { }

        public PlanarSketch Add(string Name) => AddItem(new PlanarSketch { Name = Name });
    }

    public class iMateDefinition
    {
        public string Name { get; set; }
    }

    public class iMateDefinitions : NamedObjects<iMateDefinition>
    {
        internal iMateDefinitions() : base(x => x.Name) { }

        public iMateDefinition Add(string Name) => AddItem(new iMateDefinition { Name = Name });
    }

    /// <summary>
    /// Each kind of representation starts with one named "Default", which is active; Activate on
    /// another makes it the active one.
    /// </summary>
    public class RepresentationsManager
    {
        internal RepresentationsManager()
        {
            DesignViewRepresentations = new DesignViewRepresentations(this);
            LevelOfDetailRepresentations = new LevelOfDetailRepresentations(this);
            PositionalRepresentations = new PositionalRepresentations(this);
            DesignViewRepresentations.Add("Default").Activate();
            LevelOfDetailRepresentations.Add("Default").Activate();
            PositionalRepresentations.Add("Default").Activate();
        }

        public DesignViewRepresentations DesignViewRepresentations { get; }

        public LevelOfDetailRepresentations LevelOfDetailRepresentations { get; }

        public PositionalRepresentations PositionalRepresentations { get; }

        public DesignViewRepresentation ActiveDesignViewRepresentation { get; internal set; }

        public LevelOfDetailRepresentation ActiveLevelOfDetailRepresentation { get; internal set; }

        public PositionalRepresentation ActivePositionalRepresentation { get; internal set; }
    }

    public class DesignViewRepresentation
    {
        private readonly RepresentationsManager m_manager;

        internal DesignViewRepresentation(RepresentationsManager manager, string name)
        {
            m_manager = manager;
            Name = name;
        }

        public string Name { get; set; }

        public void Activate() => m_manager.ActiveDesignViewRepresentation = this;
    }

    public class DesignViewRepresentations : NamedObjects<DesignViewRepresentation>
    {
        private readonly RepresentationsManager m_manager;

        internal DesignViewRepresentations(RepresentationsManager manager) : base(x => x.Name)
        {
            m_manager = manager;
        }

        public DesignViewRepresentation Add(string Name) => AddItem(new DesignViewRepresentation(m_manager, Name));
    }

    public class LevelOfDetailRepresentation
    {
        private readonly RepresentationsManager m_manager;

        internal LevelOfDetailRepresentation(RepresentationsManager manager, string name)
        {
            m_manager = manager;
            Name = name;
        }

        public string Name { get; set; }

        public void Activate() => m_manager.ActiveLevelOfDetailRepresentation = this;
    }

    public class LevelOfDetailRepresentations : NamedObjects<LevelOfDetailRepresentation>
    {
        private readonly RepresentationsManager m_manager;

        internal LevelOfDetailRepresentations(RepresentationsManager manager) : base(x => x.Name)
        {
            m_manager = manager;
        }

        public LevelOfDetailRepresentation Add(string Name) => AddItem(new LevelOfDetailRepresentation(m_manager, Name));
    }

    public class PositionalRepresentation
    {
        private readonly RepresentationsManager m_manager;

        internal PositionalRepresentation(RepresentationsManager manager, string name)
        {
            m_manager = manager;
            Name = name;
        }

        public string Name { get; set; }

        public void Activate() => m_manager.ActivePositionalRepresentation = this;
    }

    public class PositionalRepresentations : NamedObjects<PositionalRepresentation>
    {
        private readonly RepresentationsManager m_manager;

        internal PositionalRepresentations(RepresentationsManager manager) : base(x => x.Name)
        {
            m_manager = manager;
        }

        public PositionalRepresentation Add(string Name) => AddItem(new PositionalRepresentation(m_manager, Name));
    }

    public class Point
    {
        internal Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }

    public class Box
    {
        internal Box()
            : this(new Point(0, 0, 0), new Point(0, 0, 0))
        {
        }

        internal Box(Point min, Point max)
        {
            MinPoint = new Point(min.X, min.Y, min.Z);
            MaxPoint = new Point(max.X, max.Y, max.Z);
        }

        public Point MinPoint { get; set; }

        public Point MaxPoint { get; set; }

        internal void Extend(Point p)
        {
            MinPoint = new Point(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }
    }

    /// <summary>
    /// A 4x4 transformation, row-major, with the translation in the last column. Starts as identity.
    /// </summary>
    public class Matrix
    {
        private readonly double[] m_cells = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        internal Matrix()
        {
        }

        public void GetMatrixData(ref double[] MatrixData)
        {
            if (MatrixData == null || MatrixData.Length < 16)
                MatrixData = new double[16];
            Array.Copy(m_cells, MatrixData, 16);
        }

        public void PutMatrixData(ref double[] MatrixData)
        {
            if (MatrixData == null || MatrixData.Length != 16)
                throw new ArgumentException("A matrix takes 16 values.", nameof(MatrixData));
            Array.Copy(MatrixData, m_cells, 16);
        }

        internal Point Transform(Point p)
        {
            double[] c = m_cells;
            return new Point(c[0] * p.X + c[1] * p.Y + c[2] * p.Z + c[3],
                             c[4] * p.X + c[5] * p.Y + c[6] * p.Z + c[7],
                             c[8] * p.X + c[9] * p.Y + c[10] * p.Z + c[11]);
        }
    }
}
