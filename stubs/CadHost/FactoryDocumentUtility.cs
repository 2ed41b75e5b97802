// Stands in for the CAD host's side of the core: a host document (stubs/Inventor) is its own data
// container, and marking it a factory document gives it an empty factory model (LayoutStore).
using Inventor;
using WelmeRen.Core.Data.Interfaces;

namespace CadHost
{
    public class FactoryDocumentUtility : IFactoryDocumentUtility
    {
        public object GetCADDataContainer(object cadDocument)
        {
            return (Document)cadDocument;
        }

        public void MarkDocumentAsFactoryDocument(object cadDocument)
        {
            var document = (Document)cadDocument;
            if (LayoutStore.Model(document) == null)
                LayoutStore.Save(document, LayoutStore.NewModel(document, document.FullFileName));
        }
    }
}
