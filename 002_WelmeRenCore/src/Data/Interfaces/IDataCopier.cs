/*
 * Contract for copying data to a target or from a source TDataObject.
 */
namespace WelmeRen.Core.Data.Interfaces
{
    public interface IDataCopier<TDataObject>
    {
        void CopyTo(TDataObject target);

        void CopyFrom(TDataObject source);
    }
}
