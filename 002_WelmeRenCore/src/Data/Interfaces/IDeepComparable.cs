using WelmeRen.Core.Data.FactoryDataModel.Entities;

namespace WelmeRen.Core.Data.Interfaces
{
    /// <summary>
    /// Interface for mechanisms that do a comparison between two entities. The left-side of the comparison
    /// may be more specialized in data but not lacking in data to prevent mismatches.
    /// </summary>
    public interface IDeepComparable
    {
        /// <summary>
        /// A left-side comparison between CADEntityModels.  This is specific to the conglomerate of FactoryEntity, CADEntityModel and SavedEntity.
        /// The left-side model can be extended with more properties that the comparison is not aware of, as long
        /// as the set of comparable properties of this left-side model are satisfied by the right. (e.g.. If other takes property p
        /// into account for determining equality, then this object must satisfy other as well for the objects to compare equal.)
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        bool EqualsByDeepComparison(FactoryEntity other);
    }
}
