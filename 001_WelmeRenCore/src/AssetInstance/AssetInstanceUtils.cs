/*
 * Builds asset-instance data from an Inventor family. It derives a hash from a family's id,
 * version, Inventor version and parameter values, checks whether supplied values match the
 * family's key defaults, and fills a FactoryAssetInstanceModel from a family.
 * InitInstanceFromFamily uses GetFamilyParameters to split the family's parameters into key and
 * non-key lists, then has the instance reset its evaluation parameters and build its property
 * evaluator. None of the methods keep state between calls.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using WelmeRen.Core.AssetPublish;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.FactoryHost;
using WelmeRen.Common.Utility;
using System.Xml.Linq;

namespace WelmeRen.Core.AssetInstance
{
    /// <summary>
    /// Asset instance utils
    /// </summary>
    public static class AssetInstanceUtils
    {
        /// <summary>
        /// Generate string for calculate MD5
        /// </summary>
        public static string GetAssetInstanceHashString(
            string familyId, string familyVersion, long invVersion, IDictionary<string, string> parameters)
        {
            // A null dictionary is treated as empty, so null and no parameters give the same hash.
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }

            // Sorting by key with ordinal comparison makes the hash independent of dictionary
            // enumeration order and of the current culture; {B=1, A=2} and {A=2, B=1} both
            // serialize A before B.
            var sortedParameters = parameters.OrderBy(x => x.Key, StringComparer.Ordinal);


            // The MD5 is taken over the XML text, and each key/value pair becomes text content of
            // the Parameters element through its ToString form, so a change to any key, value,
            // family id or version changes the hashed string.
            return MD5Util.CalcMD5(new XElement("Model",
            new XElement("FamilyId", familyId),
            new XElement("FamilyVersion", familyVersion),
            new XElement("InventorVersion", invVersion),
            new XElement("Parameters", sortedParameters)).ToString());

        }

        /// <summary>
        /// Judge whether parameters is the same as default value which are defined in Inventor Family
        /// </summary>
        /// <param name="family">Inventor family</param>
        /// <param name="parameters">current value of parameters</param>
        public static bool SameAsDefaultParameters(Family family, IDictionary<string, string> parameters)
        {
            // No supplied values means the instance uses the defaults, so the answer is true
            // without looking at the family.
            if (parameters == null || parameters.Count == 0)
            {
                return true;
            }

            var familyParameters = family.FamilyParameters;
            if (familyParameters != null)
            {
                foreach (var familyParameter in familyParameters)
                {
                    // Only key parameters that also appear in the dictionary are compared; non-key
                    // parameters, key parameters absent from the dictionary, and dictionary
                    // entries the family does not define are all ignored.
                    if (familyParameter.IsKey == true &&
                        parameters.TryGetValue(familyParameter.ParameterName, out string value))
                    {
                        // This is plain string equality, so numerically equal values differ: a
                        // default of "10" against a supplied "10.0" returns false.
                        if (value != familyParameter.ParameterValue)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Init instance properties from family
        /// </summary>
        /// <param name="assetInst">Asset instance</param>
        /// <param name="family">Family</param>
        public static void InitInstanceFromFamily(FactoryAssetInstanceModel assetInst, Family family)
        {
            if (assetInst == null || family == null)
            {
                return;
            }

            assetInst.Recipe.AssetID = family.Id.ToString();
            assetInst.InstanceName = family.Name;
            assetInst.Recipe.Version = family.Version;

            // LayerName is overwritten only when the family has a layer property; otherwise the
            // instance keeps its current layer.
            if (family.HasLayerProperty)
            {
                var layerProperty = family.LayerProperty;
                assetInst.LayerName = layerProperty.LayerName;
            }

            assetInst.InstanceProperties = new FactoryAssetInstancePropertyModel(family.InstanceProperties);

            // Fresh lists replace any earlier parameters, so calling this twice does not
            // accumulate duplicates.
            assetInst.KeyParameterList = new List<AssetKeyParameter>();
            assetInst.NonKeyParameterList = new List<AssetKeyParameter>();
            GetFamilyParameters(family, assetInst.KeyParameterList, assetInst.NonKeyParameterList);
            assetInst.ResetEvaluationParameters();
            assetInst.InitPropertiesEvaluator(Host.StringValueConverter);
        }

        public static void GetFamilyParameters(
            Family family, ICollection<AssetKeyParameter> keyParameters, ICollection<AssetKeyParameter> nonKeyParameters)
        {
            // If either target collection is null, nothing is added to the other one either.
            if (keyParameters == null || nonKeyParameters == null)
            {
                return;
            }
            foreach (var familyParameter in family.FamilyParameters)
            {
                var keyParameter = new AssetKeyParameter
                {
                    Name = familyParameter.ParameterName,
                    Value = familyParameter.ParameterValue,
                    UnitsType = familyParameter.ParameterUnitsType,
                    Expression = familyParameter.ParameterExpression,
                    FactoryName = familyParameter.FactoryName,
                    GroupName = familyParameter.GroupName,
                    ParameterTips = familyParameter.ParameterTips,
                    Comment = familyParameter.Comment
                };

                // The value list is copied, so edits to the asset parameter's Values do not reach
                // the family parameter.
                if (familyParameter.ParameterValueList != null)
                {
                    keyParameter.Values = new List<string>(familyParameter.ParameterValueList);
                }

                // Each family parameter goes into exactly one of the two collections, chosen by
                // IsKey.
                if (familyParameter.IsKey)
                {
                    keyParameters.Add(keyParameter);
                }
                else
                {
                    nonKeyParameters.Add(keyParameter);
                }
            }
        }
    }
}
