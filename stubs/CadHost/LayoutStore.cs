// Stands in for the CAD host's side of the core: where a layout document keeps its factory data.
// The host's documents (stubs/Inventor) have no file format, so each layout's FactoryModel is kept
// in memory per document and written next to its file as "<layout>.LayoutData", the file the
// core's sub-layout loading reads.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;
using Inventor;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Main;
using WelmeRen.Utils;

namespace CadHost
{
    internal static class LayoutStore
    {
        private static readonly ConditionalWeakTable<Document, FactoryModel> s_models = new ConditionalWeakTable<Document, FactoryModel>();

        /// <summary>The document's model, read from its LayoutData file once; null for a document that is no factory layout.</summary>
        public static FactoryModel Model(Document document)
        {
            lock (s_models)
            {
                if (s_models.TryGetValue(document, out FactoryModel model))
                    return model;
                string file = DataFile(document);
                if (file == null || !File.Exists(file))
                    return null;
                model = SerializableUtil.DeserializeFromString<FactoryModel>(File.ReadAllText(file));
                s_models.Add(document, model);
                return model;
            }
        }

        public static void Save(Document document, FactoryModel model)
        {
            Bound(model);
            lock (s_models)
            {
                s_models.Remove(document);
                s_models.Add(document, model);
                string file = DataFile(document);
                if (file != null)
                    File.WriteAllText(file, SerializableUtil.SerializeToString(model));
            }
        }

        /// <summary>A model holding one empty layout domain.</summary>
        public static FactoryModel NewModel(Document document, string filePath)
        {
            var layout = new FactoryLayoutModel
            {
                LayoutFilePath = filePath,
                LayoutName = Path.GetFileNameWithoutExtension(filePath),
                DocumentUnit = document.UnitsOfMeasure.GetStringFromType(UnitsTypeEnum.kDefaultDisplayLengthUnits),
                FactoryLayerList = new List<FactoryLayerModel>(),
                FactoryFloorList = new List<FactoryFloor>(),
                AssetInstanceList = new List<FactoryAssetInstanceModel>(),
                SublayoutInstanceList = new List<FactorySublayoutInstanceModel>()
            };
            var model = new FactoryModel();
            model.Domains.Add(layout);
            return model;
        }

        /// <summary>
        /// The host gives each placed instance its bounds. The stand-in's instances have no geometry:
        /// an instance without bounds is bounded by the point it is placed at.
        /// </summary>
        public static void Bound(FactoryModel model)
        {
            foreach (FactoryAssetInstanceModel instance in model.GetLayoutModel()?.AssetInstanceList ?? new List<FactoryAssetInstanceModel>())
            {
                if (instance.BoundingBox.IsEmpty)
                    instance.BoundingBox = new Rect3D(new Point3D(instance.Position.OffsetX, instance.Position.OffsetY, instance.Position.OffsetZ), new Size3D(0, 0, 0));
            }
        }

        /// <summary>A deep copy, so callers may change what they get without changing the document.</summary>
        public static FactoryModel Copy(FactoryModel model)
        {
            return SerializableUtil.DeserializeFromString<FactoryModel>(SerializableUtil.SerializeToString(model));
        }

        private static string DataFile(Document document)
        {
            return string.IsNullOrEmpty(document.FullFileName) ? null : Path.ChangeExtension(document.FullFileName, FactoryCore.LayoutDataFileExtension);
        }
    }

    /// <summary>
    /// The host's handle of an entity (asset instance, layer, floor, sub-layout) placed in a layout
    /// document: what the core keeps as an entity's NativeObject and as an instance key.
    /// </summary>
    public sealed class LayoutEntity
    {
        public LayoutEntity(Document document, string entityId)
        {
            Document = document;
            EntityId = entityId;
        }

        public Document Document { get; }

        public string EntityId { get; }

        public override bool Equals(object obj) => obj is LayoutEntity other && other.Document == Document && other.EntityId == EntityId;

        public override int GetHashCode() => (EntityId ?? string.Empty).GetHashCode();
    }
}
