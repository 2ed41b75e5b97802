namespace WelmeRen.Core.Data.FactoryDataModel
{
    /// <summary>
    /// Wrapper interface for an entity that has a CAD CAD handle and needs to be compared to another.
    /// This would be useful for comparing entities between Autodesk.Inventor.Interop.Document items.
    /// </summary>
    public interface ICADEntityModel
    {
        /// <summary>
        /// The CAD handle for the entity. This is usually the InternalName for an Autodesk Inventor entity.
        /// </summary>
        long CADEntityHandle { get; set; }

        /// <summary>
        /// A left-side comparison between CADEntityModels.  This is specific to the conglomerate of FactoryEntity, CADEntityModel and SavedEntity.
        /// The left-side model can be extended with more properties that the comparison is not aware of, as long
        /// as the set of comparable properties of this left-side model are satisfied by the right. (e.g.. If other takes property p
        /// into account for determining equality, then this object must satisfy other as well for the objects to compare equal.)
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        bool EqualsByDeepComparison(object other);
    }
}
