/*
 * Holds the data of one process operation: its timing, failure and release settings, flow-item
 * look, action items and the connections entering and leaving it. Connection ids sit in
 * InputConnections and OutputConnections, which removal treats as index-parallel to the matching
 * quantity lists, while OutputConnectionPercentageMap holds a share per output connection id. The
 * default constructor fills every collection and sets the defaults. The copy constructor and
 * CopyPropertiesFrom copy the settings and either duplicate the connection data or reset it to
 * empty. RemoveConnectionAndQuantityFromOperation drops one connection id from these collections
 * and hands its percentage to another output.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;
using WelmeRen.Collections;
using WelmeRen.Core.Utilities;
using System.Linq;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    /// <summary>
    /// Operation Action Item
    /// </summary>
    public class OperationActionItem
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public OperationActionItem()
        { }
        /// <summary>
        /// copy constructor
        /// </summary>
        public OperationActionItem(OperationActionItem other)
        {
            // Copies both values, so the new item can be changed without affecting the source
            // item.
            this.PartNumber = other.PartNumber;
            this.ConnectionId = other.ConnectionId;
        }
        /// <summary>
        /// Connection share
        /// </summary>
        public double PartNumber { get; set; }
        /// <summary>
        /// Connection key
        /// </summary>
        public string ConnectionId { get; set; }
    }
    /// <summary>
    /// Operation entity
    /// </summary>
    public class DMOperation
    {
        #region Names/IDs

        /// <summary>
        /// The Id of the operation
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The name of the operation
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The handle to the FactOperation
        /// </summary>
        public long HandleOfFactOperation { get; set; }
        #endregion 

        #region Connections

        /// <summary>
        /// The inputs connections of the operations
        /// </summary>
        public List<string> InputConnections { get; set; }

        /// <summary>
        /// The queue size for the input connections of the operation
        /// </summary>
        public List<int> InputConnectionQuantities { get; set; }
        /// <summary>
        /// The queue size(value) map for the input connections of the operation (key)
        /// </summary>
        public SerializableDictionary<string, int> InputConnectionQuantityMap { get; set; }

        /// <summary>
        /// The outputs connections of the operation
        /// </summary>
        public List<string> OutputConnections { get; set; }

        /// <summary>
        /// The queue size for the output connections of the operation
        /// </summary>
        public List<int> OutputConnectionQuantities { get; set; }
        /// <summary>
        /// The queue size(value) map for the output connections of the operation(key)
        /// </summary>
        public SerializableDictionary<string, int> OutputConnectionQuantityMap { get; set; }

        /// <summary>
        /// Indicates if the output connections is distributed by Round Robin or Measured Percentage.
        /// </summary>
        public OutputRoutingType OutputRoutingRule { get; set; }

        /// <summary>
        /// Indicates whether the routing rule is ignored when a connection is unavailable.
        /// </summary>
        public bool IgnoreRoutingRuleWhenUnavailable { get; set; }

        /// <summary>
        /// Indicates if output actions match the number of input parts, one-to-many, or one-to-one
        /// </summary>
        public OperationQuantityType OperationQuantity { get; set; }

        /// <summary>
        /// Routing percentages
        /// </summary>
        public SerializableDictionary<string, double> OutputConnectionPercentageMap { get; set; }

        #endregion

        #region From FactOperation

        /// <summary>
        /// Back reference to the owning station. It is left out of XML serialization and the
        /// default constructor does not set it, so a new or deserialized operation has a null
        /// station until one is assigned.
        /// </summary>
        [XmlIgnore]
        public DMStation Station { get; set; }

        public string OperationSequenceNumber { get; set; }

        public int FlowItemShape { get; set; }

        public Color FlowItemColor { get; set; }

        public double ProcessingTime { get; set; }

        public TimeUnit ProcessingTimeUnit { get; set; }

        public double ProcessingTimeDistributionVariability { get; set; }

        public string ProcessingTimeDistribution { get; set; }

        public bool OperatorIsRequiredForProcessing { get; set; }

        public double SetupTime { get; set; }

        public TimeUnit SetupTimeUnit { get; set; }

        public double SetupTimeDistributionVariability { get; set; }

        public string SetupTimeDistribution { get; set; }

        public bool OperatorIsRequiredForSetup { get; set; }

        public ActionType OperationActionType { get; set; }

        public List<OperationActionItem> ActionItems { get; set; }

        public double MinimumQuantity { get; set; }

        public double MaximumQuantity { get; set; }

        public bool MaximumQuantityEnabled { get; set; }

        public double FixedQuantity { get; set; }

        public double MTTR { get; set; }

        public TimeUnit MTTRTimeUnit { get; set; }

        public double MTTRDistributionVariability { get; set; }

        public string MTTRDistribution { get; set; }

        public double MTBF { get; set; }

        public TimeUnit MTBFTimeUnit { get; set; }

        public double MTBFDistributionVariability { get; set; }

        public string MTBFDistribution { get; set; }

        public double SourceReleaseQuantity { get; set; }

        public bool HasInfiniteReleaseQuantity { get; set; }

        public double OutputRate { get; set; }

        public TimeUnit OutputRateUnit { get; set; }

        public double OutputRateVariability { get; set; }

        public string OutputRateDistribution { get; set; }

        public double BufferSize { get; set; }

        public int TargetQuantity { get; set; }

        public TimeUnit ProductionRateTimeUnit { get; set; }

        #endregion 

        /// <summary>
        /// Whether is expanded in UI
        /// </summary>
        public bool IsExpanded { get; set; }
        /// <summary>
        /// Default constructor
        /// </summary>
        public DMOperation()
        {
            // Each instance built here gets a fresh GUID string, so operations created this way
            // have distinct ids.
            this.Id = Guid.NewGuid().ToString();

            // The connection collections start empty rather than null;
            // RemoveConnectionAndQuantityFromOperation, and CopyPropertiesFrom with copyConnection
            // set, read them without checking for null.
            this.InputConnections = new List<string>();
            this.InputConnectionQuantities = new List<int>();
            this.InputConnectionQuantityMap = new SerializableDictionary<string, int>();

            this.OutputConnections = new List<string>();
            this.OutputConnectionQuantities = new List<int>();
            this.OutputConnectionQuantityMap = new SerializableDictionary<string, int>();

            // ActionItems starts empty, but CopyPropertiesFrom sets it to null when the source's
            // list is null.
            this.ActionItems = new List<OperationActionItem>();
            this.OutputConnectionPercentageMap = new SerializableDictionary<string, double>();

            // Default flow items are pure blue (RGB 0, 0, 255).
            this.FlowItemColor = Color.FromRgb(0, 0, 255);
            this.OperationActionType = ActionType.Passthrough;
            this.ProductionRateTimeUnit = TimeUnit.Minutes;
            this.OperatorIsRequiredForProcessing = true;
            this.OperatorIsRequiredForSetup = true;
            this.OperationQuantity = OperationQuantityType.MinMax;
            // An unset maximum is represented by double.MaxValue together with
            // MaximumQuantityEnabled false.
            this.MaximumQuantity = double.MaxValue;
            this.MaximumQuantityEnabled = false;
            this.FixedQuantity = 1;
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public DMOperation(DMOperation other, bool newId = false)
        {
            // With newId true the copy gets a fresh GUID and can sit beside the source without
            // sharing an id. Otherwise both carry one id, and GetOperationById returns whichever
            // it reaches first.
            this.Id = newId ? Guid.NewGuid().ToString() : other.Id; 

            // The id is set first because CopyPropertiesFrom never writes Id. Passing true also
            // duplicates the connection lists and maps into new collections.
            this.CopyPropertiesFrom(other, true);
            
        }
        /// <summary>
        /// Copy properties
        /// </summary>
        /// <param name="other"></param>
        /// <param name="copyConnection"></param>
        public void CopyPropertiesFrom(DMOperation other, bool copyConnection = false)
        {
            // A null source throws before any property of this operation has been changed.
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            this.Name = other.Name;
            // The station reference is shared, not copied; DMStation.CopyPropertiesFrom reassigns
            // it to the new station after calling this method.
            this.Station = other.Station;
            this.BufferSize = other.BufferSize;
            this.FlowItemColor = other.FlowItemColor;
            this.FlowItemShape = other.FlowItemShape;
            this.HandleOfFactOperation = other.HandleOfFactOperation;
            this.HasInfiniteReleaseQuantity = other.HasInfiniteReleaseQuantity;
            this.IsExpanded = other.IsExpanded;
            this.MinimumQuantity = other.MinimumQuantity;
            this.OperationSequenceNumber = other.OperationSequenceNumber;
            this.OperationActionType = other.OperationActionType;
            this.ProductionRateTimeUnit = other.ProductionRateTimeUnit;
            this.SourceReleaseQuantity = other.SourceReleaseQuantity;
            this.TargetQuantity = other.TargetQuantity;
            this.MTTR = other.MTTR;
            this.MTTRDistribution = other.MTTRDistribution;
            this.MTTRDistributionVariability = other.MTTRDistributionVariability;
            this.MTTRTimeUnit = other.MTTRTimeUnit;
            this.MTBF = other.MTBF;
            this.MTBFDistribution = other.MTBFDistribution;
            this.MTBFDistributionVariability = other.MTBFDistributionVariability;
            this.MTBFTimeUnit = other.MTBFTimeUnit;
            this.ProcessingTime = other.ProcessingTime;
            this.ProcessingTimeDistribution = other.ProcessingTimeDistribution;
            this.ProcessingTimeDistributionVariability = other.ProcessingTimeDistributionVariability;
            this.ProcessingTimeUnit = other.ProcessingTimeUnit;
            this.OperatorIsRequiredForProcessing = other.OperatorIsRequiredForProcessing;
            this.SetupTime = other.SetupTime;
            this.SetupTimeDistribution = other.SetupTimeDistribution;
            this.SetupTimeDistributionVariability = other.SetupTimeDistributionVariability;
            this.SetupTimeUnit = other.SetupTimeUnit;
            this.OperatorIsRequiredForSetup = other.OperatorIsRequiredForSetup;
            this.OutputRate = other.OutputRate;
            this.OutputRateUnit = other.OutputRateUnit;
            this.OutputRateVariability = other.OutputRateVariability;
            this.OutputRateDistribution = other.OutputRateDistribution;
            this.OutputRoutingRule = other.OutputRoutingRule;
            this.IgnoreRoutingRuleWhenUnavailable = other.IgnoreRoutingRuleWhenUnavailable;
            this.OperationQuantity = other.OperationQuantity;
            this.MaximumQuantity = other.MaximumQuantity;
            this.MaximumQuantityEnabled = other.MaximumQuantityEnabled;
            this.FixedQuantity = other.FixedQuantity;
            // Each action item is rebuilt through its copy constructor, so the copy's list and
            // items are separate from the source's; a null list stays null.
            this.ActionItems = other.ActionItems ==  null ? null : 
                other.ActionItems.Select(n => new OperationActionItem(n)).ToList();
            // With copyConnection set, the connection ids, quantities and percentage map are
            // duplicated into new collections, so later edits on either operation do not reach the
            // other. The source's lists must not be null here, because the List<T> constructor
            // throws ArgumentNullException on a null source.
            if (copyConnection)
            {
                this.InputConnectionQuantities = new List<int>(other.InputConnectionQuantities);
                this.InputConnectionQuantityMap = new SerializableDictionary<string, int>(other.InputConnectionQuantityMap);
                this.OutputConnectionQuantities = new List<int>(other.OutputConnectionQuantities);
                this.OutputConnectionQuantityMap = new SerializableDictionary<string, int>(other.OutputConnectionQuantityMap);
                this.InputConnections = new List<string>(other.InputConnections);
                this.OutputConnections = new List<string>(other.OutputConnections);
                this.OutputConnectionPercentageMap = new SerializableDictionary<string, double>(other.OutputConnectionPercentageMap);
            }
            else
            {
                // Without copyConnection, every connection collection is replaced by an empty one,
                // discarding any connections this operation held, so it ends up with none.
                this.InputConnectionQuantities = new List<int>();
                this.InputConnectionQuantityMap = new SerializableDictionary<string, int>();
                this.OutputConnectionQuantities = new List<int>();
                this.OutputConnectionQuantityMap = new SerializableDictionary<string, int>();
                this.InputConnections = new List<string>();
                this.OutputConnections = new List<string>();
                this.OutputConnectionPercentageMap = new SerializableDictionary<string, double>();
            }
        }
        /// <summary>
        /// Remove connection
        /// </summary>
        public void RemoveConnectionAndQuantityFromOperation(DMOperationConnection connection)
        {
            // A null connection is ignored.
            if (connection == null)
            {
                return;
            }
            //remove map info
            if (OutputConnectionPercentageMap.ContainsKey(connection.EntityId))
            {
                // The removed connection's share is added to the first remaining entry in the
                // map's enumeration order, so the total stays the same. Example: removing A from
                // {A: 30, B: 70} leaves {B: 100}. If A was the only entry, its share is dropped
                // with it.
                double percentage = OutputConnectionPercentageMap[connection.EntityId];
                OutputConnectionPercentageMap.Remove(connection.EntityId);
                //update counterparts
                if (OutputConnectionPercentageMap.Count > 0)
                {
                    OutputConnectionPercentageMap[OutputConnectionPercentageMap.First().Key] += percentage;
                }
            }

            //remove quantity info
            int index = InputConnections.IndexOf(connection.EntityId);
            // Input ids are searched first, and the output list only when the id is not an input,
            // so each call removes the id from one list only. For a connection from an operation
            // to itself, DeleteEntity calls this twice on that operation, clearing the input entry
            // first and the output entry second.
            if (index >= 0)
            {
                InputConnections.RemoveAt(index);
                // The quantity entry at the same index is removed only if the quantity list is
                // long enough to hold one there; a shorter list is left unchanged.
                if (InputConnectionQuantities.Count > index)
                {
                    InputConnectionQuantities.RemoveAt(index);
                }
            }
            else
            {
                index = OutputConnections.IndexOf(connection.EntityId);
                if (index >= 0)
                {
                    OutputConnections.RemoveAt(index);
                    // Same index pairing as for inputs, applied to OutputConnections and
                    // OutputConnectionQuantities.
                    if (OutputConnectionQuantities.Count > index)
                    {
                        OutputConnectionQuantities.RemoveAt(index);
                    }
                }
            }
        }
    }
}
