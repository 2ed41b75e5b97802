/*
 * Declares three chained conversion steps: data to DataNode, DataNode to ViewNode, then ViewNode
 * into a view control.
 */
namespace WelmeRen.VaultExplorer.Addin.FactoryDataBrowser
{
    public interface IDataToDataNodeConvertor
    {
        DataNode Convert(object data);
    }

    public interface IDataNodeToViewNodeConvertor
    {
        ViewNode Convert(DataNode dataNode);
    }

    public interface IViewNodeToViewConvertor
    {
        void Convert(ViewNode node, object viewControl);
    }
}
