/*
 * Describes a floor entity as a Position plus double-valued extent, height, grid and autosize
 * settings and an integer strip count. A new floor gets a fresh GUID as EntityId and the name
 * "Floor". FactoryEntity's deep comparison reaches EqualsByDeepComparison through the
 * DeepEqualToOther override, which compares geometry and settings only, not EntityId or Name.
 */
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Utilities;
using System;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace WelmeRen.Core.Data.FactoryDataModel
{
  public class FactoryFloor : FactoryEntity
  {
    public Point3D Position
    {
      get;
      set;
    }
    public Double XPlus
    {
      get;
      set;
    }

    public Double XMinus
    {
      get;
      set;
    }

    public Double YPlus
    {
      get;
      set;
    }

    public Double YMinus
    {
      get;
      set;
    }
    public Double Height
    {
      get;
      set;
    }

    public Double GridFaceOffsetFactor
    {
      get;
      set;
    }

    public Int64 StripCountOnEdge
    {
      get;
      set;
    }

    public Double AutosizeMinimalLeft
    {
      get;
      set;
    }

    public Double AutosizeMinimalRight
    {
      get;
      set;
    }

    public Double AutosizeMinimalTop
    {
      get;
      set;
    }

    public Double AutosizeMinimalBottom
    {
      get;
      set;
    }

    public FactoryFloor()
    {
      // Each construction draws a new GUID, so two default-constructed floors never share an
      // EntityId.
      EntityId = Guid.NewGuid().ToString();
      Name = "Floor";
      NativeObject = Name;
    }

    /// <summary>
    /// Not serialized and not part of the deep comparison.
    /// </summary>
    [XmlIgnore]
    public object NativeLayoutObject { get; set; }

    protected override bool DeepEqualToOther(FactoryEntity other)
    {
      // A non-floor argument becomes null through the as cast.
      return EqualsByDeepComparison(other as FactoryFloor);
    }

    /// <summary>
    /// Precondition: other must not be null, because its properties are read without a check.
    /// </summary>
    public bool EqualsByDeepComparison(FactoryFloor other)
    {
      // Position is compared exactly, while every double below goes through EqualsWithTolerance
      // and StripCountOnEdge through integer equality.
      if (Position != other.Position)
      {
        return false;
      }
      if (!XPlus.EqualsWithTolerance(other.XPlus))
      {
        return false;
      }
      if (!XMinus.EqualsWithTolerance(other.XMinus))
      {
        return false;
      }
      if (!YPlus.EqualsWithTolerance(other.YPlus))
      {
        return false;
      }
      if (!YMinus.EqualsWithTolerance(other.YMinus))
      {
        return false;
      }
      if (!Height.EqualsWithTolerance(other.Height))
      {
        return false;
      }
      if (!GridFaceOffsetFactor.EqualsWithTolerance(other.GridFaceOffsetFactor))
      {
        return false;
      }
      if (StripCountOnEdge != other.StripCountOnEdge)
      {
        return false;
      }
      if (!AutosizeMinimalLeft.EqualsWithTolerance(other.AutosizeMinimalLeft))
      {
        return false;
      }
      if (!AutosizeMinimalRight.EqualsWithTolerance(other.AutosizeMinimalRight))
      {
        return false;
      }
      if (!AutosizeMinimalTop.EqualsWithTolerance(other.AutosizeMinimalTop))
      {
        return false;
      }
      if (!AutosizeMinimalBottom.EqualsWithTolerance(other.AutosizeMinimalBottom))
      {
        return false;
      }
      return true;
    }
  }
}
