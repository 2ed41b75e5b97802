// Stands in for the CAD host's side of the core: its asset operations and instance generation,
// held by Host.FactoryAssetHandler and Host.InstanceGeneratorHandler. The core calls no member of
// either, so they hold none.
using WelmeRen.FactoryApiCurrency.AssetLibrary;

namespace CadHost
{
    public class AssetOperator : IAssetOperator
    {
    }

    public class InstanceGenerator : IInstanceGenerator
    {
    }
}
