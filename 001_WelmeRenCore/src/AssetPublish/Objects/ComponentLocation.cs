/*
 * Stores sixteen doubles in four groups, N, O, A and P, each with x, y, z and w components,
 * written as XML attributes. Equals compares every component with tolerance through
 * EqualsWithTolerance and returns false at the first one that differs. ACADAssetData uses this
 * type for its pivot transform, with Nx, Oy, Az and Pw set to 1.
 */
using System.Xml.Serialization;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Core.AssetPublish.Objects
{
    public class ComponentLocation
    {
        /// <summary>
        /// As attributes, each component appears on the element itself, and a default value is 0.
        /// </summary>
        [XmlAttribute]
        public double Aw { get; set; }
        [XmlAttribute]
        public double Ax { get; set; }
        [XmlAttribute]
        public double Ay { get; set; }
        [XmlAttribute]
        public double Az { get; set; }
        [XmlAttribute]
        public double Nw { get; set; }
        [XmlAttribute]
        public double Nx { get; set; }
        [XmlAttribute]
        public double Ny { get; set; }
        [XmlAttribute]
        public double Nz { get; set; }
        [XmlAttribute]
        public double Ow { get; set; }
        [XmlAttribute]
        public double Ox { get; set; }
        [XmlAttribute]
        public double Oy { get; set; }
        [XmlAttribute]
        public double Oz { get; set; }
        [XmlAttribute]
        public double Pw { get; set; }
        [XmlAttribute]
        public double Px { get; set; }
        [XmlAttribute]
        public double Py { get; set; }
        [XmlAttribute]
        public double Pz { get; set; }

        /// <summary>
        /// A null or a non-ComponentLocation argument is unequal. Components are checked N, O, A,
        /// then P, each in x, y, z, w order.
        /// </summary>
        public override bool Equals(object obj)
        {
            ComponentLocation other = obj as ComponentLocation;
            if (other == null)
            {
                return false;
            }

            if (!Nx.EqualsWithTolerance(other.Nx))
            {
                return false;
            }
            if (!Ny.EqualsWithTolerance(other.Ny))
            {
                return false;
            }
            if (!Nz.EqualsWithTolerance(other.Nz))
            {
                return false;
            }
            if (!Nw.EqualsWithTolerance(other.Nw))
            {
                return false;
            }

            if (!Ox.EqualsWithTolerance(other.Ox))
            {
                return false;
            }
            if (!Oy.EqualsWithTolerance(other.Oy))
            {
                return false;
            }
            if (!Oz.EqualsWithTolerance(other.Oz))
            {
                return false;
            }
            if (!Ow.EqualsWithTolerance(other.Ow))
            {
                return false;
            }

            if (!Ax.EqualsWithTolerance(other.Ax))
            {
                return false;
            }
            if (!Ay.EqualsWithTolerance(other.Ay))
            {
                return false;
            }
            if (!Az.EqualsWithTolerance(other.Az))
            {
                return false;
            }
            if (!Aw.EqualsWithTolerance(other.Aw))
            {
                return false;
            }

            if (!Px.EqualsWithTolerance(other.Px))
            {
                return false;
            }
            if (!Py.EqualsWithTolerance(other.Py))
            {
                return false;
            }
            if (!Pz.EqualsWithTolerance(other.Pz))
            {
                return false;
            }
            if (!Pw.EqualsWithTolerance(other.Pw))
            {
                return false;
            }

            // Reached only when all sixteen components match within tolerance.
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
