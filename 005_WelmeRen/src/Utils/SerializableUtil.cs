/*
 * Wraps XmlSerializer with three shared stores: a cache of serializers keyed by type and by
 * whether [KnownType] types are added, a list of extra types that clears the cache when it grows,
 * and post-processors keyed by type. Each load deserializes, then walks the loaded object graph
 * and runs every action whose registered type the object is or derives from. Saving turns the
 * XmlSettings flags into writer settings and namespaces, serializes into a string writer that
 * reports the chosen encoding, then strips xsi:nil elements unless KeepNullNodes is set.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace WelmeRen.Utils
{
    /// <summary>
    /// Loads and saves XmlSerializer types from and to files, streams, readers and strings.
    /// Objects of a type that has post-processors get them run after every load.
    /// </summary>
    public static class SerializableUtil
    {
        /// <summary>
        /// How the XML is written. The single flags can be combined; the named presets are
        /// combinations of them.
        /// </summary>
        [Flags]
        public enum XmlSettings
        {
            /// <summary>
            /// Zero sets no flag: no declaration, no indentation and the default namespace
            /// declarations.
            /// </summary>
            NoIndentation = 0,
            /// <summary>Writes the &lt;?xml?&gt; declaration.</summary>
            XmlDeclaration = 1,
            /// <summary>Indents the elements.</summary>
            Indent = 2,
            /// <summary>Leaves out the xsi and xsd namespace declarations.</summary>
            NoNameSpace = 4,
            /// <summary>Never writes the declaration, even with XmlDeclaration.</summary>
            SkipManifest = 8,
            /// <summary>Keeps elements written as xsi:nil; without it they are dropped.</summary>
            KeepNullNodes = 16,
            /// <summary>Adds the types named by [KnownType] on the root type.</summary>
            UseKnownTypesAttribute = 32,
            /// <summary>Writes UTF-8 when no encoding is given.</summary>
            Utf8 = 64,
            /// <summary>Declares the xsi namespace even with NoNameSpace.</summary>
            XsiAttribute = 128,

            /// <summary>
            /// The presets hold no bits of their own and several are equal (CURRENT, ForReadWrite
            /// and others all equal Readable), so code cannot tell them apart at run time.
            /// </summary>
            IsIndentedXml = Indent,
            Readable = XmlDeclaration | Indent,
            IndentedUtf8 = XmlDeclaration | Indent | Utf8,
            CURRENT = Readable,
            ForReadWrite = Readable,
            StandardDataSaveSettings = Readable,
            StructuredSerializationIndented = Readable,
            StructuredAndManualEncoding = IndentedUtf8,
            UserCloudAssetStructure = Readable,
            UsePrivateFields = Readable,
            CurrentCultureIgnoreCase = Readable,
            /// <summary>
            /// Leaves out both the namespace declarations and the XML declaration; it has no Indent
            /// bit, so the output is not indented.
            /// </summary>
            WpfSerializerSettings = NoNameSpace | SkipManifest,
        }

        /// <summary>
        /// Shared by all serializers built after a type is added; access is guarded by locking the
        /// list itself.
        /// </summary>
        private static readonly List<Type> s_extraTypes = new List<Type>();
        /// <summary>
        /// One list per registered type; each list is locked when changed or copied, since the
        /// dictionary only makes adding the list thread-safe.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, List<Action<object>>> s_postProcessors = new ConcurrentDictionary<Type, List<Action<object>>>();
        /// <summary>
        /// Keyed by type plus the UseKnownTypesAttribute bit; the other flags do not change the
        /// serializer, so they share one entry.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<Type, bool>, XmlSerializer> s_serializers = new ConcurrentDictionary<Tuple<Type, bool>, XmlSerializer>();

        /// <summary>
        /// Adds types every serializer made from now on knows (e.g. the values of dictionaries).
        /// </summary>
        public static void AddExtraTypes(Type[] types)
        {
            lock (s_extraTypes)
            {
                // The cache is cleared so serializers made afterwards include the new types; a
                // serializer a caller already holds keeps its old set.
                s_extraTypes.AddRange(types.Where(t => !s_extraTypes.Contains(t)));
                s_serializers.Clear();
            }
        }

        /// <summary>
        /// Registers an action run on every object of the type (or a derived type) met in a
        /// loaded object graph.
        /// </summary>
        public static void AddPostProcessor(Type type, Action<object> postProcessor)
        {
            // GetOrAdd may run the factory more than once under contention, but only one list is
            // stored and returned, so every action lands in the same list.
            var list = s_postProcessors.GetOrAdd(type, t => new List<Action<object>>());
            lock (list)
            {
                list.Add(postProcessor);
            }
        }

        public static XmlSerializer GetSerializer(Type type, XmlSettings settings = XmlSettings.Readable)
        {
            bool known = (settings & XmlSettings.UseKnownTypesAttribute) != 0;
            return s_serializers.GetOrAdd(Tuple.Create(type, known), key =>
            {
                List<Type> extra;
                lock (s_extraTypes)
                {
                    // Copied under the lock so the factory never reads the list while
                    // AddExtraTypes changes it; the root type is left out, e.g. with extra types A
                    // and B, GetSerializer(A) passes only B.
                    extra = s_extraTypes.Where(t => t != type).ToList();
                }
                if (known)
                {
                    // Attributes created with a method name instead of a type have a null Type and
                    // are skipped.
                    extra.AddRange(type.GetCustomAttributes(typeof(KnownTypeAttribute), true)
                        .Cast<KnownTypeAttribute>().Where(a => a.Type != null).Select(a => a.Type));
                }
                // With no extra types the single-type constructor is used; otherwise the extras
                // are passed so the serializer accepts them as derived or contained types.
                return extra.Count == 0 ? new XmlSerializer(type) : new XmlSerializer(type, extra.ToArray());
            });
        }

        public static T Load<T>(string filePath)
        {
            // The file stays open until deserialization and post-processing finish.
            using (var stream = File.OpenRead(filePath))
            {
                return Load<T>(stream);
            }
        }

        /// <summary>
        /// Loads from a stream; an empty stream gives the default of T.
        /// </summary>
        public static T Load<T>(Stream stream)
        {
            // Null, or a seekable stream already at its end, gives default(T) instead of a
            // serializer error; an empty non-seekable stream still reaches Deserialize.
            if (stream == null || (stream.CanSeek && stream.Length - stream.Position == 0))
            {
                return default(T);
            }
            // Loads always use the serializer without [KnownType] types, whatever settings the
            // object was saved with.
            return PostProcess((T)GetSerializer(typeof(T)).Deserialize(stream));
        }

        public static T Load<T>(XmlReader reader)
        {
            // Unlike the stream overload, no empty-input check is made.
            return PostProcess((T)GetSerializer(typeof(T)).Deserialize(reader));
        }

        public static T DeserializeFromString<T>(string xml)
        {
            // Null or empty text gives default(T); whitespace-only text still goes on to
            // Deserialize.
            if (string.IsNullOrEmpty(xml))
            {
                return default(T);
            }
            using (var reader = new StringReader(xml))
            {
                return PostProcess((T)GetSerializer(typeof(T)).Deserialize(reader));
            }
        }

        public static void Save<T>(T obj, string filePath, XmlSettings settings = XmlSettings.Readable)
        {
            // The text is built with UTF-8 as its reported encoding, then written as UTF-8 without
            // a BOM, so a written declaration matches the file bytes.
            File.WriteAllText(filePath, SerializeToString(obj, settings, Encoding.UTF8), new UTF8Encoding(false));
        }

        public static string SerializeToString<T>(T obj, XmlSettings settings = XmlSettings.Readable, Encoding encoding = null)
        {
            // An explicit encoding wins over the Utf8 flag; with neither, the writer reports
            // StringWriter's default UTF-16, and that is the encoding a declaration names.
            if (encoding == null && (settings & XmlSettings.Utf8) != 0)
            {
                encoding = new UTF8Encoding(false);
            }
            // SkipManifest overrides XmlDeclaration: the declaration is written only when
            // XmlDeclaration is set and SkipManifest is not.
            var writerSettings = new XmlWriterSettings
            {
                Indent = (settings & XmlSettings.Indent) != 0,
                OmitXmlDeclaration = (settings & XmlSettings.XmlDeclaration) == 0 || (settings & XmlSettings.SkipManifest) != 0,
            };
            XmlSerializerNamespaces namespaces = null;
            if ((settings & XmlSettings.NoNameSpace) != 0)
            {
                namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // its default xsi and xsd declarations.
                namespaces.Add(string.Empty, string.Empty);
                if ((settings & XmlSettings.XsiAttribute) != 0)
                {
                    // With XsiAttribute the xsi prefix is declared again, so xsi:nil or xsi:type
                    // attributes use a prefix declared on the root.
                    namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                }
            }
            // For T = object the runtime type picks the serializer, e.g.
            // SerializeToString<object>(list) serializes as the list's own type; a null object
            // keeps object.
            Type type = typeof(T) == typeof(object) && obj != null ? obj.GetType() : typeof(T);
            using (var writer = new EncodedStringWriter(encoding))
            {
                // The XmlWriter is disposed before the text is read so all buffered output has
                // reached the string writer.
                using (var xmlWriter = XmlWriter.Create(writer, writerSettings))
                {
                    GetSerializer(type, settings).Serialize(xmlWriter, obj, namespaces);
                }
                string xml = writer.ToString();
                // Nil removal works on the finished text and reuses the writer settings, so its
                // re-rendered output keeps the same declaration and indentation choices.
                return (settings & XmlSettings.KeepNullNodes) != 0 ? xml : RemoveNilNodes(xml, writerSettings);
            }
        }

        private static string RemoveNilNodes(string xml, XmlWriterSettings writerSettings)
        {
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            // A plain text check skips parsing when no nil attribute can be present.
            if (xml.IndexOf("nil=\"true\"", StringComparison.Ordinal) < 0)
            {
                return xml;
            }
            var doc = XDocument.Parse(xml, LoadOptions.PreserveWhitespace);
            // ToList takes a snapshot so elements can be removed while iterating; a nil element's
            // children go with it.
            foreach (var element in doc.Descendants().Where(e => (string)e.Attribute(xsi + "nil") == "true").ToList())
            {
                // The whitespace text before a removed element goes too, so indented output keeps
                // no blank line.
                if (element.PreviousNode is XText space && string.IsNullOrWhiteSpace(space.Value))
                {
                    space.Remove();
                }
                element.Remove();
            }
            // The document is re-rendered from the parsed tree: a kept declaration is put on its
            // own line, and formatting follows the writer's Indent setting.
            return writerSettings.OmitXmlDeclaration || doc.Declaration == null
                ? doc.Root.ToString(writerSettings.Indent ? SaveOptions.None : SaveOptions.DisableFormatting)
                : doc.Declaration + Environment.NewLine + doc.Root.ToString(writerSettings.Indent ? SaveOptions.None : SaveOptions.DisableFormatting);
        }

        private static T PostProcess<T>(T obj)
        {
            // The graph walk is skipped entirely while no post-processor is registered.
            if (obj != null && !s_postProcessors.IsEmpty)
            {
                // Visited objects are tracked by identity, so shared objects and cycles are
                // processed once even when a type overrides Equals.
                Visit(obj, new HashSet<object>(ReferenceEqualityComparer.Instance));
            }
            return obj;
        }

        /// <summary>
        /// Walks the objects the serializer filled (values are not walked): public read/write
        /// properties and fields that are not [XmlIgnore], and the items of collections.
        /// </summary>
        private static void Visit(object obj, HashSet<object> visited)
        {
            // visited.Add returns false for an object already seen, which ends cycles and repeated
            // references.
            if (obj == null || obj is string || obj.GetType().IsValueType || !visited.Add(obj))
            {
                return;
            }
            Type type = obj.GetType();
            // Every registered type the object is or derives from matches; e.g. processors for a
            // base class and for an interface both run on an instance of a class that has both.
            foreach (var pair in s_postProcessors.Where(p => p.Key.IsAssignableFrom(type)))
            {
                Action<object>[] actions;
                lock (pair.Value)
                {
                    // Copied under the lock so actions run without holding it and an action added
                    // meanwhile does not disturb the loop.
                    actions = pair.Value.ToArray();
                }
                foreach (var action in actions)
                {
                    action(obj);
                }
            }
            // Collections are walked by their items only and return here; their own properties and
            // fields are not visited.
            if (obj is IEnumerable items)
            {
                foreach (var item in items)
                {
                    Visit(item, visited);
                }
                return;
            }
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Read-only properties count only when they are collections, which XmlSerializer
                // fills through the getter; indexers and [XmlIgnore] members are skipped.
                if (property.CanRead && property.GetIndexParameters().Length == 0 && !property.IsDefined(typeof(XmlIgnoreAttribute), true)
                    && (property.CanWrite || typeof(IEnumerable).IsAssignableFrom(property.PropertyType)))
                {
                    object value;
                    try
                    {
                        value = property.GetValue(obj, null);
                    }
                    catch (TargetInvocationException)
                    {
                        // A getter that fails on loaded data holds nothing the serializer filled.
                        continue;
                    }
                    Visit(value, visited);
                }
            }
            // Public fields are visited unless marked [XmlIgnore], with no read/write filter.
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!field.IsDefined(typeof(XmlIgnoreAttribute), true))
                {
                    Visit(field.GetValue(obj), visited);
                }
            }
        }

        /// <summary>
        /// Reports a chosen encoding so XmlWriter names it in the declaration, while the text
        /// itself stays a .NET string.
        /// </summary>
        private sealed class EncodedStringWriter : StringWriter
        {
            private readonly Encoding m_encoding;

            public EncodedStringWriter(Encoding encoding)
            {
                m_encoding = encoding;
            }

            /// <summary>
            /// Null falls back to StringWriter's own UTF-16.
            /// </summary>
            public override Encoding Encoding => m_encoding ?? base.Encoding;
        }

        /// <summary>
        /// Compares by identity and hashes with the runtime identity hash, ignoring any overridden
        /// Equals or GetHashCode.
        /// </summary>
        private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }

    /// <summary>
    /// The extension forms of SerializableUtil's Save and SerializeToString.
    /// </summary>
    public static class SerializableUtilExtensions
    {
        /// <summary>
        /// T is inferred from the static type of the variable, and it decides which serializer is
        /// used unless T is object.
        /// </summary>
        public static void Save<T>(this T obj, string filePath, SerializableUtil.XmlSettings settings = SerializableUtil.XmlSettings.Readable)
        {
            SerializableUtil.Save(obj, filePath, settings);
        }

        public static string SerializeToString<T>(this T obj, SerializableUtil.XmlSettings settings = SerializableUtil.XmlSettings.Readable, Encoding encoding = null)
        {
            return SerializableUtil.SerializeToString(obj, settings, encoding);
        }
    }
}
