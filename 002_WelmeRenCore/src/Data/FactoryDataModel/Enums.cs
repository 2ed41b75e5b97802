using System;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    /// <summary>
    /// Enumeration of connection modes for describing layout topology.
    /// </summary>
    public enum ConnectionMode
    {
        /// <summary>
        /// Entities are directly connected to each other.
        /// </summary>
        Direct,

        /// <summary>
        /// Entities are explicitly connected with respect to input and output connectors.
        /// </summary>
        Explicit
    }

    /// <summary>
    /// Enumeration of types of operation quantities for processors.
    /// </summary>
    public enum OperationQuantityType
    {
        /// <summary>
        /// Operations are executed with a dynamically decided quantities that are between a minimum and maximum value.
        /// </summary>
        MinMax,

        /// <summary>
        /// Operations are executed with pre-decided quantities that are fixed values.
        /// </summary>
        Fixed,
    }

    /// <summary>
    /// Enumeration of types of actions that operations are executed by operators for MFA.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Merge the incoming material move requests into single material move requests.
        /// No material handling would result because of execution of this operation.
        /// It is more a form of a container for joining different incoming material move requests.
        /// </summary>
        Merge,

        /// <summary>
        /// Split the incoming material move requests into multiple material move requests.
        /// No material handling would result because of execution of this operation.
        /// It is more a form of a container for splitting a single material move request to 
        /// multiple material move requests.
        /// </summary>
        Split,

        /// <summary>
        /// Execute material handling for the specified material move requests. 
        /// (e.g. Request to move 20 A from S1 to P1, 5 A would be moved for every operation 
        /// since the operation quantity would be set to 5)
        /// </summary>
        Passthrough,
    }

    /// <summary>
    /// Enumeration of types of analysis available for layouts, i.e. Layout Analysis, Process Simulation and Material Flow Analysis.
    /// </summary>
    [Flags]
    public enum DomainType
    {
        /// <summary>
        /// Layout Analysis.
        /// </summary>
        Layout = 1,
        /// <summary>
        /// Process Simulation.
        /// </summary>
        Process = 1 << 1,
        /// <summary>
        /// Material Flow Analysis.
        /// </summary>
        MFA = 1 << 2,
        /// <summary>
        /// All available domains.
        /// </summary>
        All = Layout | Process | MFA,
        /// <summary>
        /// The factory layout (Layout Analysis) domain, as the host's callers name it.
        /// </summary>
        Factory = Layout,
        FACTLAYOUT = Layout
    }

    /// <summary>
    /// Enumeration of supported types of layout entities.
    /// </summary>
    public enum EntityType
    {
        /// <summary>
        /// Implicit values run 0 to 3 in declaration order; inserting a member shifts every later
        /// value.
        /// </summary>
        Instance,
        Group,
        Sublayout,
        Layer
    }

    /// <summary>
    /// Enumeration of types of output routings for operators.
    /// </summary>
    public enum OutputRoutingType
    {
        /// <summary>
        /// Material move requests are routed to the first downstream operator with space to stage material move requests.
        /// </summary>
        FirstAvailable,

        /// <summary>
        /// Material move requests are routed to the downstream operator with the shortest queue of material move
        /// requests awaiting execution.
        /// </summary>
        ShortestQueue,

        /// <summary>
        /// Material move requests are routed to the downstream operator with the longest queue of material move
        /// requests awaiting execution.
        /// </summary>
        LongestQueue,

        /// <summary>
        /// Material move requests are cycled through the downstream operators such that each operator receives
        /// the next material move request in turn.
        /// </summary>
        RoundRobin,

        /// <summary>
        /// Material move requests are randomly routed to one of the downstream operators.
        /// </summary>
        Random,

        /// <summary>
        /// Percentage.
        /// </summary>
        Percentage,
    }

    /// <summary>
    /// Enumeration of stations types that are supported by Factory Mechanical.
    /// </summary>
    public enum StationType
    {
        /// <summary>
        /// Unspecified or None.
        /// </summary>
        Unspecified,

        /// <summary>
        /// No simulation information.
        /// </summary>
        Ignore,

        /// <summary>
        /// Part source, generates parts that act as input to the model.
        /// </summary>
        Source,

        /// <summary>
        /// Queue, waits until there is something to operate on.
        /// </summary>
        Buffer,

        /// <summary>
        /// A processor. A station at which processes or operations are performed on parts.
        /// /// </summary>
        Processor,

        /// <summary>
        /// End Product. A station at which continuous flow products are accumulated to count end products.
        /// </summary>
        EndProduct,

        /// <summary>
        /// Operator. Moves the part to the next station in the model.
        /// </summary>
        Operator,

        /// <summary>
        /// Group station. It groups a group of operator station.
        /// </summary>
        Group,

        /// <summary>
        /// The factory itself; carries no simulation information of its own.
        /// </summary>
        Factory
    }

    /// <summary>
    /// Enumeration of stations output types supported in Simulation.
    /// </summary>
    public enum StationOutputType
    {
        /// <summary>
        /// A single action created when the last item or material container/type is produced. 
        /// Progress messages are all updated to indicate that the output is complete and the wait time is zero.
        /// </summary>
        SingleOutputForLast,

        /// <summary>
        /// An action created when each item or material container/type is produced.
        /// Progress messages are updated to indicate completion time and wait time.
        /// </summary>
        OutputForEach
    }

    /// <summary>
    /// Enumeration of project properties supported in Factory Mechanical Simulation.
    /// </summary>
    public enum ProjectProperty
    {
        /// <summary>
        /// Automaton file subtype - 0 for undefined; 1 for layout;  2 for equipment, 3 for process chart.
        /// </summary>
        FileSubtype,

        /// <summary>
        /// A unique part number that identifies the part or assembly.
        /// </summary>
        PartNumber,

        /// <summary>
        /// Your definition of stock number. This is typically a numbering system used to identify items in inventory.
        /// </summary>
        StockNumber,

        /// <summary>
        /// A brief description of the item or subassembly.
        /// </summary>
        Description,

        /// <summary>
        /// A free-format revision indicator, such as A, B, C, 1, 2, or 3.
        /// </summary>
        RevisionNumber,

        /// <summary>
        /// A user-defined field for the project name.
        /// </summary>
        Project,

        /// <summary>
        /// The name of the CAD designer for this item.
        /// </summary>
        Designer,

        /// <summary>
        /// The name of the person in charge of engineering approval.
        /// </summary>
        Authority,

        /// <summary>
        /// A free-format code for the cost center to be charged for this part.
        /// </summary>
        CostCenter,

        /// <summary>
        /// An estimated manufactured cost of the part.
        /// </summary>
        EstimatedCost,

        /// <summary>
        /// The read-only date that the file was first saved or checked-in to the database.
        /// </summary>
        CreateDate,

        /// <summary>
        /// A field for recording the name of your supplier.
        /// </summary>
        Vendor,

        /// <summary>
        /// A field for recording a URL associated with this part.
        /// </summary>
        WEBLink
    }

    /// <summary>
    /// Enumeration of rate units supported in Factory Mechanical Simulation.
    /// </summary>
    public enum RateUnit
    {
        /// <summary>
        /// PerDay is 0 and PerSecond is 3; the numbers say nothing about magnitude. As rates, 1 per
        /// minute equals 60 per hour and 1440 per day.
        /// </summary>
        PerDay,
        PerHour,
        PerMinute,
        PerSecond
    }

    /// <summary>
    /// Enumeration of ReleaseType supported in Factory Mechanical Simulation.
    /// </summary>
    public enum ReleaseType
    {
        /// <summary>
        /// Fixed is 0, so an unset ReleaseType reads as Fixed.
        /// </summary>
        Fixed,
        Schedule
    }

    /// <summary>
    /// Enumeration of summary properties supported in Factory Mechanical Simulation.
    /// </summary>
    public enum SummaryProperty
    {
        /// <summary>
        /// Values run 0 to 7 in declaration order; new members go at the end to keep earlier
        /// values.
        /// </summary>
        Title,
        Company,
        Category,
        Comments,
        Author,
        Keywords,
        Subject,
        Manager
    }

    /// <summary>
    /// Enumeration of types of property data supported in Factory Mechanical Simulation.
    /// </summary>
    public enum PropertyDataType
    {
        /// <summary>
        /// Numbering starts at 1, so default(PropertyDataType), which is 0, is not a named member
        /// and matches no case in a switch over them.
        /// </summary>
        String = 1,
        Number = 2,
        Boolean = 3,
        Date = 4,
        Enums = 5
    }
}
