/*
 * Holds the process model: its stations, each with its operations, the operation connections
 * between them, and document settings strings. Clone produces a copy through the copy constructor.
 * DeleteEntity takes an entity id and removes whichever station or connection has it. It calls
 * into DMOperation so that the operations at the ends of each removed connection drop its id from
 * their connection lists. GetOperationById, used throughout, searches the operations of every
 * station in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeRen.Core.Data.FactoryDataModel.Entities;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    /// <summary>
    /// Domain for Process type edits
    /// </summary>
    public class FactoryProcessModel : FactoryDomain
    {
        /// <summary>
        /// Used as the Name of every model built by the default constructor.
        /// </summary>
        public const string DOMAIN_NAME = "Process";
        /// <summary>
        /// XRecord names
        /// </summary>
        public const string FactoryPADictionaryName = "FactoryProcessAnalysis";

        public const string SubdictionaryName = "FactoryProcessAnalysisSubDict";
        public const string PABackgroundImageXRecordName = "FactoryProcessAnalysisBackgroundImage";
        public const string PADWGUnderlayModelXRecordName = "FactoryProcessAnalysisDWGUnderlayModel";
        public const string PADocumentOptionsXRecordName = "FactoryProcessAnalysisDocumentOptions";
        public const string PASequenceNumberXRecordName = "FactoryProcessAnalysisSequenceNumber";

        #region 4.0 Entity Definations
        /// <summary>
        /// List of Stations
        /// </summary>
        public List<DMStation> StationList { get; set; }
        /// <summary>
        /// List of OperationConnections
        /// </summary>
        public List<DMOperationConnection> OperationConnectionList { get; set; }
        #endregion
        /// <summary>
        /// Default Constructor
        /// </summary>
        public FactoryProcessModel()
        {
            this.Name = FactoryProcessModel.DOMAIN_NAME;
            this.StationList = new List<DMStation>();
            this.OperationConnectionList = new List<DMOperationConnection>();
        }
        /// <summary>
        /// copy constructor
        /// </summary>
        public FactoryProcessModel(FactoryProcessModel other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            this.BackgroundImage = other.BackgroundImage;
            this.CurrentSequenceNumber = other.CurrentSequenceNumber;
            this.DWGUnderlaySettingsString = other.DWGUnderlaySettingsString;
            this.Name = other.Name;
            // Each connection is rebuilt through DMOperationConnection's copy constructor; a null
            // list stays null.
            this.OperationConnectionList = other.OperationConnectionList == null ? null : other.OperationConnectionList.Select(n => new DMOperationConnection(n)).ToList();
            this.PADocumentOptionsString = other.PADocumentOptionsString;
            this.PADocumentSettingsString = other.PADocumentSettingsString;
            // Each station goes through DMStation's copy constructor, which puts the same
            // DMOperation objects into a new list. The clone's stations are new, but their
            // operations are shared with the source model.
            this.StationList = other.StationList == null ? null :
                other.StationList.Select(n => new DMStation(n)).ToList();
        }
        /// <summary>
        /// Document preference settings
        /// </summary>
        public string PADocumentSettingsString { get; set; }
        /// <summary>
        /// Document option string
        /// </summary>
        public string PADocumentOptionsString { get; set; }
        /// <summary>
        /// Current sequence number
        /// </summary>
        public string CurrentSequenceNumber { get; set; }
        /// <summary>
        /// Background image
        /// </summary>
        public string BackgroundImage { get; set; }
        /// <summary>
        /// whether or not show the DWG underlay
        /// </summary>
        public string DWGUnderlaySettingsString { get; set; }
        /// <summary>
        /// Deep copy method for this class
        /// </summary>
        public override FactoryDomain Clone()
        {
            return new FactoryProcessModel(this);
        }

        /// <summary>
        /// The id is checked against stations and then against connections. Both lookups always
        /// run, and an id matching neither leaves the model unchanged.
        /// </summary>
        public override void DeleteEntity(string entityId)
        {
            DMStation station = StationList.Find((inst) => inst.EntityId == entityId);

            if (station != null)
            {
                // Connections are removed while the station is still in StationList, so
                // GetOperationById can still find operations of this station at the far end of a
                // connection.
                foreach (DMOperation op in station.Operations)
                {
                    RemoveOperationConnectionsForOperation(op);
                }

                station.Operations.Clear();
                StationList.Remove(station);
            }

            DMOperationConnection connection = OperationConnectionList.Find((inst) => inst.EntityId == entityId);

            if (connection != null)
            {
                // Both ends are updated before the connection leaves the list, and an end whose
                // operation cannot be found is skipped.
                DMOperation fromOp = GetOperationById(connection.FromOperationId);

                if (fromOp != null)
                {
                    fromOp.RemoveConnectionAndQuantityFromOperation(connection);
                }

                DMOperation toOp = GetOperationById(connection.ToOperationId);

                if (toOp != null)
                {
                    toOp.RemoveConnectionAndQuantityFromOperation(connection);
                }

                OperationConnectionList.Remove(connection);
            }
        }

        public void RemoveOperationConnectionsForOperation(DMOperation op)
        {
            var connectionsToRemove = new List<DMOperationConnection>();
            int expectedCount = op.InputConnections.Count + op.OutputConnections.Count;

            foreach (DMOperationConnection oc in OperationConnectionList)
            {
                if (oc.FromOperationId == op.Id)
                {
                    connectionsToRemove.Add(oc);
                    // The ToOperationId test below does not read FromOperationId, so a connection
                    // from op to op still matches there and is collected a second time.
                    oc.FromOperationId = null;
                    // The operation at the other end drops this connection id from its inputs or
                    // outputs.
                    DMOperation connectedOp = GetOperationById(oc.ToOperationId);

                    if (connectedOp != null)
                    {
                        connectedOp.RemoveConnectionAndQuantityFromOperation(oc);
                    }
                }

                if (oc.ToOperationId == op.Id)
                {
                    connectionsToRemove.Add(oc);
                    oc.ToOperationId = null;
                    DMOperation connectedOp = GetOperationById(oc.FromOperationId);

                    if (connectedOp != null)
                    {
                        connectedOp.RemoveConnectionAndQuantityFromOperation(oc);
                    }
                }

                // Stops scanning once as many connections have been found as the operation listed
                // in its inputs and outputs before the scan; a self connection is added twice and counts as two.
                if (connectionsToRemove.Count == expectedCount)
                {
                    break;
                }
            }

            // Removal is done after the loop, because removing from a List<T> while a foreach
            // enumerates it throws InvalidOperationException.
            OperationConnectionList = OperationConnectionList.Where(oc => !connectionsToRemove.Contains(oc)).ToList();
        }

        /// <summary>
        /// Returns the first operation with that id in StationList order, or null when none
        /// matches.
        /// </summary>
        public DMOperation GetOperationById(string id)
        {
            foreach (DMStation station in StationList)
            {
                DMOperation op = station.Operations.Find((inst) => inst.Id == id);

                if (op != null)
                {
                    return op;
                }
            }
            return null;
        }
    }
}
