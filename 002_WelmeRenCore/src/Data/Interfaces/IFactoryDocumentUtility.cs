/*
 * Gets a CAD document's data container or marks it as a factory document.
 */
namespace WelmeRen.Core.Data.Interfaces
{
    public interface IFactoryDocumentUtility
    {
        object GetCADDataContainer(object cadDocument);

        void MarkDocumentAsFactoryDocument(object cadDocument);
    }
}
