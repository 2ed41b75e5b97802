/*
 * Describes a sublayout placed inside a layout: the file it comes from, its layer and its
 * placement matrix. GetSublayoutFullPath resolves that file path against the parent layout.
 * GetSublayoutModel loads the sublayout's FactoryModel from a LayoutData file beside it.
 * EqualsByDeepComparison, which the base entity reaches through DeepEqualToOther, compares ID,
 * layer, path and position.
 */
using System;
using System.IO;
using System.Windows.Media.Media3D;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Utils;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    public class FactorySublayoutInstanceModel : FactoryEntity
    {
        public FactorySublayoutInstanceModel()
        {
            
        }

        public FactorySublayoutInstanceModel(FactorySublayoutInstanceModel other) : base(other)
        {
            // There is no null check here. NativeObject is shared with the source, and Position is
            // a value copy.
            InstanceName = other.InstanceName;
            SublayoutFilePath = other.SublayoutFilePath;
            Position = other.Position;
            LayerName = other.LayerName;
            NativeObject = other.NativeObject;
        }

        public string InstanceName { get; set; }
        public string SublayoutFilePath { get; set; }
        public string LayerName { get; set; }
        public Matrix3D Position { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public Matrix3D NormalizedPosition => Matrix3DUtilitiy.NormalizeMatrix3D(Position);

        public string GetSublayoutFullPath(string layoutPath)
        {
            // A relative path is resolved against the parent layout's folder: layout
            // "C:\plant\main.x" with sublayout "sub\a.x" gives "C:\plant\sub\a.x". A rooted path
            // is returned unchanged.
            if (!Path.IsPathRooted(this.SublayoutFilePath))
            {
                return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(layoutPath), this.SublayoutFilePath));
            }

            return this.SublayoutFilePath;
        }

        public FactoryModel GetSublayoutModel(FactoryModel factoryModel)
        {
            // The data file sits beside the sublayout file with its extension replaced, so
            // "C:\plant\sub\a.x" is read from "C:\plant\sub\a.LayoutData". A missing file yields
            // null.
            string subFilePath = Path.ChangeExtension(this.GetSublayoutFullPath(FDMUtils.GetLayoutModel(factoryModel).LayoutFilePath), "LayoutData");
            if (File.Exists(subFilePath))
            {
               return  SerializableUtil.DeserializeFromString<FactoryModel>(File.ReadAllText(subFilePath));
            }

            return null;
        }

        public bool EqualsByDeepComparison(FactorySublayoutInstanceModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.EntityId != other.EntityId)
            {
                return false;
            }

            if(this.LayerName != other.LayerName)
            {
                return false;
            }
            
            // Paths are compared with the extension removed, so "sub\a.x" and "sub\a.y" match. The
            // comparison is an exact string match, with no case folding and no resolution of
            // relative paths.
            string srcFileDir = Path.GetDirectoryName(this.SublayoutFilePath);
            string srcFileNameWithoutExt = Path.GetFileNameWithoutExtension(this.SublayoutFilePath);
            string srcFilePath = Path.Combine(srcFileDir, srcFileNameWithoutExt);

            string dstFileDir = Path.GetDirectoryName(other.SublayoutFilePath);
            string dstFileNameWithoutExt = Path.GetFileNameWithoutExtension(other.SublayoutFilePath);
            string dstFilePath = Path.Combine(dstFileDir, dstFileNameWithoutExt);

            if (srcFilePath != dstFilePath)
            {
                return false;
            }

            // comparing of layout position
            if (!this.Position.Equals(other.Position))
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        protected override bool DeepEqualToOther(FactoryEntity other)
        {
            return EqualsByDeepComparison(other as FactorySublayoutInstanceModel);
        }
    }
}
