using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Utilities;
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.Generic;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    /// <summary>
    /// A process-flow connection between two operations. It holds per-leg time, distribution and
    /// variability settings for transport, load and unload, plus the drawn path.
    /// </summary>
    public class DMOperationConnection : FactoryEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DMOperationConnection"/> class.
        /// </summary>
        public DMOperationConnection() : base()
        {
            // Each new connection gets a fresh GUID as its id. The copy constructor then
            // overwrites it with the source's id through the base constructor.
            this.EntityId = Guid.NewGuid().ToString();
            // New connections default to a pure blue flow-item colour (0, 0, 255).
            FlowItemColor = System.Windows.Media.Color.FromRgb(0, 0, 255);          
            this.AssignedOperators = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DMOperationConnection"/> class.
        /// </summary>
        /// <param name="other">The other <see cref="DMOperationConnection"/> instance.</param>
        public DMOperationConnection(DMOperationConnection other)
            : base(other)
        {
            // The base constructor already throws for null before this body runs.
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            this.BatchSize = other.BatchSize;
            this.CADEntityHandle = other.CADEntityHandle;
            this.Capacity = other.Capacity;
            this.FlowItemColor = other.FlowItemColor;
            this.FlowItemShape = other.FlowItemShape;
            this.FromOperationId = other.FromOperationId;
            // CAD handles are copied here, but they are XmlIgnore, so they do not survive
            // serialization and must be re-resolved after loading.
            this.HandleValueOfFromOperation = other.HandleValueOfFromOperation;
            this.HandleValueOfToOperation = other.HandleValueOfToOperation;
            this.LoadTime = other.LoadTime;
            this.LoadTimeDistribution = other.LoadTimeDistribution;
            this.LoadTimeDistributionVariability = other.LoadTimeDistributionVariability;
            this.LoadTimeUnit = other.LoadTimeUnit;            
            this.ToOperationId = other.ToOperationId;
            this.TransportationTime = other.TransportationTime;
            this.TransportationTimeDistribution = other.TransportationTimeDistribution;
            this.TransportationTimeDistributionVariability = other.TransportationTimeDistributionVariability;
            this.TransportationTimeUnit = other.TransportationTimeUnit;
            this.UnloadTime = other.UnloadTime;
            this.UnloadTimeDistribution = other.UnloadTimeDistribution;
            this.UnloadTimeDistributionVariability = other.UnloadTimeDistributionVariability;
            this.UnloadTimeUnit = other.UnloadTimeUnit;
            // The vertex list is copied rather than shared. Point3D is a struct, so each point is
            // duplicated.
            this.VerticesOfPolyline = other.VerticesOfPolyline == null ? null : new List<Point3D>(other.VerticesOfPolyline);            
            // Throws if the source's AssignedOperators list was set to null.
            this.AssignedOperators = new List<string>(other.AssignedOperators);
        }

        /// <summary>
        /// This is a handle for the current CAD session only and is not saved. FromOperationId and
        /// ToOperationId are the serialized links.
        /// </summary>
        [XmlIgnore]
        public long CADEntityHandle { get; set; }

        public double TransportationTime { get; set; }

        public TimeUnit TransportationTimeUnit { get; set; }

        public double TransportationTimeDistributionVariability { get; set; }

        public string TransportationTimeDistribution { get; set; }

        public double LoadTime { get; set; }

        public TimeUnit LoadTimeUnit { get; set; }

        public double LoadTimeDistributionVariability { get; set; }

        public string LoadTimeDistribution { get; set; }

        public double UnloadTime { get; set; }

        public TimeUnit UnloadTimeUnit { get; set; }

        public double UnloadTimeDistributionVariability { get; set; }

        public string UnloadTimeDistribution { get; set; }

        public double BatchSize { get; set; }

        public double Capacity { get; set; }

        /// <summary>
        /// Gets or sets the Handle of the Operation in CAD to originated from.
        /// </summary>
        [XmlIgnore]
        public long HandleValueOfFromOperation { get; set; }

        /// <summary>
        /// Gets or sets the ID of the Operation to originated from.
        /// </summary>
        public string FromOperationId { get; set; }

        /// <summary>
        /// Gets or sets the Handle of the Operation in CAD to be headed to.
        /// </summary>
        [XmlIgnore]
        public long HandleValueOfToOperation { get; set; }

        /// <summary>
        /// Gets or sets the ID of the Operation to be headed to.
        /// </summary>
        public string ToOperationId { get; set; }

        public int FlowItemShape { get; set; }

        /// <summary>
        /// A WPF Color struct that is serialized field by field.
        /// </summary>
        public System.Windows.Media.Color FlowItemColor { get; set; }

        public List<Point3D> VerticesOfPolyline { get; set; }

        public List<string> AssignedOperators { get; set; } 

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with this instance.</param>
        /// <returns>True if the specified object is equal to the current object; otherwise, false.</returns>
        public bool EqualsByDeepComparison(DMOperationConnection other)
        {
            // Only null and the entity id are checked. Timing, endpoints and geometry are not
            // compared.
            if (other == null)
            {
                return false;
            }

            if (this.EntityId != other.EntityId)
            {
                return false;
            }            

            return true;
        }

        /// <summary>
        /// EqualsByDeepComparison is generalized method to be used to check whether two FactoryLayout Models are identical.
        /// </summary>
        /// <param name="other">The Other Factory Layout model compared.</param>
        /// <returns>True if both models are same else false.</returns>
        protected override bool DeepEqualToOther(FactoryEntity other)
        {
            return EqualsByDeepComparison(other as DMOperationConnection);
        }
    }
}
