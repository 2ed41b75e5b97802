/*
 * Layout domain of a factory model. It names itself Layout and holds the layout file path,
 * document unit, project name and the lists of layers, floors, asset instances, sublayout
 * instances, underlays and point clouds. Clone and DeleteEntity replace the base domain's
 * versions, which return null and do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WelmeRen.Core.Data.FactoryDataModel.Entities;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    public class FactoryLayoutModel : FactoryDomain
    {
        #region members
        public const string DOMAIN_NAME = "Layout";
        #endregion // members

        public FactoryLayoutModel()
        {
            Name = DOMAIN_NAME;
        }

        public string LayoutFilePath { get; set; }
        public string LayoutName { get; set; }
        public string DocumentUnit { get; set; }
        public string InventorProjectName { get; set; }
        public List<FactoryLayerModel> FactoryLayerList { get; set; }
        public List<FactoryFloor> FactoryFloorList { get; set; }
        public List<FactoryAssetInstanceModel> AssetInstanceList { get; set; }
        public List<FactorySublayoutInstanceModel> SublayoutInstanceList { get; set; }
        public List<DWGUnderlayEntity> DWGUnderlayInstanceList { get; set; }
        public List<PointCloudEntity> PointCloudInstanceList { get; set; }

        [XmlIgnore]
        public object NativeObject { get; set; }
       

        /// <summary>
        /// Only the names, document unit, asset instances, sublayout instances and domain
        /// properties carry over, each list copied element by element. LayoutFilePath,
        /// InventorProjectName, the layer, floor, underlay and point cloud lists and NativeObject
        /// stay unset in the clone.
        /// </summary>
        public override FactoryDomain Clone()
        {
            return new FactoryLayoutModel
            {
                LayoutName = LayoutName,
                DocumentUnit = DocumentUnit,
                Name = Name,
                AssetInstanceList = AssetInstanceList == null ? null : AssetInstanceList.Select(s => new FactoryAssetInstanceModel(s)).ToList(),
                SublayoutInstanceList = SublayoutInstanceList == null ? null : SublayoutInstanceList.Select(s => new FactorySublayoutInstanceModel(s)).ToList(),
                DomainProperties = DomainProperties == null ? null : DomainProperties.Select(dp => new Property(dp, false)).ToList()
            };
        }

        public override void DeleteEntity(string entityId)
        {
            // Each of the four lists is searched and the first element with a matching EntityId is
            // removed, so all four must be non-null. DWGUnderlayInstanceList and
            // PointCloudInstanceList are not searched.
            var validInstance = AssetInstanceList.Find(inst => inst.EntityId == entityId);
            if (validInstance != null)
            {
                AssetInstanceList.Remove(validInstance);
            }
           
            var layer = FactoryLayerList.Find(inst => inst.EntityId == entityId);
            if (layer != null)
            {
                FactoryLayerList.Remove(layer);
            }

            var floor = FactoryFloorList.Find(inst => inst.EntityId == entityId);
            if (floor != null)
            {
                FactoryFloorList.Remove(floor);
            }

            var sublayout = SublayoutInstanceList.Find(inst => inst.EntityId == entityId);
            if (sublayout != null)
            {
                SublayoutInstanceList.Remove(sublayout);
            }
        }
    }
}
