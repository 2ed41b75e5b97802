/*
 * Works out evaluation parameters for selected factory asset instances.
 * GenerateKeyEvaulationPrameters merges the key parameters of several instances of one asset into
 * one dictionary, and replaces values that differ with the localized varies text.
 * ExtendEvaluationParameterDictionary looks up the instance's family and hands off to
 * ExtendEvaluationParameterDictionaryWithFamilyNonKeyParameters. That method adds every family
 * parameter the instance does not yet hold. Both work on dictionaries keyed by parameter name.
 */
using System.Collections.Generic;
using System.Linq;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Main;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.Misc
{
    public static class ExpressionHelper
    {
        /// <summary>
        /// Returns an empty dictionary rather than null whenever it gives up, so callers can always
        /// enumerate the result. The input sequence is enumerated several times, so a lazily built
        /// one is evaluated again on each pass.
        /// </summary>
        public static Dictionary<string, WelmeRen.Utils.Misc.FactoryParameter> GenerateKeyEvaulationPrameters(IEnumerable<FactoryAssetInstanceModel> instanceModels)
        {
            Dictionary<string, WelmeRen.Utils.Misc.FactoryParameter> keyEvaulationParameters = new Dictionary<string, WelmeRen.Utils.Misc.FactoryParameter>();
            // avoid null ref and special case
            if (instanceModels == null || instanceModels.Count() <= 0)
            {
                return keyEvaulationParameters;
            }

            string assetId = instanceModels.FirstOrDefault().Recipe.AssetID;
            // make sure all selected parts belongs to the same factory asset, give up if not
            foreach (var each in instanceModels)
            {
                if (string.Compare(each.Recipe.AssetID, assetId, System.StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return keyEvaulationParameters;
                }
            }

            // Only the first model decides which parameters are examined: its evaluation
            // parameters supply the candidate keys, and its key parameter list decides which of
            // them count.
            var node = instanceModels.First();
            // give up if no EvaluationParameters or KeyParameterList is empty
            if (node.EvaluationParameters == null || node.EvaluationParameters.Keys.Count <= 0)
            {
                return keyEvaulationParameters;
            }

            if (node.KeyParameterList == null)
            {
                return keyEvaulationParameters;
            }

            List<string> nameKeys = new List<string>();
            foreach (AssetKeyParameter keyParameter in node.KeyParameterList)
            {
                nameKeys.Add(keyParameter.Name);
            }
            // traverse all EvaluationParameters
            foreach (string key in node.EvaluationParameters.Keys)
            {
                bool isThisParamCommon = true; ;
                string commonValue = null;
                // do nothing if they are not keys, only key evaluation parameter will allow changes
                if (nameKeys.Contains(key))
                {
                    string commonName = string.Empty;
                    // traverse all selected models
                    foreach (FactoryAssetInstanceModel instanceModel in instanceModels)
                    {
                        // this key exist in some but not others, consider as not common
                        if (!instanceModel.EvaluationParameters.ContainsKey(key))
                        {
                            isThisParamCommon = false;
                            break;
                        }
                        // same key parameter from different models shall have same factory name
                        commonName = instanceModel.EvaluationParameters[key].FactoryName != null ? instanceModel.EvaluationParameters[key].FactoryName : string.Empty;
                        // cache common name/value from the first model parameter
                        if (commonValue == null)
                        {
                            commonValue = instanceModel.EvaluationParameters[key].ParameterValue != null ? instanceModel.EvaluationParameters[key].ParameterValue : string.Empty;
                        }
                        // different value always mark this key parameter as not common
                        if (commonValue != instanceModel.EvaluationParameters[key].ParameterValue)
                        {
                            commonValue = Core.Properties.Resource.Resource_Property_Varies;
                        }
                    }
                    // cache common key parameters
                    if (isThisParamCommon)
                    {
                        WelmeRen.Utils.Misc.FactoryParameter factoryParameter = new WelmeRen.Utils.Misc.FactoryParameter()
                        {
                            FactoryName = commonName,
                            ParameterValue = commonValue
                        };
                        keyEvaulationParameters[key] = factoryParameter;
                    }
                }
            }
            return keyEvaulationParameters;
        }

        /// <summary>
        /// Does nothing when the model, its recipe or the family for its asset ID is missing. The
        /// family comes from the asset data service's sources.
        /// </summary>
        public static void ExtendEvaluationParameterDictionary(FactoryAssetInstanceModel instanceModel)
        {
            if (instanceModel == null || instanceModel.Recipe == null)
            {
                return;
            }

            Family family = FactoryCore.AssetDataService.AssetDataSources.GetFamilyById(instanceModel.Recipe.AssetID);
            if (family == null)
            {
                return;
            }

            ExtendEvaluationParameterDictionaryWithFamilyNonKeyParameters(instanceModel, family);
        }

        /// <summary>
        /// Existing entries are never replaced, so values already set on the instance win over the
        /// family's values.
        /// </summary>
        public static void ExtendEvaluationParameterDictionaryWithFamilyNonKeyParameters(FactoryAssetInstanceModel instanceModel, Family family)
        {
            if (instanceModel == null || instanceModel.EvaluationParameters == null || family == null || family.FamilyParameters == null)
            {
                return;
            }

            foreach (InventorParameter parameter in family.FamilyParameters)
            {
                if (!instanceModel.EvaluationParameters.ContainsKey(parameter.ParameterName))
                {
                    WelmeRen.Utils.Misc.FactoryParameter factoryParameter = new WelmeRen.Utils.Misc.FactoryParameter()
                    {
                        FactoryName = parameter.FactoryName
                    };
                    // if StringValueConverter is null in hostlite, this line will cause ex.
                    if (FactoryHost.Host.StringValueConverter == null)
                    {
                        factoryParameter.ParameterValue = parameter.ParameterExpression;
                    }
                    else
                    {
                        // With a converter, the stored value is formatted in its unit type against
                        // the instance's native object. Without one, the raw parameter expression
                        // text is stored instead.
                        factoryParameter.ParameterValue = FactoryHost.Host.StringValueConverter.ValueAsString(instanceModel.NativeObject,
                                                                                                                            parameter.ParameterValue,
                                                                                                                            parameter.ParameterUnitsType, true, true);
                    }
                    // Keyed by the parameter name, not the factory name, to match the ContainsKey
                    // check above.
                    instanceModel.EvaluationParameters[parameter.ParameterName] = factoryParameter;
                }
            }
        }
    }
}
