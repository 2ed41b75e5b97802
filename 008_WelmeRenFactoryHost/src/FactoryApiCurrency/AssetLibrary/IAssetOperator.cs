namespace WelmeRen.FactoryApiCurrency.AssetLibrary
{
    /// <summary>
    /// The host's asset operations, held by Host.FactoryAssetHandler.
    /// </summary>
    public interface IAssetOperator
    {
    }
}
