using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetVariant.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace WelmeRen.Core.AssetVariant.Utilities
{
    /// <summary>
    /// Checks variant parameters against the document's key parameters and finds a variant in a
    /// family by parameter values.
    /// </summary>
    public static class VariantsUtilities
    {
        // Ensures that the keyParameter can still be matched to valid Inventor key parameters
        public static bool IsParameterValid(string strParamName, Inventor.Document document = null)
        {
            // The helper fills this list; when it reports failure every name counts as invalid, so
            // an unreadable document invalidates all parameters.
            var currentKeyPara = new List<InventorParameter>();
            var get = AssetVariantsHelper.GetInventorCurrentDocumentKeyParameters(currentKeyPara, document);
            if (!get) return false;

            // Names are compared with ordinal, case-sensitive string equality.
            if (!currentKeyPara.Any(z => z.ParameterName == strParamName))
            {
                return false;
            }

            return true;
        }

        // Ensures that the collection of parameter keys can still be matched to valid Inventor key parameters
        private static bool AreParametersValid(IEnumerable<string> keys, Inventor.Document document = null)
        {
            // Stops at the first unmatched key; an empty key collection counts as valid.
            foreach (var key in keys)
            {
                if (!IsParameterValid(key, document))
                    return false;
            }

            return true;
        }

        public static bool IsValidVariant(VariantViewModel variant)
        {
            // Always checks against the default document, since no document is passed here.
            return AreParametersValid(variant.Parameters.Keys.ToList());
        }

        public static bool GetValidVariant(VariantViewModel variant)
        {
            // Iterates over a copy of the keys so entries can be removed from the dictionary
            // during the loop.
            foreach (var key in variant.Parameters.Keys.ToList())
            {
                // Keeps a parameter only when its name still exists and its value passes
                // validation; the call always returns true.
                if (!IsParameterValid(key) ||
                    !AssetVariantsHelper.ValidateVariantKeyParameterValue(key, variant.Parameters[key]))
                    variant.Parameters.Remove(key);
            }

            return true;
        }

        /// <summary>
        /// Checks that all parameters of the variant can be matched to key parameters of the document.
        /// Returns True if they all match, otherwise False.
        /// </summary>
        /// <param name="vt">Variant</param>
        /// <param name="document">Current Inventor document</param>
        public static bool IsValidVariant(Variant vt, Inventor.Document document = null)
        {
            return AreParametersValid(vt.Parameters.Keys.ToList(), document);
        }

        /// <summary>
        /// Removes from the variant every parameter that cannot be matched to a key parameter of the document
        /// or whose value is not valid. Always returns True.
        /// </summary>
        /// <param name="vt">Variant</param>
        /// <param name="document">Current Inventor document</param>
        public static bool GetValidVariant(Variant vt, Inventor.Document document = null)
        {
            // The copy of the keys is needed because Remove would otherwise alter the collection
            // being enumerated.
            foreach (var key in vt.Parameters.Keys.ToList())
            {
                if (!IsParameterValid(key, document) ||
                    !AssetVariantsHelper.ValidateVariantKeyParameterValue(key, vt.Parameters[key].Value, document))
                    vt.Parameters.Remove(key);
            }

            return true;
        }

        /// <summary>
        /// Function returns variant name if variant can be found in the family of variants with matched parameters or empty string.
        /// </summary>
        /// <param name="family">The family of variants</param>
        /// <param name="hardMatch">If True only the final match is returned, otherwise first that matches all parameters in the dictionary</param>
        public static string GetMatchedVariantName(Family family, IDictionary<string, string> parameters, bool hardMatch = true)
        {
            // A family without variants never matches, whatever the parameters.
            if (!family.HasVariants)
                return string.Empty;

            // Variants are tried in family order, so the first one that qualifies wins even when
            // later ones would also match.
            foreach (var variant in family.Variants)
            {
                bool isVariant = true;

                // Check that Variant Parameters match Key Parameters
                foreach (var pair in variant.Parameters)
                {
                    var key = pair.Key;
                    var val = pair.Value.Value;

                    // Every parameter the variant defines must appear in the dictionary with
                    // exactly the same string; a variant with no parameters passes this step.
                    if (!parameters.ContainsKey(key) || parameters[key] != val)
                    {
                        isVariant = false;
                        break;
                    }
                }

                if (!isVariant)
                    continue;

                // Without a hard match, extra dictionary entries the variant does not define are
                // ignored.
                if (hardMatch)
                {
                    // Check that Variant Parameters not containing a Key Parameter match it to the default value
                    foreach (var parameter in parameters)
                    {
                        // A key missing from the variant is assumed to take the family default, so
                        // the given value must equal that default. Keys that are not family
                        // parameters are not checked.
                        if (!variant.Parameters.ContainsKey(parameter.Key))
                        {
                            var keyPara = family.FamilyParameters.FirstOrDefault(x => x.ParameterName == parameter.Key);
                            // Values are compared as raw strings, so "10" and "10.0" do not match.
                            if (keyPara != null && keyPara.ParameterValue != parameter.Value)
                            {
                                isVariant = false;
                                break;
                            }
                        }
                    }
                }

                if (isVariant)
                {
                    return variant.VariantName;
                }
            }

            return string.Empty;
        }
    }
}
