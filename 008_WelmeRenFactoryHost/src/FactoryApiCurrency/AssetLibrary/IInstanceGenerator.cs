namespace WelmeRen.FactoryApiCurrency.AssetLibrary
{
    /// <summary>
    /// The host's asset instance generation, held by Host.InstanceGeneratorHandler.
    /// </summary>
    public interface IInstanceGenerator
    {
    }
}
