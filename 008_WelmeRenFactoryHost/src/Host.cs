/*
 * Keeps shared handler objects, one per interface, in public static properties so any code can
 * reach them through Host without passing references.
 */
using WelmeRen.Core.Data;
using WelmeRen.Core.Data.Interfaces;
using WelmeRen.FactoryApiCurrency.AssetLibrary;

namespace WelmeRen.FactoryHost
{
    /// <summary>
    /// Each property is null until a caller assigns it, so reading one earlier returns null.
    /// </summary>
    public class Host{

        public static IInstanceGenerator InstanceGeneratorHandler { get; set; }

        public static IFactoryModelUtility FactoryDataModelHandler { get; set; }

        public static IAssetOperator FactoryAssetHandler { get; set; }

        public static IFactoryDocumentUtility FactoryDocumentHandler { get; set; }

        public static IHostApplicationUtility HostApplicationUtility { get; set; }

        public static IStringValueConverter StringValueConverter { get; set; }

        public static IPAViewHandler PAViewHandler { get; set; }
    }
}
