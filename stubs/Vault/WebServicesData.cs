// Stands in for the vault web services' data contracts (Autodesk.Connectivity.WebServices): the
// entities, links, property and search objects the services take and return.
namespace Autodesk.Connectivity.WebServices
{
    /// <summary>
    /// DataType has only String, Bool and Image here; the Vault enum also has Numeric and DateTime.
    /// </summary>
    public enum DataType { String, Bool, Image }
    public enum PropertySearchType { SingleProperty }
    public enum SearchRuleType { Must }
    public enum Classification { None }
    public enum CSPDefTypes { Factory }
    public enum AllowedMappingDirection { Read }
    public enum MappingDirection { Read }
    public enum MappingType { SingleValue }

    public class Folder
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
    }

    public class CustEnt
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long CustEntDefId { get; set; }
    }

    public class CustEntDef
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string DispName { get; set; }
        public string DispNamePlural { get; set; }
    }

    public class Lnk
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public string ParEntClsId { get; set; }
        public long ToEntId { get; set; }
        public string ToEntClsId { get; set; }
    }

    public class PropInst
    {
        public long PropDefId { get; set; }
        public object Val { get; set; }
        public DataType ValTyp { get; set; }
    }

    public class PropInstParam
    {
        public long PropDefId { get; set; }
        public object Val { get; set; }
    }

    public class PropInstParamArray
    {
        public PropInstParam[] Items { get; set; }
    }

    public class SrchCond
    {
        public long PropDefId { get; set; }
        public PropertySearchType PropTyp { get; set; }
        public long SrchOper { get; set; }
        public SearchRuleType SrchRule { get; set; }
        public string SrchTxt { get; set; }
    }

    /// <summary>
    /// SrchSort carries no fields in this stub, so no sort can be expressed; the Vault class names
    /// a property and a direction.
    /// </summary>
    public class SrchSort
    {
    }

    public class SrchStatus
    {
        public long TotalHits { get; set; }
    }

    public class ByteArray
    {
        public byte[] Bytes { get; set; }
    }

    public class CtntSrcPropDef
    {
        public bool CanCreateNew { get; set; }
        public Classification Classification { get; set; }
        public long CtntSrcId { get; set; }
        public CSPDefTypes CtntSrcDefTyp { get; set; }
        public AllowedMappingDirection MapDirection { get; set; }
        public string DispName { get; set; }
        public string Moniker { get; set; }
        public DataType Typ { get; set; }
    }

    public class EntClassCtntSrcPropCfg
    {
        public bool[] CanCreateNewArray { get; set; }
        public string EntClassId { get; set; }
        public CtntSrcPropDef[] CtntSrcPropDefArray { get; set; }
        public MappingDirection[] MapDirectionArray { get; set; }
        public MappingType[] MapTypArray { get; set; }
        public int[] PriorityArray { get; set; }
    }

    public class PropDefInfo
    {
        public EntClassCtntSrcPropCfg[] EntClassCtntSrcPropCfgArray { get; set; }
    }
}
