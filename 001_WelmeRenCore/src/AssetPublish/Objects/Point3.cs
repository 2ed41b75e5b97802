/*
 * Holds a three-dimensional point as three double coordinates that XML serialization reads and
 * writes.
 */
namespace WelmeRen.Core.AssetPublish.Objects
{
    public class Point3
    {
        #region Properties
        /// <summary>
        /// Each coordinate becomes an XML attribute, not a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public double X { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public double Y { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public double Z { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// XmlSerializer requires this public parameterless constructor; the point starts at the
        /// origin.
        /// </summary>
        public Point3()
        {
            X = Y = Z = 0.0;
        }

        public Point3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        #endregion
    }
}
