using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using WelmeRen.Collections;
using WelmeRen.Core.Utilities;
using WelmeRen.Core.Data.FactoryDataModel.Entities;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    /// <summary>
    /// Used for scheduling release
    /// </summary>
    public class SchedulingItem
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SchedulingItem()
        { }
        /// <summary>
        /// Copy constructor
        /// </summary>
        public SchedulingItem(SchedulingItem other)
        {
            // Copies the time and quantity of one release step, so the copies in a cloned schedule
            // can be edited on their own.
            this.Time = other.Time;
            this.Quantity = other.Quantity;
        }

        /// <summary>
        /// Time
        /// </summary>
        public double Time { get; set; }
        /// <summary>
        /// Quantity
        /// </summary>
        public long Quantity { get; set; }
    }
    /// <summary>
    /// Station Info in disk
    /// </summary>
    public class DMStation : FactoryGroupEntity
    {
        #region Station Position and Size

        /// <summary>
        /// Uses Double.MaxValue on every axis as a marker for a position that has not been set;
        /// XmlIgnore keeps it out of the saved data.
        /// </summary>
        [XmlIgnore]
        public static Point3D s_UninitializedPosition = new Point3D(Double.MaxValue, Double.MaxValue, Double.MaxValue);

        #endregion
        /// <summary>
        /// Asset name
        /// </summary>
        public string AssetName { get; set; }

        #region Station CAD Entity Id
        /// <summary>
        /// CADEntity Handle
        /// </summary>
        public long CADEntityHandle { get; set; }
        #endregion

        /// <summary>
        /// Station Type
        /// </summary>
        public StationType StationType { get; set; }

        #region For Analysis
        public Point3D Position { get; set; }
        public Size3D Size { get; set; }
        public string AssetId { get; set; }
        public string ImageFilePath { get; set; }
        public bool IsFlip { get; set; }


        public OutputRoutingType OutputRoutingRule { get; set; }
        public bool IgnoreRoutingRuleWhenUnavailable { get; set; }
        /// <summary>
        /// Operations
        /// </summary>
        public List<DMOperation> Operations { get; set; }

        /// <summary>
        /// Station Output Type
        /// </summary>
        public StationOutputType StationOutput { get; set; }
        /// <summary>
        /// Thumbnail image
        /// </summary>
        public string Thumbnail { get; set; }
        /// <summary>
        /// Indicate whether or not being collapsed
        /// </summary>
        public bool IsCollapsed { get; set; }
        /// <summary>
        /// Collapsed position
        /// </summary>
        public Point3D CollapsedPosition { get; set; }
        /// <summary>
        /// Collapsed size
        /// </summary>
        public Size3D CollapsedSize { get; set; }
        #endregion
        #region From FactoryAssetInstanceModel
        /// <summary>
        /// MTTR (Mean Time To Repair).
        /// </summary>
        public double MTTR { get; set; }

        /// <summary>
        /// MTTR time unit
        /// </summary>
        [XmlIgnore]
        public TimeUnit MTTRTimeUnit { get; set; }

        /// <summary>
        /// MTTR Distribution Variability, in percentage, it is used to determine the variability of the breakdown of the workstation.
        /// </summary>
        public double MTTRDistributionVariability { get; set; }

        /// <summary>
        /// Holds the string representation of MTTR Distribution.
        /// </summary>
        public string MTTRDistribution { get; set; }

        /// <summary>
        /// MTBF (Mean Time Between Failure).
        /// </summary>
        public double MTBF { get; set; }

        /// <summary>
        /// MTBF Time unit
        /// </summary>
        [XmlIgnore]
        public TimeUnit MTBFTimeUnit { get; set; }

        /// <summary>
        /// MTBF Distribution Variability, in percentage, it is used to determine the variability of the breakdown of the workstation.
        /// </summary>
        public double MTBFDistributionVariability { get; set; }

        /// <summary>
        /// Holds the string representation of MTBF Distribution.
        /// </summary>
        public string MTBFDistribution { get; set; }

        /// <summary>
        /// Indicate whether or not operations run sequentially.
        /// </summary>
        public bool IsSequentialOperations { get; set; }
        /// <summary>
        /// Processors
        /// </summary>
        public List<string> AssignedProcessors { get; set; }
        /// <summary>
        /// Travel Times
        /// </summary>
        public double[][] TravelTimes { get; set; }
        /// <summary>
        /// Travel time unit
        /// </summary>
        public TimeUnit TravelTimeUnit { get; set; }
        /// <summary>
        /// Operation priority table
        /// </summary>
        public SerializableDictionary<string, int> OperationPriorityTable { get; set; }
        /// <summary>
        /// Connection priority table
        /// </summary>
        public SerializableDictionary<string, int> ConnectorPriorityTable { get; set; }
        /// <summary>
        /// Whether or not to combine cycle time
        /// </summary>
        public bool CombineCycleTime { get; set; }
        /// <summary>
        /// Indicate whether to use random or schedule
        /// </summary>
        public ReleaseType ReleasePattern { get; set; }

        /// <summary>
        /// List of release scheduling items
        /// </summary>
        public List<SchedulingItem> ReleaseSchedulingItems { get; set; }

        /// <summary>
        /// whether or not repeat the scheduling
        /// </summary>
        public bool IsReleaseScheduleRepeated { get; set; }
        /// <summary>
        /// Scheduling items unit
        /// </summary>
        public TimeUnit SchedulingItemsUnit { get; set; }
        /// <summary>
        /// Target Quantity
        /// </summary>
        public int TargetQuantity { get; set; }

        /// <summary>
        /// Production rate time unit
        /// </summary>
        public TimeUnit ProductionRateTimeUnit { get; set; }

        /// <summary>
        /// Upper alert percentage value
        /// </summary>
        public double UpperAlertValue { get; set; }
        /// <summary>
        /// Lower alert percentage value
        /// </summary>
        public double LowerAlertValue { get; set; }

        /// <summary>
        /// Indicate whether or not station is on
        /// </summary>
        public bool IsOn { get; set; }

        /// <summary>
        /// Worked out from StationType each time, so it is not stored when serialised.
        /// </summary>
        [XmlIgnore]
        public bool IsCrossDomainStation
        {
            get
            {
                // Factory, Ignore and Group stations are not cross-domain; every other station
                // type is.
                return this.StationType == StationType.Factory || this.StationType == StationType.Ignore ||
                    this.StationType == StationType.Group ? false : true;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public DMStation() :
            base()
        {
            // New stations start with empty operation and priority collections so that callers can
            // add to them straight away without null checks.
            Operations = new List<DMOperation>();
            CombineCycleTime = false;
            StationOutput = StationOutputType.OutputForEach;
            OperationPriorityTable = new SerializableDictionary<string, int>();
            ConnectorPriorityTable = new SerializableDictionary<string, int>();
        }

        /// <summary>
        /// Copies the settings without rebuilding operations, then puts a new list around the same
        /// DMOperation objects, whose Station still points at the source.
        /// </summary>
        public DMStation(DMStation other) :
            base(other)
        {
            CopyPropertiesFrom(other, false);
            Operations = other.Operations == null ? null : new List<DMOperation>(other.Operations);
            // The travel-time table is copied row by row, so later resizing of this station's
            // table leaves the source untouched.
            CopyTravelTimes(other);
        }

        /// <summary>
        /// Copies every station setting except the id and the base class data. copyChildren is
        /// accepted but never used.
        /// </summary>
        public void CopyPropertiesFrom(DMStation other, bool copyOperations = true, bool copyChildren = false)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            this.AssetId = other.AssetId;
            this.AssetName = other.AssetName;
            this.StationType = other.StationType;
            this.Position = other.Position;
            this.Size = other.Size;
            this.CADEntityHandle = other.CADEntityHandle;
            this.IgnoreRoutingRuleWhenUnavailable = other.IgnoreRoutingRuleWhenUnavailable;
            this.ImageFilePath = other.ImageFilePath;
            this.IsCollapsed = other.IsCollapsed;
            this.CollapsedSize = other.CollapsedSize;
            this.CollapsedPosition = other.CollapsedPosition;
            this.IsFlip = other.IsFlip;
            this.IsOn = other.IsOn;
            this.IsReleaseScheduleRepeated = other.IsReleaseScheduleRepeated;
            this.IsSequentialOperations = other.IsSequentialOperations;
            this.LowerAlertValue = other.LowerAlertValue;
            this.UpperAlertValue = other.UpperAlertValue;
            this.CombineCycleTime = other.CombineCycleTime;
            this.MTBF = other.MTBF;
            this.MTBFDistribution = other.MTBFDistribution;
            this.MTBFDistributionVariability = other.MTBFDistributionVariability;
            this.MTBFTimeUnit = other.MTBFTimeUnit;
            this.MTTR = other.MTTR;
            this.MTTRDistribution = other.MTTRDistribution;
            this.MTTRDistributionVariability = other.MTTRDistributionVariability;
            this.MTTRTimeUnit = other.MTTRTimeUnit;
            this.OutputRoutingRule = other.OutputRoutingRule;
            this.ProductionRateTimeUnit = other.ProductionRateTimeUnit;
            this.ReleasePattern = other.ReleasePattern;
            // Each schedule step is copied, so the two stations do not share SchedulingItem
            // objects.
            this.ReleaseSchedulingItems = other.ReleaseSchedulingItems == null ? null : other.ReleaseSchedulingItems.Select(s => new SchedulingItem(s)).ToList();
            this.SchedulingItemsUnit = other.SchedulingItemsUnit;
            this.TargetQuantity = other.TargetQuantity;
            this.Thumbnail = other.Thumbnail;
            this.TravelTimeUnit = other.TravelTimeUnit;
            this.StationOutput = other.StationOutput;
            this.OperationPriorityTable = other.OperationPriorityTable == null ? null : new SerializableDictionary<string, int>(other.OperationPriorityTable);
            this.ConnectorPriorityTable = other.ConnectorPriorityTable == null ? null : new SerializableDictionary<string, int>(other.ConnectorPriorityTable);
            // When operations are copied, each copy keeps its settings but gets a new id and no
            // connections, and is attached to this station.
            if (copyOperations)
            {
                this.Operations = new List<DMOperation>();
                // Throws a NullReferenceException when the source station has a null Operations
                // list.
                foreach (DMOperation op in other.Operations)
                {
                    DMOperation n = new DMOperation();
                    n.CopyPropertiesFrom(op, false);
                    this.Operations.Add(n);
                    // Station is set after CopyPropertiesFrom, because that call copies the back
                    // reference of the source operation.
                    n.Station = this;
                }
            }
            
        }

        /// <summary>
        /// Copy travel times from source station
        /// </summary>
        /// <param name="sourceStation"></param>
        public void CopyTravelTimes(DMStation sourceStation)
        {
            //copy processors
            AssignedProcessors = (sourceStation.AssignedProcessors == null ? null : new List<string>(sourceStation.AssignedProcessors));
            //copy travel times
            TravelTimes = TowDimensionArrayUtils.CopyArray(sourceStation.TravelTimes);
        }

        /// <summary>
        /// Deep equal to others
        /// </summary>
        public bool EqualsByDeepComparison(DMStation other)
        {
            // Only the id, asset id, asset name and station type are compared; settings and
            // operations have no effect on the result.
            if (other == null)
            {
                return false;
            }
            //compare id
            if (this.EntityId != other.EntityId)
            {
                return false;
            }

            //compare asset id
            if (this.AssetId != other.AssetId)
            {
                return false;
            }

            //compare asset name
            if (this.AssetName != other.AssetName)
            {
                return false;
            }

            //compare station type
            if (this.StationType != other.StationType)
            {
                return false;
            }
            return true;
        }

        protected override bool DeepEqualToOther(FactoryEntity other)
        {
            // The base has already matched the type, so the station comparison above is used.
            return EqualsByDeepComparison(other as DMStation);
        }
        #endregion
    }
}
