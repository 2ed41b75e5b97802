/*
 * Re-orthonormalizes the upper-left 3×3 block of a Matrix3D, treating its columns as axes: z keeps
 * its direction and is normalized, x is rebuilt as y × z, then y as z × x, and each is normalized.
 * The fourth column and the offset row are left untouched, so translation survives. For example, a
 * matrix with columns (2,0,0), (0,3,0) and (0,0,4) comes back with an identity 3×3 block.
 */
using System;
using System.Windows.Media.Media3D;


namespace WelmeRen.Core.Data.FactoryDataModel
{
  public static class Matrix3DUtilitiy
  {
    public static Matrix3D NormalizeMatrix3D(Matrix3D matrix)
    {
      // Matrix3D is a struct, so this works on a copy and the caller's matrix is not modified.
      Matrix3D tempMatrix = matrix;
      Vector3D x = new Vector3D(tempMatrix.M11, tempMatrix.M21, tempMatrix.M31);
      Vector3D y = new Vector3D(tempMatrix.M12, tempMatrix.M22, tempMatrix.M32);
      Vector3D z = new Vector3D(tempMatrix.M13, tempMatrix.M23, tempMatrix.M33);

      //Normalize the z vector
      z.Normalize();
      // The original x column is discarded and only y's direction shapes the new x; if y is
      // parallel to z, the cross product is zero and Normalize produces NaN components.
      x = Vector3D.CrossProduct(y, z);
      //Normalize the x vector
      x.Normalize();
      y = Vector3D.CrossProduct(z, x);
      //Normalize the y vector
      y.Normalize();
      tempMatrix.M11 = x.X;
      tempMatrix.M21 = x.Y;
      tempMatrix.M31 = x.Z;
      tempMatrix.M12 = y.X;
      tempMatrix.M22 = y.Y;
      tempMatrix.M32 = y.Z;
      tempMatrix.M13 = z.X;
      tempMatrix.M23 = z.Y;
      tempMatrix.M33 = z.Z;
      return tempMatrix;
    }
  }
}
