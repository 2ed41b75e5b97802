/*
 * Holds the MFA domain of the factory model: lists of stations, operations, products, operation
 * connections and operation-product records, plus four string analysis settings. Records refer to
 * each other by string ids, such as a station's OperatationIds, an operation's StationId,
 * RootOperationId, NextConnectionId and OperationProductId, a connection's From and To operation
 * ids and an operation-product's ProductId, and also by long CAD handles; nothing here checks that
 * those ids resolve. Clone runs through copy constructors, each building new lists, so a cloned
 * model shares no list instance with its source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using System.Windows.Media.Media3D;

namespace WelmeRen.Core.Data.FactoryDataModel
{
  public class FactoryMFAModel : FactoryDomain
  {
    #region Constants
    /// <summary>
    /// The default constructor names the domain with this constant; the copy constructor keeps the
    /// source's Name instead.
    /// </summary>
    public const string DOMAIN_NAME = "MFA"; 
    #endregion

    #region Public members

    #region Constructor methods
    /// <summary>
    /// All five lists start empty and non-null, but Settings stays null until assigned.
    /// </summary>
    public FactoryMFAModel()
    {
      Name = DOMAIN_NAME;
      StationList = new List<MFAStation>();
      OperatationList = new List<MFAOperation>();
      ProductList = new List<MFAProduct>();
      OperationConnectionList = new List<MFAOperationConnection>();
      OperationProductList = new List<MFAOperationProduct>();
    }

    /// <summary>
    /// Each list that is null in the source stays null; otherwise it is rebuilt from the
    /// per-element copy constructors, so editing a copied station or operation leaves the source's
    /// objects unchanged.
    /// </summary>
    public FactoryMFAModel(FactoryMFAModel other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      Name = other.Name;
      OperatationList = other.OperatationList == null ? null : other.OperatationList.Select(n => new MFAOperation(n)).ToList();
      OperationConnectionList = other.OperationConnectionList == null ? null : other.OperationConnectionList.Select(n => new MFAOperationConnection(n)).ToList();
      OperationProductList = other.OperationProductList == null
        ? null
        : other.OperationProductList.Select(n => new MFAOperationProduct(n)).ToList();
      ProductList = other.ProductList == null
        ? null : other.ProductList.Select(n => new MFAProduct(n)).ToList();
      Settings = other.Settings == null ? null : new AnalysisSetting(other.Settings);
      StationList = other.StationList == null ? null : other.StationList.Select(n => new MFAStation(n)).ToList();
    }
    #endregion // Constructor methods

    #region Properties

    public List<MFAStation> StationList { get; set; }

    public List<MFAOperation> OperatationList { get; set; }

    public List<MFAProduct> ProductList { get; set; }

    public List<MFAOperationConnection> OperationConnectionList { get; set; }
    

    public List<MFAOperationProduct> OperationProductList
    {
      get;
      set;
    }

    public AnalysisSetting Settings { get; set; }

    #endregion // Properties

    /// <summary>
    /// Returns a deep copy built by the copy constructor above.
    /// </summary>
    public override FactoryDomain Clone()
    {
      return new FactoryMFAModel(this);
    }
    #endregion // Public members
  }

  #region Helper classes

  /// <summary>
  /// Holds four preference strings that are copied but not parsed here.
  /// </summary>
  public class AnalysisSetting
  {
    public string StationPreferences
    {
      get;
      set;
    }
    public string OperatationPreferences
    {
      get;
      set;
    }
    public string MeterUnitDefaults
    {
      get;
      set;
    }
    public string MeterPreferences
    {
      get;
      set;
    }

    public AnalysisSetting()
    {
    }

    /// <summary>
    /// Precondition: other must not be null, since its properties are read without a check.
    /// </summary>
    public AnalysisSetting(AnalysisSetting other)
    {
      MeterPreferences = other.MeterPreferences;
      MeterUnitDefaults = other.MeterUnitDefaults;
      OperatationPreferences = other.OperatationPreferences;
      StationPreferences = other.StationPreferences;
    }

  }

  /// <summary>
  /// A station is a FactoryEntity with a CAD handle, linked entity ids and handles, an optional
  /// position, the ids of its operations and numeric time, cost, uptime and energy figures.
  /// </summary>
  public class MFAStation : FactoryEntity, ICADEntityModel
  {
    #region Public members

    #region Constructor methods
    /// <summary>
    /// Each new station gets a fresh GUID and empty, non-null lists; a null Position means no
    /// position has been set.
    /// </summary>
    public MFAStation()
    {
      EntityId = Guid.NewGuid().ToString();
      Name = string.Empty;
      Identifier = string.Empty;
      OperatationIds = new List<string>();
      AssociatedCADEntityHandles = new List<long>();
      AssociatedEntityIds = new List<string>();
      Position = null;
    }

    /// <summary>
    /// The copy keeps the source's EntityId, so source and copy identify the same station and
    /// compare deep-equal.
    /// </summary>
    public MFAStation(MFAStation other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      AssociatedCADEntityHandles = other.AssociatedCADEntityHandles == null ? null : new List<long>(other.AssociatedCADEntityHandles);
      AssociatedEntityIds = other.AssociatedEntityIds == null ? null : new List<string>(other.AssociatedEntityIds);
      CADEntityHandle = other.CADEntityHandle;
      EnergyConsumptionRate = other.EnergyConsumptionRate;
      EntityId = other.EntityId;
      Identifier = other.Identifier;
      IdleCostRate = other.IdleCostRate;
      MTBF = other.MTBF;
      MTTR = other.MTTR;
      Name = other.Name;
      OperatationIds = other.OperatationIds == null ? null : new List<string>(other.OperatationIds);
      PercentageUptime = other.PercentageUptime;
      // Point3D? is a value type, so the position is copied, not shared.
      Position = other.Position;
      ProcessingCostRate = other.ProcessingCostRate;
      SetupCostRate = other.SetupCostRate;
    }
    #endregion

    #region Properties
    public long CADEntityHandle { get; set; }

    public List<string> AssociatedEntityIds { get; set; }

    public List<long> AssociatedCADEntityHandles { get; set; }

    public Point3D? Position { get; set; }

    public List<string> OperatationIds { get; set; }

    public double MTTR { get; set; }

    public double MTBF { get; set; }

    public string Identifier { get; set; }

    public double SetupCostRate { get; set; }

    public double ProcessingCostRate { get; set; }

    public double IdleCostRate { get; set; }

    public double PercentageUptime { get; set; }

    public double EnergyConsumptionRate { get; set; }

    #endregion // Properties

    /// <summary>
    /// The as cast turns null or a non-station into null, which the private overload answers with
    /// false; because the cast expression is typed MFAStation, the call binds to that private
    /// overload and does not recurse.
    /// </summary>
    public bool EqualsByDeepComparison(object other)
    {
      return EqualsByDeepComparison(other as MFAStation);
    }

    /// <summary>
    /// other is typed FactoryEntity, which has no implicit conversion to MFAStation, so this call
    /// binds to the object overload, which performs the cast.
    /// </summary>
    protected override bool DeepEqualToOther(FactoryEntity other)
    {
      return EqualsByDeepComparison(other);
    }

    #endregion // Public members

    #region Private methods

    /// <summary>
    /// Name, OperatationIds, MTTR and MTBF are not compared, so stations that differ only in those
    /// fields count as equal.
    /// </summary>
    private bool EqualsByDeepComparison(MFAStation other)
    {
      if (other == null)
      {
        return false;
      }

      if (EntityId != other.EntityId)
      {
        return false;
      }
      if (CADEntityHandle != other.CADEntityHandle)
      {
        return false;
      }
      // The handle lists are compared by count and membership, ignoring order: every handle in
      // this list must appear in the other's list, so {1,1,2} and {1,2,2} compare equal. Both
      // lists must be non-null.
      if (AssociatedCADEntityHandles.Count != other.AssociatedCADEntityHandles.Count)
      {
        return false;
      }
      if (AssociatedCADEntityHandles.Any() && AssociatedCADEntityHandles.Exists((n) => !other.AssociatedCADEntityHandles.Contains(n)))
      {
        return false;
      }
      if (AssociatedEntityIds.Count != other.AssociatedEntityIds.Count)
      {
        return false;
      }
      if (AssociatedEntityIds.Any() && AssociatedEntityIds.Exists((n) => !other.AssociatedEntityIds.Contains(n)))
      {
        return false;
      }
      // Two null positions are equal, a null and a set position are not, and two set positions
      // must match exactly.
      if (Position != other.Position)
      {
        return false;
      }
      if (Identifier != other.Identifier)
      {
        return false;
      }
      // The rates are compared with exact double equality, not a tolerance.
      if (SetupCostRate != other.SetupCostRate)
      {
        return false;
      }
      if (ProcessingCostRate != other.ProcessingCostRate)
      {
        return false;
      }
      if (IdleCostRate != other.IdleCostRate)
      {
        return false;
      }
      if (PercentageUptime != other.PercentageUptime)
      {
        return false;
      }
      if (EnergyConsumptionRate != other.EnergyConsumptionRate)
      {
        return false;
      }

      return true;
    }
    #endregion // Private methods
  }

  /// <summary>
  /// An operation is not a FactoryEntity; its identity is the string Id, and it is linked to a
  /// station, a root operation, a next connection and an operation-product record by string ids.
  /// </summary>
  public class MFAOperation : ICADEntityModel
  {
    #region Public members
    #region Constructor methods
    public MFAOperation()
    {

    }

    /// <summary>
    /// Every property is a string, long or double, so copying the values gives a fully independent
    /// copy.
    /// </summary>
    public MFAOperation(MFAOperation other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      CADEntityHandle = other.CADEntityHandle;
      DesiredProductionRateUnitPerDay = other.DesiredProductionRateUnitPerDay;
      DesiredProductionRateUnitPerMin = other.DesiredProductionRateUnitPerMin;
      Id = other.Id;
      Name = other.Name;
      NextConnectionId = other.NextConnectionId;
      OperationProductId = other.OperationProductId;
      OperationType = other.OperationType;
      ProcessingTime = other.ProcessingTime;
      RootOperationId = other.RootOperationId;
      SetupTime = other.SetupTime;
      StationId = other.StationId;
    } 
    #endregion // Constructor methods

    #region Public properties

    public string Id { get; set; }
    
    public string Name { get; set; }
    public long CADEntityHandle { get; set; }
    
    public double ProcessingTime { get; set; }
    public double SetupTime { get; set; }
    
    public double DesiredProductionRateUnitPerMin { get; set; }
    public double DesiredProductionRateUnitPerDay { get; set; }
    
    public string OperationType { get; set; }
    public string RootOperationId { get; set; }
    public string NextConnectionId { get; set; }
    
    public string StationId { get; set; }
    public string OperationProductId { get; set; }

    #endregion // Public properties

    /// <summary>
    /// True exactly when OperationProductId is neither null nor empty; RootOperationId plays no
    /// part, e.g. an empty OperationProductId yields false whatever RootOperationId holds.
    /// </summary>
    public bool IsRootOperation
    {
      get
      {
        return !string.IsNullOrEmpty(OperationProductId);
      }
    } 


    /// <summary>
    /// As with stations, the cast expression is typed MFAOperation, so this binds to the private
    /// overload; null or a non-operation yields false.
    /// </summary>
    public bool EqualsByDeepComparison(object other)
    {
      return EqualsByDeepComparison(other as MFAOperation);
    }
    #endregion

    #region Private methods
    /// <summary>
    /// All twelve properties are compared exactly; a NaN in any double field makes an operation
    /// unequal even to its own copy, because NaN never equals NaN.
    /// </summary>
    private bool EqualsByDeepComparison(MFAOperation other)
    {
      if (other == null)
      {
        return false;
      }

      if (Id != other.Id)
      {
        return false;
      }

      if (Name != other.Name)
      {
        return false;
      }

      if (CADEntityHandle != other.CADEntityHandle)
      {
        return false;
      }

      if (ProcessingTime != other.ProcessingTime ||
          SetupTime != other.SetupTime ||
          DesiredProductionRateUnitPerDay != other.DesiredProductionRateUnitPerDay ||
          DesiredProductionRateUnitPerMin != other.DesiredProductionRateUnitPerMin ||
          OperationType != other.OperationType ||
          RootOperationId != other.RootOperationId ||
          NextConnectionId != other.NextConnectionId ||
          StationId != other.StationId ||
          OperationProductId != other.OperationProductId)
      {
        return false;
      }

      return true;
    } 
    #endregion
  }

  /// <summary>
  /// Links two operations by both string id and CAD handle, with transport timings, cost, a routing
  /// mode and an optional polyline path. It has no deep comparison of its own.
  /// </summary>
  public class MFAOperationConnection
  {
    #region Public members
    #region Constructor methods
    public MFAOperationConnection()
    {

    }

    public MFAOperationConnection(MFAOperationConnection other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      CostRate = other.CostRate;
      FromOperationId = other.FromOperationId;
      HandleValueOfFromOperation = other.HandleValueOfFromOperation;
      HandleValueOfToOperation = other.HandleValueOfToOperation;
      Id = other.Id;
      IsBidirectional = other.IsBidirectional;
      IsContinuous = other.IsContinuous;
      LoadTime = other.LoadTime;
      RoutingType = other.RoutingType;
      Speed = other.Speed;
      ToOperationId = other.ToOperationId;
      TransportationTime = other.TransportationTime;
      TranspotationType = other.TranspotationType;
      UnloadTime = other.UnloadTime;
      // The vertex list is rebuilt, and Point3D is a value type, so the copy's path is fully
      // independent; a null list stays null.
      VerticesOfPolyline = other.VerticesOfPolyline == null ? null : new List<Point3D>(other.VerticesOfPolyline);
    }
    #endregion // Constructor methods

    #region Public properties

    public string Id { get; set; }

    public double TransportationTime { get; set; }

    public double Speed { get; set; }

    public double CostRate { get; set; }

    public double LoadTime { get; set; }

    public double UnloadTime { get; set; }

    public string TranspotationType { get; set; }
    
    public long HandleValueOfFromOperation { get; set; }

    public string FromOperationId { get; set; }

    public long HandleValueOfToOperation { get; set; }

    public string ToOperationId { get; set; }

    public ConnectionMode RoutingType { get; set; }
    
    public List<Point3D> VerticesOfPolyline { get; set; }

    public bool IsBidirectional { get; set; }

    public bool IsContinuous { get; set; }

    #endregion // Public properties
    #endregion // Public members
  }

  /// <summary>
  /// A product carries only an Id, a Name and a CAD handle, and all three take part in the
  /// comparison below.
  /// </summary>
  public class MFAProduct : ICADEntityModel
  {
    #region Public members

    #region Constructor methods

    public MFAProduct()
    {

    }

    /// <summary>
    /// Precondition: other must not be null, since its properties are read without a check.
    /// </summary>
    public MFAProduct(MFAProduct other)
    {
      CADEntityHandle = other.CADEntityHandle;
      Id = other.Id;
      Name = other.Name;
    }
    #endregion // Constructor methods

    #region Public Properties

    public string Id { get; set; }
    public string Name { get; set; }
    public long CADEntityHandle { get; set; }
    #endregion // Public Properties

    public bool EqualsByDeepComparison(object other)
    {
      return EqualsByDeepComparison(other as MFAProduct);
    }

    #endregion // Public members


    #region Private members
    private bool EqualsByDeepComparison(MFAProduct other)
    {
      if (other == null)
      {
        return false;
      }

      if (Id != other.Id)
      {
        return false;
      }

      if (Name != other.Name)
      {
        return false;
      }

      if (CADEntityHandle != other.CADEntityHandle)
      {
        return false;
      }

      return true;
    } 
    #endregion // Private members
  }

  /// <summary>
  /// Ties a product, by ProductId, to a quantity and batch size; operations refer to it through
  /// OperationProductId.
  /// </summary>
  public class MFAOperationProduct
  {
    #region Public members
    #region Constructor methods
    public MFAOperationProduct()
    {

    }

    /// <summary>
    /// Precondition: other must not be null, since its properties are read without a check.
    /// </summary>
    public MFAOperationProduct(MFAOperationProduct other)
    {
      Id = other.Id;
      BatchSize = other.BatchSize;
      ProductId = other.ProductId;
      Quantity = other.Quantity;
    }
    #endregion

    public string Id
    {
      get;
      set;
    }

    public double Quantity
    {
      get;
      set;
    }

    public double BatchSize
    {
      get;
      set;
    }

    public string ProductId
    {
      get;
      set;
    }
    #endregion // Public members
  } 
  #endregion // Helper classes
}
