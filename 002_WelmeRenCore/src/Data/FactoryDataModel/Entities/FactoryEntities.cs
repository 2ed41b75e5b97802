using WelmeRen.Collections;
using WelmeRen.Core.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

/// <summary>
/// This file contains all the factory entity definitions that are used inside an operation/factory design
/// </summary>

namespace WelmeRen.Core.Data.FactoryDataModel.Entities
{
    /// <summary>
    /// The base class of all the factory entities(nodes)
    /// </summary>
    [Serializable]
    [XmlType("FactoryEntityNew")]
    [XmlInclude(typeof(FactoryAssetInstanceModel))]
    [XmlInclude(typeof(FactoryLayerModel))]
    [XmlInclude(typeof(FactorySublayoutInstanceModel))]
    // External reference
    [XmlInclude(typeof(DWGUnderlayEntity))]
    [XmlInclude(typeof(PointCloudEntity))]
    [XmlInclude(typeof(FactoryFloor))]
    // DM Specified.
    [XmlInclude(typeof(DMStation))]
    [XmlInclude(typeof(DMOperationConnection))]
    public abstract class FactoryEntity : IDeepComparable
    {
        /// <summary>
        /// Unique identifier of the element
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        /// Display name(s) of the element
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The native representation of the actual object
        /// This is not serialized and is cached up upon first creation
        /// </summary>
        [XmlIgnore]
        public object NativeObject { get; set; }

        /// <summary>
        /// Default Constructor of Factory Entity.
        /// </summary>
        public FactoryEntity()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryEntity"/> class.
        /// </summary>
        /// <param name="other">The other <see cref="FactoryEntity"/> instance.</param>
        public FactoryEntity(FactoryEntity other)
        {
            // Checked here because the derived copy constructors read fields of other directly and
            // depend on this base constructor running first.
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Copies only identity and display name. Each derived copy constructor copies its own
            // fields.
            EntityId = other.EntityId;
            Name = other.Name;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with this instance.</param>
        /// <returns>
        /// True if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public bool EqualsByDeepComparison(FactoryEntity other)
        {
            // A null argument compares unequal rather than throwing, so callers can pass the
            // result of an "as" cast directly.
            if (other == null)
            {
                return false;
            }

            // The shared checks run first, so no DeepEqualToOther override is reached unless the
            // runtime types match exactly.
            if (!CompareToOtherBase(other))
            {
                return false;
            }

            // By this point other has the same concrete type as this instance, so overrides can
            // cast it with "as" and use the result without a null check.
            return DeepEqualToOther(other);
        }

        /// <summary>
        /// EqualsByDeepComparison is generalized method to be used to check whether two FactoryLayout Models are identical.
        /// </summary>
        /// <param name="other">The Other Factory Layout model compared.</param>
        /// <returns>True if both models are same else false.</returns>
        protected abstract bool DeepEqualToOther(FactoryEntity other);

        /// <summary>
        /// This method is used to compare two FactoryEntities instance.
        /// </summary>
        /// <param name="other">other FactoryEntities instance.</param>
        /// <returns>True if both FactoryEntities are same, else false.</returns>
        private bool CompareToOtherBase(FactoryEntity other)
        {
            // Plain ordinal string comparison: two null ids count as equal, while a null id and an
            // empty id do not.
            if (EntityId != other.EntityId)
            {
                return false;
            }

            if (Name != other.Name)
            {
                return false;
            }

            // An exact type match: an ExternalReference never equals a PointCloudEntity, even when
            // every shared field matches.
            return GetType() == other.GetType();
        }
    }

    /// <summary>
    /// This class represents factory group entity.
    /// </summary>
    public class FactoryGroupEntity : FactoryEntity
    {
        /// <summary>
        /// Default Constructor of Factory Group Entity.
        /// </summary>
        public FactoryGroupEntity()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryGroupEntity"/> class.
        /// </summary>
        /// <param name="other">The other <see cref="FactoryGroupEntity"/> instance.</param>
        public FactoryGroupEntity(FactoryGroupEntity other)
            : base(other)
        {
            // Copies into a new list, so later edits to one group's children do not affect the
            // copy. A null list stays null.
            ChildIDs = other.ChildIDs == null ? null : new List<string>(other.ChildIDs);
        }

        /// <summary>
        /// Gets or sets child IDs, group contains the child in the list.
        /// </summary>
        public List<string> ChildIDs { get; set; }

        /// <summary>
        /// DeepEqualToOther is method to compare two factory group entity instance.
        /// </summary>
        /// <param name="other">The Other factory group entity model.</param>
        /// <returns>True if both are same else false.</returns>
        protected override bool DeepEqualToOther(FactoryEntity other)
        {
            // CompareToOtherBase has already matched the type, so this cast does not produce null.
            FactoryGroupEntity otherFactoryGroupEntity = other as FactoryGroupEntity;
            // The comparison ignores order. Groups with children {a,b} and {b,a} are equal. If
            // either list is null, the groups never compare equal.
            return ChildIDs != null && otherFactoryGroupEntity.ChildIDs != null && ChildIDs.Count == otherFactoryGroupEntity.ChildIDs.Count && ChildIDs.Intersect(otherFactoryGroupEntity.ChildIDs).Count() == ChildIDs.Count();
        }
    }

    /// <summary>
    /// This class represents external reference entity.
    /// </summary>
    public class ExternalReference : FactoryEntity
    {
        /// <summary>
        /// Gets or sets full path.
        /// </summary>
        public string FullPath { get; set; }
        /// <summary>
        /// Gets or sets layer name.
        /// </summary>
        public string LayerName { get; set; }

        /// <summary>
        /// Gets or sets the transformation applied for DWG underlay.
        /// </summary>
        public Matrix3D Position { get; set; }

        /// <summary>
        /// Gets normalized position.
        /// </summary>
        /// <returns>The normalized position of WPF Math3D.Matrix touse in CAD.</returns>
        [XmlIgnore]
        public Matrix3D NormalizedPosition
        {
            get
            {
                // Computed on every read from Position and never stored. That is why it is marked
                // XmlIgnore and only Position is serialized.
                return Matrix3DUtilitiy.NormalizeMatrix3D(this.Position);
            }
        }

        /// <summary>
        /// Default Constructor of Factory external reference Entity.
        /// </summary>
        public ExternalReference()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalReference"/> class.
        /// </summary>
        /// <param name="other">The other <see cref="ExternalReference"/> instance.</param>
        public ExternalReference(ExternalReference other)
            : base(other)
        {
            this.FullPath = other.FullPath;
            this.LayerName = other.LayerName;
            // Matrix3D is a struct, so this assignment copies the value rather than sharing it.
            this.Position = other.Position;
        }

        /// <summary>
        /// DeepEqualToOther is method to compare two external referece instantce.
        /// </summary>
        /// <param name="other">The External Reference model to compare.</param>
        /// <returns>True if both are same else false.</returns>
        protected override bool DeepEqualToOther(FactoryEntity other)
        {
            ExternalReference otherFactoryDWGUnderlayEntity = other as ExternalReference;
            // Matrix3D equality compares every element exactly. A transform that round-trips
            // through floating-point maths may therefore compare unequal.
            return this.FullPath == otherFactoryDWGUnderlayEntity.FullPath && this.LayerName == otherFactoryDWGUnderlayEntity.LayerName && this.Position == otherFactoryDWGUnderlayEntity.Position;
        }
    }

    /// <summary>
    /// This class represents point cloud entity.
    /// </summary>
    public class PointCloudEntity : ExternalReference
    {
        /// <summary>
        /// Gets or sets a value indicating whether the point cloud shoud show.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the scale of point cloud.
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the visibility of each region the point cloud contains.
        /// </summary>
        public SerializableDictionary<string, bool> RegionScanVisibility { get; set; } = new SerializableDictionary<string, bool>();

        /// <summary>
        /// Gets or sets the color scheme point cloud use.
        /// </summary>
        public string ColorScheme { get; set; }

        /// <summary>
        /// Gets or sets the stylization point cloud use.
        /// </summary>
        public int Stylization { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the intensity gradient is turned on.
        /// </summary>
        public bool IntensityGradient { get; set; }

        /// <summary>
        /// Gets or sets the density of point cloud.
        /// </summary>
        public int Density { get; set; }

        /// <summary>
        /// Default Constructor of Factory point cloud Entity.
        /// </summary>
        public PointCloudEntity()
        {
            // These defaults are set only by the parameterless constructor. The XML serializer
            // also uses this constructor, so any element missing from a file keeps these values.
            this.Visible = true;
            this.Stylization = 0;
            this.IntensityGradient = true;
            this.Density = 10;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointCloudEntity"/> class.
        /// </summary>
        /// <param name="other">The other <see cref="PointCloudEntity"/> instance.</param>
        public PointCloudEntity(PointCloudEntity other)
            : base(other)
        {
            this.Visible = other.Visible;
            this.Scale = other.Scale;
            // Copies into a new dictionary so the regions of the copy are independent. This throws
            // if the source's RegionScanVisibility was set to null.
            this.RegionScanVisibility = new SerializableDictionary<string, bool>(other.RegionScanVisibility);
            this.ColorScheme = other.ColorScheme;
            this.Stylization = other.Stylization;
            this.IntensityGradient = other.IntensityGradient;
            this.Density = other.Density;
        }

        /// <summary>
        /// DeepEqualToOther is method to compare two point cloud entity instance.
        /// </summary>
        /// <param name="other">The Other point cloud entity model.</param>
        /// <returns>True if both are same else false.</returns>
        protected override bool DeepEqualToOther(FactoryEntity other)
        {
            // The ExternalReference fields (path, layer, position) must match before the
            // point-cloud settings are compared.
            if (!base.DeepEqualToOther(other))
            {
                return false;
            }

            PointCloudEntity otherPointCloudEntity = other as PointCloudEntity;
            // Scale is a double compared exactly, so the copy constructor yields an equal entity
            // but a recomputed scale may not.
            if (this.Visible == otherPointCloudEntity.Visible &&
                this.Scale == otherPointCloudEntity.Scale &&
                this.ColorScheme == otherPointCloudEntity.ColorScheme &&
                this.Stylization == otherPointCloudEntity.Stylization &&
                this.IntensityGradient == otherPointCloudEntity.IntensityGradient &&
                this.Density == otherPointCloudEntity.Density)
            {
                // Both dictionaries are sorted by key before comparing, so insertion order does
                // not matter. Matching key sets with different flags still compare unequal.
                return this.RegionScanVisibility.OrderBy(kvp => kvp.Key).SequenceEqual(otherPointCloudEntity.RegionScanVisibility.OrderBy(kvp => kvp.Key));
            }

            return false;
        }
    }

    /// <summary>
    /// This class represents DWG underlay entity.
    /// </summary>
    public class DWGUnderlayEntity : ExternalReference
    {
        /// <summary>
        /// Gets or sets a value indicating whether the dwg underlay should show,
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dwg underlay is cropped.
        /// </summary>
        public bool IsCropped { get; set; }

        /// <summary>
        /// Gets or sets the minimum crop point.
        /// </summary>
        public Point3D MinCrop { get; set; }

        /// <summary>
        /// Gets or sets the maximum crop point.
        /// </summary>
        public Point3D MaxCrop { get; set; }

        /// <summary>
        /// Default Constructor of Factory dwg underlay Entity.
        /// </summary>
        public DWGUnderlayEntity()
        {
            // MinCrop and MaxCrop are left at the default Point3D (the origin) until cropping is
            // configured.
            this.Visible = true;
            this.IsCropped = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DWGUnderlayEntity"/> class.
        /// </summary>
        /// <param name="other">The other <see cref="DWGUnderlayEntity"/> instance.</param>
        public DWGUnderlayEntity(DWGUnderlayEntity other)
            : base(other)
        {
            this.Visible = other.Visible;
            this.IsCropped = other.IsCropped;
            this.MinCrop = other.MinCrop;
            this.MaxCrop = other.MaxCrop;
        }

        /// <summary>
        /// DeepEqualToOther is method to compare two DWG underlay entity instance.
        /// </summary>
        /// <param name="other">The Other DWG underlay entity model.</param>
        /// <returns>True if both are same else false.</returns>
        protected override bool DeepEqualToOther(FactoryEntity other)
        {
            // The shared reference data is compared before the crop settings.
            if (!base.DeepEqualToOther(other))
            {
                return false;
            }

            DWGUnderlayEntity otherFactoryDWGUnderlayEntity = other as DWGUnderlayEntity;
            // Point3D equality is exact per coordinate. The crop points are compared even when
            // IsCropped is false.
            return this.Visible == otherFactoryDWGUnderlayEntity.Visible && this.IsCropped == otherFactoryDWGUnderlayEntity.IsCropped && this.MinCrop == otherFactoryDWGUnderlayEntity.MinCrop && this.MaxCrop == otherFactoryDWGUnderlayEntity.MaxCrop;
        }
    }
}
