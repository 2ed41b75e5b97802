/*
 * Describes a layer: LayerName is an alias of the inherited Name, and the layer adds a colour, an
 * on/off state and a flag for colouring 3D assets. The copy constructor hands other to the
 * FactoryEntity copy constructor and gives the copy its own FactoryLayerColor. Two typed
 * comparisons check the same five fields; only EqualsByDeepComparison accepts null, and
 * DeepEqualToOther routes FactoryEntity comparisons into it.
 */
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Utilities;
using System;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace WelmeRen.Core.Data.FactoryDataModel
{
  public class FactoryLayerModel : FactoryEntity
  {
    #region Public properties

    /// <summary>
    /// Reads and writes Name directly, so setting either property changes both.
    /// </summary>
    public string LayerName { get { return Name; } set { Name = value; } }

    public FactoryLayerColor LayerColor { get; set; }
    public bool LayerOn { get; set; }
    public bool ApplyColorTo3DAssets { get; set; }

    #endregion // Public properties
    
    #region Constructors

    public FactoryLayerModel()
    {
    }

    public FactoryLayerModel(FactoryLayerModel other):base(other)
    {
      // A null colour stays null; otherwise the copy's colour is a separate instance built by
      // FactoryLayerColor's copy constructor.
      LayerColor = other.LayerColor != null ? new FactoryLayerColor(other.LayerColor) : null;
      LayerOn = other.LayerOn;
      ApplyColorTo3DAssets = other.ApplyColorTo3DAssets;
    }

    /// <summary>
    /// Precondition: other must not be null, and this layer's LayerColor must not be null, since
    /// both are dereferenced without a check.
    /// </summary>
    public bool Equals(FactoryLayerModel other)
    {
      if (EntityId != other.EntityId)
      {
        return false;
      }
      if (Name != other.Name)
      {
        return false;
      }
      if (!LayerColor.Equals(other.LayerColor))
      {
        return false;
      }
      if (LayerOn != other.LayerOn)
      {
        return false;
      }

      if (ApplyColorTo3DAssets != other.ApplyColorTo3DAssets)
      {
        return false;
      }

      return true;
    } 
    #endregion  // Constructors

    [XmlIgnore]
    public object NativeLayoutObject { get; set; }

    /// <summary>
    /// A null other, including a non-layer cast to null by DeepEqualToOther, returns false.
    /// </summary>
    public bool EqualsByDeepComparison(FactoryLayerModel other)
    {
      if (other == null)
      {
        return false;
      }

      if (EntityId != other.EntityId)
      {
        return false;
      }

      if (Name != other.Name)
      {
        return false;
      }

      if (LayerOn != other.LayerOn)
      {
        return false;
      }

      // LayerColor.Equals is called on this layer's colour, so it must be non-null here.
      if (!LayerColor.Equals(other.LayerColor))
      {
        return false;
      }

      if (ApplyColorTo3DAssets != other.ApplyColorTo3DAssets)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Defers to FactoryEntity; the typed Equals overload above is a separate method that this
    /// override does not call.
    /// </summary>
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
      return EqualsByDeepComparison(other as FactoryLayerModel);
    }
  }
}
