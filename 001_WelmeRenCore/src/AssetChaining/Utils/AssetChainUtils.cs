/*
 * Turns an asset chain polyline into placed asset instances. ParseAssetChain first calls
 * ParseAssetChainSegments, which looks up the chain family by the route descriptor's id. If the
 * family is a ServerFamily it is downloaded first. A ChainParser, given the family's style for the
 * route's unit type, then fills assetChain.ChainSegments. ParseAssetChain then turns each resolved
 * segment into a FactoryAssetInstanceModel, registering any new layers along the way.
 * GetChainingStyle is a separate lookup that returns null instead of throwing when the id is not a
 * GUID or the family is not an asset chain.
 */
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Main;
using WelmeRen.Core.Settings;
using WelmeRen.Core.Utilities;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media.Media3D;

namespace WelmeRen.Core.AssetChaining.Utils
{
    public static class AssetChainUtils
    {
        public static ChainingStyle GetChainingStyle(string familyId, UnitType unitType)
        {
            Guid familyIDGuid;
            // A null or malformed id fails TryParse and yields null rather than an exception.
            if (!Guid.TryParse(familyId, out familyIDGuid))
            {
                return null;
            }

            var family = FactoryCore.AssetDataService.SearchResult(familyIDGuid);
            if (family == null || !family.IsAssetChain)
            {
                return null;
            }

            return new ChainingStyleProvider()
            {
                StyleFile = family.ComponentFilePath
            }.GetStyle(unitType);
        }

        public static bool ParseAssetChain(AssetChainPolyline assetChain)
        {
            // If resolution fails, nothing is added to Layers or AssetInstances and false is
            // returned.
            var resolved = ParseAssetChainSegments(assetChain);
            if (!resolved)
            {
                return false;
            }

            // Read once, so every segment in this call uses the same layering setting.
            var enableAutomaticLayering = LayerSettings.CurrentSettings.EnableAutomaticLayering;

            foreach (var item in assetChain.ChainSegments)
            {
                var paramBag = item.FindResolvedFamilyParameters();
                var keyParamList = new System.Collections.Generic.List<AssetKeyParameter>();

                foreach (var par in paramBag)
                {
                    // Values are written with the invariant culture, so 2.5 becomes "2.5" on every
                    // locale, never "2,5".
                    var newParam = new AssetKeyParameter()
                    {
                        Name = par.Name,
                        Value = par.InternalValue.ToString(CultureInfo.InvariantCulture),
                        Expression = par.Expression,
                        UnitsType = par.UnitTypeName,
                    };
                    keyParamList.Add(newParam);
                }

                // The segment's family layer replaces the default only when automatic layering is
                // on and the family has a layer property.
                var layer = assetChain.DefaultLayer;
                // An unresolved Family keeps the default layer; the checks below guard partName
                // and Version.
                if (enableAutomaticLayering && item.Family != null && item.Family.HasLayerProperty)
                {
                    layer = item.Family.LayerProperty.LayerName;
                    // add layer
                    if (assetChain.Layers.FirstOrDefault(o => o.LayerName == layer) == null)
                    {
                        // The new layer is added at most once per layer name and starts switched
                        // on.
                        assetChain.Layers.Add(new FactoryLayerModel()
                        {
                            Name = item.Family.LayerProperty.LayerName,
                            LayerColor = item.Family.LayerProperty.LayerColor,
                            LayerOn = true,
                        });
                    }
                }

                // A new Matrix3D is the identity. An elevation of 100 adds a translation of (0, 0,
                // 100), and zero leaves it as identity. Each instance gets only this chain-level
                // offset.
                var worldMatrix3D = new Matrix3D();
                if (assetChain.Elevation != 0)
                {
                    worldMatrix3D.Translate(new Vector3D(0, 0, assetChain.Elevation));
                }
                // An unresolved family gives empty name and version, but the instance is still
                // created with the segment's FamilyId.
                var partName = item.Family != null
                    ? item.Family.Name
                    : string.Empty;

                // Each instance gets a fresh GUID as its entity id, and its non-key parameter list
                // starts empty.
                var newItem = new FactoryAssetInstanceModel()
                {
                    EntityId = Guid.NewGuid().ToString(),
                    InstanceName = partName,
                    Position = worldMatrix3D,

                    Recipe = new RecipeDefinition()
                    {
                        AssetID = item.FamilyId.ToString(),
                        FamilyName = partName,
                        Version = item.Family != null
                            ? item.Family.Version
                            : string.Empty,
                    },
                    LayerName = layer,
                    KeyParameterList = keyParamList,
                    NonKeyParameterList = new System.Collections.Generic.List<AssetKeyParameter>(),
                    InstanceProperties = FactoryAssetInstancePropertyModel.Create(),
                };
                assetChain.AssetInstances.Add(newItem);
            }

            return true;
        }

        public static bool ParseAssetChainSegments(AssetChainPolyline assetChain)
        {
            var routeDescriptor = assetChain.RouteDescriptor;
            // The route descriptor must already name the chain family, and that family must be
            // flagged as an asset chain.
            var family = FactoryCore.AssetDataService.SearchResult(routeDescriptor.AssetChainFamilyId);
            if (family == null || !family.IsAssetChain)
            {
                return false;
            }

            // Check all referenced families of the selected asset chain to see if it misses any
            if (family.ReferencedFamilies != null)
            {
                // The chain is rejected if any referenced family is missing. Without this check
                // the parser would hit segment templates that have no family behind them.
                if (family.IsAnyReferencedFamilyMissing)
                {
                    return false;
                }
            }

            // Get referenced family from the asset chain family
            var serverFamily = family as ServerFamily;
            if (serverFamily != null)
            {
                var familyDownloader = new FamiliesDownloader(new System.Collections.ObjectModel.Collection<ServerFamily>() { serverFamily }, false);
                familyDownloader.DownloadAsync();
                // Blocks until the download has finished, before the component file path is read
                // as the style file below.
                familyDownloader.WaitDownloadAsyncComplete();
            }

            string fileName = family.ComponentFilePath;
            var styleProvider = new ChainingStyleProvider() { StyleFile = fileName };

            var parser = new ChainParser()
            {
                ChainingStyle = styleProvider.GetStyle(routeDescriptor.UnitType),
                ChainRouteDescriptor = routeDescriptor
            };

            // ResolveAssetChain throws InvalidOperationException if GetStyle returned null.
            // Otherwise it appends the resolved segments to assetChain.ChainSegments, which
            // ParseAssetChain iterates next.
            parser.ResolveAssetChain(assetChain);
            return true;
        }
    }
}
