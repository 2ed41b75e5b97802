/*
 * Stores an instance identifier with two 3D transforms and exposes orthonormalized views of both,
 * recomputed through Matrix3DUtilitiy on every read. The normalized properties are read-only and
 * XmlIgnore, so only the raw matrices are serialized. EqualsByDeepComparison compares the
 * identifier and the raw matrices, while Equals and GetHashCode keep object's reference semantics.
 */
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace WelmeRen.Core.Data.FactoryDataModel
{
  public class AssetNPLSModel
  {
    public string NonParallelInstanceIdentifier
    {
      get;
      set;
    }
    public Matrix3D CameraTransform
    {
      get;
      set;
    }
    [XmlIgnore]
    public Matrix3D NormalizedCameraTransform
    {
      get { return Matrix3DUtilitiy.NormalizeMatrix3D(CameraTransform); }
    }
    public Matrix3D DocumentToLayoutTransform
    {
      get;
      set;
    }
    [XmlIgnore]
    public Matrix3D NormalizedDocumentToLayoutTransform
    {
      get { return Matrix3DUtilitiy.NormalizeMatrix3D(DocumentToLayoutTransform); }
    }

    public bool EqualsByDeepComparison(AssetNPLSModel other)
    {
      if (other == null)
      {
        return false;
      }

      if (NonParallelInstanceIdentifier != other.NonParallelInstanceIdentifier)
      {
        return false;
      }

      // Matrix3D.Equals compares elements exactly, with no tolerance, so matrices that differ only
      // by rounding noise make the models unequal.
      if (!CameraTransform.Equals(other.CameraTransform))
      {
        return false;
      }

      if (!DocumentToLayoutTransform.Equals(other.DocumentToLayoutTransform))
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
  }
}
