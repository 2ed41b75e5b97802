using System.Windows.Media.Media3D;

namespace WelmeRen.PublicAPI.Objects.v2
{
    /// <summary>
    /// Represents a single Factory Floor
    /// </summary>
    public class FactoryFloor : Currency.v2.IFactoryFloor
    {
        /// <summary>
        /// The 3D Point defining the centroid, or center, of the floor
        /// </summary>
        public Point3D Position { get; set; }

        /// <summary>
        /// The outer edge of the floor in the + x-direction
        /// </summary>
        public double XPlus { get; set; }

        /// <summary>
        /// The outer edge of the floor in the - x-direction
        /// </summary>
        public double XMinus { get; set; }

        /// <summary>
        /// The outer edge of the floor in the + y-direction
        /// </summary>
        public double YPlus { get; set; }

        /// <summary>
        /// The outer edge of the floor in the - y-direction
        /// </summary>
        public double YMinus { get; set; }
    }
}
