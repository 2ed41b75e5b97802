namespace WelmeRen.Core.AssetChaining.Utils
{
    using System.Collections.Generic;
    using WelmeRen.Core.Data.FactoryDataModel;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// the model of line segment.
    /// </summary>
    public sealed class AssetChainPolylineSegment
    {
        /// <summary>
        /// Gets or sets the start point.
        /// </summary>
        /// <value>
        /// The start point.
        /// </value>
        public Point3D StartPoint { get; set; }

        /// <summary>
        /// Gets or sets the end point.
        /// </summary>
        /// <value>
        /// The end point.
        /// </value>
        public Point3D EndPoint { get; set; }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>
        /// The radius.
        /// </value>
        public double Radius { get; set; }

        /// <summary>
        /// Gets or sets the angle.
        /// </summary>
        /// <value>
        /// The angle.
        /// </value>
        public double Angle { get; set; }

        /// <summary>
        /// Gets the direction vector.
        /// </summary>
        /// <value>
        /// The direction.
        /// </value>
        public Vector3D Direction
        {
            // Vector from start to end; its length is the chord length even for an arc segment.
            get { return EndPoint - StartPoint; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is line.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is line; otherwise, <c>false</c>.
        /// </value>
        public bool IsStraightLine
        {
            // Exact zero comparison: only a radius of exactly 0 counts as straight, and any tiny
            // non-zero radius counts as an arc.
            get { return Radius == 0; }
        }

        /// <summary>
        /// Gets or sets the nativeObject in 3D polyline.
        /// </summary>
        /// <value>
        /// The native object.
        /// </value>
        public object NativeObject { get; set; }
    }

    /// <summary>
    /// Asset Chain polyline
    /// </summary>
    public sealed class AssetChainPolyline
    {
        /// <summary>
        /// These three lists are created lazily, so the getters below never return null.
        /// </summary>
        private List<ChainSegment> m_chainSegments;
        private List<FactoryAssetInstanceModel> m_assetInstances;
        private List<FactoryLayerModel> m_layers;

        /// <summary>
        /// The line segments
        /// </summary>
        private List<AssetChainPolylineSegment> m_lineSegments = new List<AssetChainPolylineSegment>();

        /// <summary>
        /// Gets or sets the route descriptor.
        /// </summary>
        /// <value>
        /// The route descriptor.
        /// </value>
        public ChainRouteDescriptor RouteDescriptor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AssetChainPolyline" /> is closed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if closed; otherwise, <c>false</c>.
        /// </value>
        public bool Closed { get; set; }

        /// <summary>
        /// Gets or sets the default layer.
        /// </summary>
        /// <value>
        /// The default layer.
        /// </value>
        public string DefaultLayer { get; set; }

        /// <summary>
        /// Gets or sets the elevation.
        /// </summary>
        /// <value>
        /// The elevation.
        /// </value>
        public double Elevation { get; set; }

        /// <summary>
        /// Gets the line segment count.
        /// </summary>
        /// <value>
        /// The line segment count.
        /// </value>
        public int LineSegmentCount
        {
            // Counts path line segments only, separate from ChainSegments, which hold style
            // segments.
            get { return m_lineSegments.Count; }
        }

        /// <summary>
        /// Gets the style chain segments.
        /// </summary>
        /// <value>
        /// The style chain segments.
        /// </value>
        public IList<ChainSegment> ChainSegments
        {
            get
            {
                // Created on first access; callers add to the returned list directly.
                if (m_chainSegments == null)
                {
                    m_chainSegments = new List<ChainSegment>();
                }

                return m_chainSegments;
            }
        }

        /// <summary>
        /// Gets the assetInstances in the chains.
        /// </summary>
        /// <value>
        /// The instances.
        /// </value>
        public IList<FactoryAssetInstanceModel> AssetInstances
        {
            get
            {
                if (m_assetInstances == null)
                {
                    m_assetInstances = new List<FactoryAssetInstanceModel>();
                }

                return m_assetInstances;
            }
        }

        /// <summary>
        /// Gets the layers.
        /// </summary>
        /// <value>
        /// The layers.
        /// </value>
        public IList<FactoryLayerModel> Layers
        {
            get
            {
                if (m_layers == null)
                {
                    m_layers = new List<FactoryLayerModel>();
                }

                return m_layers;
            }
        }

        /// <summary>
        /// Gets the line segment at the ith.
        /// </summary>
        /// <param name="i">The i.</param>
        /// <returns></returns>
        public AssetChainPolylineSegment GetLineSegment(int i)
        {
            // An index past the end returns null, but a negative index throws
            // ArgumentOutOfRangeException from the list.
            if (i >= m_lineSegments.Count)
            {
                return null;
            }

            return m_lineSegments[i];
        }

        /// <summary>
        /// Adds the line segment.
        /// </summary>
        /// <param name="segment">The segment.</param>
        public void AddLineSegment(AssetChainPolylineSegment segment)
        {
            // Null segments are not rejected and are later returned as null by GetLineSegment.
            m_lineSegments.Add(segment);
        }

        /// <summary>
        /// Removes the line segment at 
        /// </summary>
        /// <param name="i">The i.</param>
        public void RemoveLineSegment(int i)
        {
            // Out-of-range indices throw ArgumentOutOfRangeException, unlike GetLineSegment's null
            // for high indices.
            m_lineSegments.RemoveAt(i);
        }
    }
}
