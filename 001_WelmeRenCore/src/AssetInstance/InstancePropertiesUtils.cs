/*
 * Maps asset instance property names between invariant keys and localized display text, and merges
 * properties across several instances for display. A static constructor fills five lookup tables
 * once. The localize methods turn summary and project properties, held either in a
 * FactoryAssetInstancePropertyModel or in a flat string dictionary, into dictionaries keyed by
 * localized name. The IsEmpty checks deserialize a string and pass it through those methods. The
 * common-group and common-definition methods intersect several instances by invariant name and
 * mark differing values. The Build methods produce category and property view models, and the
 * name-type methods collect group-qualified keys with data types.
 */
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Properties;
using WelmeRen.Core.Wpf.Controls;
using WelmeRen.Linq;
using WelmeRen.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace WelmeRen.Core.AssetInstance
{
    /// <summary>
    /// All state lives in the static lookup tables, which the static constructor fills before any
    /// member runs, so every method can index them without a null check.
    /// </summary>
    public static class InstancePropertiesUtils
    {
        /// <summary>
        /// Maps each SummaryProperty name, as given by the enum's ToString, to its localized label
        /// with any trailing colons trimmed.
        /// </summary>
        private static Dictionary<string, string> summaryPropertyLocalNamesDict;
        /// <summary>
        /// Maps each ProjectProperty name, as given by the enum's ToString, to its localized label
        /// with any trailing colons trimmed.
        /// </summary>
        private static Dictionary<string, string> projectPropertyLocalNamesDict;
        /// <summary>
        /// Maps the two descriptor invariant names to their localized labels; only
        /// GetLocalizedPropertyName reads it.
        /// </summary>
        private static Dictionary<string, string> descriptorPropertyLocalNameDict;
        /// <summary>
        /// Maps the two asset tag invariant names to their localized labels; only
        /// GetLocalizedPropertyName reads it.
        /// </summary>
        private static Dictionary<string, string> assetTagPropertyLocalNameDict;
        /// <summary>
        /// Maps group invariant names to localized group labels for GetLocalizedGroupName.
        /// </summary>
        private static Dictionary<string, string> groupLocalNamesDict;

        /// <summary>
        /// Returns the live table rather than a copy, so a caller that changes it changes every
        /// later lookup in this class.
        /// </summary>
        public static Dictionary<string, string> SummaryPropertyLocalNamesDict
        {
            get { return summaryPropertyLocalNamesDict; }
        }

        /// <summary>
        /// Builds a new list on each call, so the result can be changed without touching the table.
        /// </summary>
        public static IList<string> SummaryPropertyLocalNames
        {
            get
            {
                // Dictionary value order follows the insertion order of the initializer only while
                // nothing has been removed, so callers should not rely on a fixed order.
                return summaryPropertyLocalNamesDict.Values.ToList();
            }
        }

        public static Dictionary<string, string> ProjectPropertyLocalNamesDict
        {
            get { return projectPropertyLocalNamesDict; }
        }

        /// <summary>
        /// Builds a new list on each call, in the same way as SummaryPropertyLocalNames.
        /// </summary>
        public static IList<string> ProjectPropertyLocalNames
        {
            get
            {
                return projectPropertyLocalNamesDict.Values.ToList();
            }
        }

        /// <summary>
        /// Runs once, before the first member of the class is used, so the localized labels are
        /// read from the resources at that moment and a later change of UI culture is not reflected
        /// in these tables.
        /// </summary>
        static InstancePropertiesUtils()
        {
            // TrimEnd(':') turns a form label into a plain name, for example a resource text of
            // "Author:" gives "Author"; all trailing colons are removed, not just one.
            Dictionary<string, string> localNameDict = new Dictionary<string, string>
            {   
                {SummaryProperty.Author.ToString(), Resource.AssetPropertiesAuthor.TrimEnd(':')},
                {SummaryProperty.Category.ToString(), Resource.AssetPropertiesCategory.TrimEnd(':')},
                {SummaryProperty.Comments.ToString(), Resource.AssetPropertiesComments.TrimEnd(':')},
                {SummaryProperty.Company.ToString(), Resource.AssetPropertiesCompany.TrimEnd(':')},
                {SummaryProperty.Keywords.ToString(), Resource.AssetPropertiesKeywords.TrimEnd(':')},
                {SummaryProperty.Manager.ToString(), Resource.AssetPropertiesManager.TrimEnd(':')},
                {SummaryProperty.Subject.ToString(), Resource.AssetPropertiesSubject.TrimEnd(':')},
                {SummaryProperty.Title.ToString(), Resource.AssetPropertiesTitle.TrimEnd(':')},
            };

            summaryPropertyLocalNamesDict = localNameDict;

            localNameDict = new Dictionary<string, string>
            {
                {ProjectProperty.Authority.ToString(), Resource.AssetPropertiesAuthority.TrimEnd(':')},
                {ProjectProperty.CostCenter.ToString(), Resource.AssetPropertiesCostCenter.TrimEnd(':')},
                {ProjectProperty.CreateDate.ToString(), Resource.AssetPropertiesCreateDate.TrimEnd(':')},
                {ProjectProperty.Description.ToString(), Resource.AssetPropertiesDescription.TrimEnd(':')},
                {ProjectProperty.Designer.ToString(), Resource.AssetPropertiesDesigner.TrimEnd(':')},
                {ProjectProperty.EstimatedCost.ToString(), Resource.AssetPropertiesEstimatedCost.TrimEnd(':')},
                {ProjectProperty.FileSubtype.ToString(), Resource.AssetPropertiesFileSubtype.TrimEnd(':')},
                {ProjectProperty.PartNumber.ToString(), Resource.AssetPropertiesPartNumber.TrimEnd(':')},
                {ProjectProperty.Project.ToString(), Resource.AssetPropertiesProject.TrimEnd(':')},
                {ProjectProperty.RevisionNumber.ToString(), Resource.AssetPropertiesRevisionNumber.TrimEnd(':')},
                {ProjectProperty.StockNumber.ToString(), Resource.AssetPropertiesStockNumber.TrimEnd(':')},
                {ProjectProperty.Vendor.ToString(), Resource.AssetPropertiesVendor.TrimEnd(':')},
                {ProjectProperty.WEBLink.ToString(), Resource.AssetPropertiesWEBLink.TrimEnd(':')},
            };

            projectPropertyLocalNamesDict = localNameDict;

            // Descriptor and asset tag labels are used as they are, without trimming.
            descriptorPropertyLocalNameDict = new Dictionary<string, string>()
            {
                {"Descriptor", Resource.Annotation_Descriptor_Tag},
                {"DescriptorExt", Resource.Annotation_Extended_Descriptor},
            };

            assetTagPropertyLocalNameDict = new Dictionary<string, string>()
            {
                {"Asset Tag", Resource.AssetTag_DisplayName},
                {"Extended Asset Tag", Resource.AssetTag_Ext_DisplayName},
            };

            groupLocalNamesDict = new Dictionary<string, string>()
            {
                {"Summary", Resource.GroupName_Summary},
                {"Project", Resource.GroupName_Project},
                {"AssetTag", Resource.GroupName_AssetTag},
                {"Descriptor", Resource.GroupName_Descriptor},
            };
        }

        /// <summary>
        /// Returns the groups of categoryList1 whose InvariantName also occurs in categoryList2,
        /// with each returned group's property list cut down to the properties both sides share.
        /// </summary>
        private static List<PropertyGroup> GetCommonGroups(List<PropertyGroup> categoryList1,
            List<PropertyGroup> categoryList2)
        {
            // FindAll yields a new list, but its elements are the same group entries held in
            // categoryList1.
            var overlap = categoryList1.FindAll(c1 => categoryList2.Any(c2 => c2.InvariantName == c1.InvariantName));
            foreach (var commonCategory in overlap)
            {
                // category1 is looked up again by name, so with duplicate names the first group of
                // that name is used for comparison.
                var category1 = categoryList1.First(c => c.InvariantName == commonCategory.InvariantName);
                var category2 = categoryList2.First(c => c.InvariantName == commonCategory.InvariantName);

                // GetCommonProperties builds its result with ToList and FindAll before this Clear
                // runs, so clearing the group's properties does not empty the list that is about
                // to be added back.
                var commonProps = GetCommonProperties(category1, category2);
                commonCategory.Properties.Clear();
                commonProps.ForEach(c => commonCategory.AddProperty(c));
            }

            return overlap;
        }

        /// <summary>
        /// Returns the properties of category1 whose InvariantName also appears in category2; when
        /// the two values differ, the returned property's Value is set to the multi-value marker.
        /// </summary>
        private static List<Property> GetCommonProperties(PropertyGroup category1, PropertyGroup category2)
        {
            // A missing group yields null rather than an empty list, and the caller must handle
            // that.
            if (category1 == null || category2 == null)
            {
                return null;
            }

            // Comparing properties of differently named groups is treated as a caller error.
            if (category1.InvariantName != category2.InvariantName)
            {
                throw new InvalidOperationException("category names are not equal");
            }

            var overlap = category1.Properties.ToList().FindAll(
                p1 => category2.Properties.Any(p2 => p2.InvariantName == p1.InvariantName)
            );

            foreach (var commonProp in overlap)
            {
                // prop1 is found by name in category1, so it is normally the same entry as
                // commonProp.
                Property prop1 = category1.Properties.First(c => c.InvariantName == commonProp.InvariantName);
                Property prop2 = category2.Properties.First(c => c.InvariantName == commonProp.InvariantName);

                // Example: Author "A" in one group and "B" in the other leaves Author in the
                // result with the multi-value text; equal values are kept unchanged.
                if (prop1.Value != prop2.Value)
                {
                    commonProp.Value = Resource.AssetPropertyPanel_MultiValues;
                }
            }

            return overlap;
        }

        /// <summary>
        /// Reduces the property groups of several models to those every model has, keeping only
        /// properties common to all and marking values that differ anywhere with the multi-value
        /// text.
        /// </summary>
        public static List<PropertyGroup> GetCommonAssetInstanceGroups(List<FactoryAssetInstancePropertyModel> models)
        {
            // No models gives null; a single model returns its own group list directly, with no
            // filtering or marking.
            if (models == null || models.Count() == 0)
            {
                return null;
            }

            if (models.Count() == 1)
            {
                return models[0].InstancePropertyGroups;
            }

            // commonGroups starts with model1's groups and is narrowed once per further model, so
            // each pass compares the running result rather than the raw first model.
            List<PropertyGroup> commonGroups = new List<PropertyGroup>();
            FactoryAssetInstancePropertyModel model1 = models[0];
            commonGroups.AddRange(model1.InstancePropertyGroups);

            //
            // compare model1 with remaining models
            //
            for (int i = 1; i < models.Count; i++)
            {
                FactoryAssetInstancePropertyModel model2 = models[i];

                // Example with three models whose Title values are "X", "X" and "Y": the first
                // pass keeps "X", and the second compares "X" with "Y" and sets the multi-value
                // text.
                var overlap = GetCommonGroups(commonGroups, model2.InstancePropertyGroups);

                // The overlap is copied out before Clear, because GetCommonGroups returns a list
                // separate from commonGroups.
                commonGroups.Clear();
                overlap.ForEach(c => commonGroups.Add(c));
            }

            return commonGroups;
        }

        /// <summary>
        /// Turns the properties of each group named "Custom" into category view models, one per
        /// distinct Category value, and returns an empty list for a null model.
        /// </summary>
        public static IList<ExpandablePropertyControlCategoryViewModel> BuildCustomGroupCategoryVMs(
            FactoryAssetInstancePropertyModel instProp, bool bReadOnly, bool displayInCADSupported)
        {
            List<ExpandablePropertyControlCategoryViewModel> results = new List<ExpandablePropertyControlCategoryViewModel>();

            if(instProp == null)
            {
                return results;
            }
            if (instProp != null && instProp.InstancePropertyGroups.Any())
            {
                instProp.InstancePropertyGroups.ForEach(group =>
                {
                    // Groups that are empty or not named "Custom" are skipped, and other groups
                    // produce nothing here.
                    if (!group.Properties.Any())
                        return;

                    if (group.InvariantName != "Custom")
                        return;

                    foreach (var prop in group.Properties)
                    {
                        // A property with no category is moved under the localized Uncategorized
                        // label; this changes the property object itself, not just the view model.
                        if (string.IsNullOrEmpty(prop.Category))
                        {
                            prop.Category = Resource.AssetInstancePropertyCategory_Uncategorized;
                        }
                    }

                    // GroupBy keeps first-seen order of categories, so the resulting categories
                    // appear in the order their first property appears in the group.
                    var grouped = group.Properties.GroupBy(n => n.Category).ToDictionary(t => t.Key,
                        t => t.Select(n => n).ToList());

                    foreach (var keyValuePair in grouped)
                    {
                        // A category name already added, for example from an earlier "Custom"
                        // group, is skipped, so only the first group's properties show under that
                        // name.
                        if (keyValuePair.Value.Any() &&
                            !results.Any(n => n.CategoryName == keyValuePair.Key))
                        {
                            var categoryVM = new ExpandablePropertyControlCategoryViewModel { CategoryName = keyValuePair.Key };
                            foreach (var prop in keyValuePair.Value.Select(n =>
                            {
                                var propVM = new ExpandablePropertyControlPropertyViewModel(n, group.InvariantName, categoryVM.CategoryName);
                                propVM.DisplayInCADSupported = displayInCADSupported;

                                // Read-only mode shows the value as current-culture text in a
                                // string field, turns off editing, and clears any value list so no
                                // choice can be offered.
                                if (bReadOnly)
                                {
                                    propVM.DataType = PropertyDataType.String;
                                    propVM.DataValue = Property.ConvertToCurrentCultureRepresentation(n.Value, n.DataType);
                                    propVM.ValueEditable = false;
                                    propVM.ValueCollection?.Clear();
                                }

                                return propVM;
                            }))
                            {
                                categoryVM.Properties.Add(prop);
                            }
                            results.Add(categoryVM);
                        }
                    }
                });
            }

            return results;
        }

        /// <summary>
        /// Intersects two string dictionaries by key: equal values are copied, different values
        /// become the multi-value text, and keys found in only one are dropped.
        /// </summary>
        private static SerializableStringDictionary GetCommonProperties(SerializableStringDictionary dict1,
            SerializableStringDictionary dict2)
        {
            // Either side null gives null rather than an empty dictionary.
            if (dict1 == null || dict2 == null)
            {
                return null;
            }

            SerializableStringDictionary results = new SerializableStringDictionary();

            foreach (var pair1 in dict1)
            {
                var key = pair1.Key;
                if (dict2.ContainsKey(key))
                {
                    if (pair1.Value == dict2[key])
                    {
                        // same value
                        results[key] = pair1.Value;
                    }
                    else
                    {
                        results[key] = Resource.AssetPropertyPanel_MultiValues;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Reduces several property dictionaries to the keys all share, marking values that differ
        /// with the multi-value text.
        /// </summary>
        public static SerializableStringDictionary GetCommonDefinitionProperties(
            Collection<SerializableStringDictionary> list)
        {
            if (list == null || list.Count == 0)
            {
                return null;
            }

            // One dictionary is returned itself, with nothing filtered or marked.
            if (list.Count == 1)
            {
                return list[0];
            }

            // dict1 is list[0], and each pass clears and refills it in place, so the first
            // dictionary in the collection ends up holding the merged result.
            SerializableStringDictionary dict1 = list[0];

            //
            // compare dict1 with remaining dictionaries
            //
            for (int i = 1; i < list.Count; i++)
            {
                var dict2 = list[i];
                // The intersection is built as a new dictionary before dict1 is cleared, which is
                // why clearing here does not lose the values being copied back.
                var overlaped = GetCommonProperties(dict1, dict2);

                dict1.Clear();
                foreach (var kvp in overlaped)
                {
                    dict1[kvp.Key] = kvp.Value;
                }
            }

            return dict1;
        }

        /// <summary>
        /// Copies each summary property present in the model into a dictionary keyed by its
        /// localized label, in enum order.
        /// </summary>
        public static SerializableStringDictionary GetLocalizedSummaryProperties(
            FactoryAssetInstancePropertyModel instanceProperties)
        {
            SerializableStringDictionary localNameDict = new SerializableStringDictionary();
            // The false argument is passed on to SummaryPropertiesGroup, and a null group gives an
            // empty dictionary.
            var summaryProps = instanceProperties.SummaryPropertiesGroup(false);

            // convert STRICTLY, not to add any element which is not in FactoryAssetInstance.
            if (summaryProps != null)
            {
                // Looping over the enum rather than over the group keeps any property with a
                // non-enum name out of the result.
                foreach (SummaryProperty property in Enum.GetValues(typeof(SummaryProperty)))
                {
                    Property prop =
                        summaryProps.Properties.FirstOrDefault(p => p.InvariantName == property.ToString());
                    if (prop != null)
                    {
                        // The Dictionary indexer throws KeyNotFoundException if a SummaryProperty
                        // member found here has no entry in SummaryPropertyLocalNamesDict.
                        localNameDict[SummaryPropertyLocalNamesDict[property.ToString()]] = prop.Value.ToString();
                    }
                }
            }
            return localNameDict;
        }

        /// <summary>
        /// Same lookup as GetLocalizedSummaryProperties, but each entry also carries the property's
        /// DisplayInCAD flag.
        /// </summary>
        public static Dictionary<string, Tuple<string, bool>> GetLocalizedSummaryPropertiesWithDisplayInCAD(
            FactoryAssetInstancePropertyModel instanceProperties)
        {
            var localNameDict = new Dictionary<string, Tuple<string, bool>>();
            var summaryProps = instanceProperties.SummaryPropertiesGroup(false);

            // convert STRICTLY, not to add any element which is not in FactoryAssetInstance.
            if (summaryProps != null)
            {
                foreach (SummaryProperty property in Enum.GetValues(typeof(SummaryProperty)))
                {
                    Property prop =
                        summaryProps.Properties.FirstOrDefault(p => p.InvariantName == property.ToString());
                    if (prop != null)
                    {
                        localNameDict[SummaryPropertyLocalNamesDict[property.ToString()]] = new Tuple<string, bool>(prop.Value, prop.DisplayInCAD);
                    }
                }
            }
            return localNameDict;
        }

        /// <summary>
        /// Builds localized-name entries for project properties with their DisplayInCAD flags,
        /// turning EstimatedCost and CreateDate into current-culture text.
        /// </summary>
        public static Dictionary<string, Tuple<string, bool>> GetLocalizedProjectPropertiesWithDisplayInCAD(
            FactoryAssetInstancePropertyModel instanceProperties)
        {
            var localNameDict = new Dictionary<string, Tuple<string, bool>>();
            var projectProps = instanceProperties.ProjectPropertiesGroup(false);

            if (projectProps != null)
            {
                foreach (ProjectProperty property in Enum.GetValues(typeof(ProjectProperty)))
                {
                    Property prop =
                        projectProps.Properties.FirstOrDefault(p => p.InvariantName == property.ToString());
                    if (prop != null)
                    {
                        var str = prop.Value;
                        // Only these two properties get culture conversion, as a number and a
                        // date; every other value is copied unchanged.
                        if (property == ProjectProperty.EstimatedCost)
                        {
                            str = Property.ConvertToCurrentCultureRepresentation(str, PropertyDataType.Number);
                        }
                        else if (property == ProjectProperty.CreateDate)
                        {
                            str = Property.ConvertToCurrentCultureRepresentation(str, PropertyDataType.Date);
                        }

                        localNameDict[ProjectPropertyLocalNamesDict[property.ToString()]] = new Tuple<string, bool>(str, prop.DisplayInCAD);
                    }
                }
            }
            return localNameDict;
        }

        /// <summary>
        /// Localizes a flat dictionary keyed by SummaryProperty names, skipping names absent from
        /// either the input or the label table, so unlike the model overload it cannot throw on a
        /// missing label.
        /// </summary>
        public static SerializableStringDictionary GetLocalizedSummaryProperties(SerializableStringDictionary dict)
        {
            SerializableStringDictionary localNameDict = new SerializableStringDictionary();
            if (dict == null)
            {
                return localNameDict;
            }

            foreach (var value in Enum.GetValues(typeof(SummaryProperty)))
            {
                if (dict.ContainsKey(value.ToString())
                    && SummaryPropertyLocalNamesDict.ContainsKey(value.ToString()))
                {
                    localNameDict[SummaryPropertyLocalNamesDict[value.ToString()]] = dict[value.ToString()];
                }
            }
            return localNameDict;
        }

        public static SerializableStringDictionary GetLocalizedProjectProperties(
            FactoryAssetInstancePropertyModel instanceProperties)
        {
            SerializableStringDictionary localNameDict = new SerializableStringDictionary();
            var projectProps = instanceProperties.ProjectPropertiesGroup(false);

            if (projectProps != null)
            {
                foreach (ProjectProperty property in Enum.GetValues(typeof(ProjectProperty)))
                {
                    Property prop =
                        projectProps.Properties.FirstOrDefault(p => p.InvariantName == property.ToString());
                    if (prop != null)
                    {
                        localNameDict[ProjectPropertyLocalNamesDict[property.ToString()]] = prop.Value.ToString();
                    }
                }
            }
            return localNameDict;
        }

        /// <summary>
        /// Localizes a flat dictionary keyed by ProjectProperty names and converts the
        /// invariant-culture EstimatedCost and CreateDate values to current-culture text.
        /// </summary>
        public static SerializableStringDictionary GetLocalizedProjectProperties(SerializableStringDictionary dict)
        {
            SerializableStringDictionary localNameDict = new SerializableStringDictionary();

            if (dict == null)
            {
                return localNameDict;
            }

            foreach (ProjectProperty value in Enum.GetValues(typeof(ProjectProperty)))
            {
                if (dict.ContainsKey(value.ToString())
                    && ProjectPropertyLocalNamesDict.ContainsKey(value.ToString()))
                {
                    var str = dict[value.ToString()];
                    // The raw text is written first, so it remains when EstimatedCost fails to
                    // parse.
                    localNameDict[ProjectPropertyLocalNamesDict[value.ToString()]] = str;
                   
                    //EstimatedCost value conversion
                    //NOTE: The estimated cost in dictionary is stored with invariant culture
                    //so need to convert it to local
                    if (value == ProjectProperty.EstimatedCost)
                    {
                        // Only the exact text "0" is blanked; "0.0" parses and shows as a
                        // formatted zero.
                        if (str == "0")
                        {
                            localNameDict[ProjectPropertyLocalNamesDict[value.ToString()]] = string.Empty;
                        }
                        else
                        {
                            double temp = 0.0;
                            if(double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out temp))
                            {
                                // "f" format uses the culture's default number of decimals, for
                                // example 1234.5 becomes "1234,50" under a culture with a comma
                                // decimal separator and two default decimals.
                                var localizedTemp = string.Format(System.Threading.Thread.CurrentThread.CurrentCulture, "{0:f}", temp);
                                localNameDict[ProjectPropertyLocalNamesDict[value.ToString()]] = localizedTemp;
                            }
                        }
                    }

                    //CreateDate value conversion
                    //createDate should be in the current culture format
                    else if (value == ProjectProperty.CreateDate)
                    {
                        var localCreateDate = Property.ConvertToCurrentCultureRepresentation(str, PropertyDataType.Date);
                        localNameDict[ProjectPropertyLocalNamesDict[value.ToString()]] = localCreateDate;
                    }
                }
            }
            return localNameDict;
        }

        /// <summary>
        /// Reports true when the serialized string is empty, fails to deserialize to null, or holds
        /// no non-empty value for any SummaryProperty key.
        /// </summary>
        public static bool SummaryPropertiesIsEmpty(string assetPropertiesString)
        {
            if (assetPropertiesString.IsEmpty())
            {
                return true;
            }

            SerializableStringDictionary dict = SerializableUtil.DeserializeFromString<SerializableStringDictionary>(assetPropertiesString);
            if (dict == null)
            {
                return true;
            }

            // Localizing first limits the check to SummaryProperty keys, so a non-empty value
            // under any other key does not count.
            var localDict = GetLocalizedSummaryProperties(dict);
            foreach (var pair in localDict)
            {
                if (!pair.Value.IsEmpty())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reports true when the serialized string is empty, deserializes to null, or holds no
        /// non-empty value for any ProjectProperty key.
        /// </summary>
        public static bool ProjectPropertiesIsEmpty(string assetPropertiesString)
        {
            if (assetPropertiesString.IsEmpty())
            {
                return true;
            }

            SerializableStringDictionary dict = SerializableUtil.DeserializeFromString<SerializableStringDictionary>(assetPropertiesString);
            if (dict == null)
            {
                return true;
            }

            // After localization an EstimatedCost of exactly "0" has become empty, so a cost of
            // "0" alone still counts as empty.
            var localDict = GetLocalizedProjectProperties(dict);
            foreach (var pair in localDict)
            {
                if (!pair.Value.IsEmpty())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds "group.invariantName" keys with each property's data type, skipping a key that
        /// already exists regardless of letter case, so the first type seen wins.
        /// </summary>
        private static void AddNameTypeToDict(FactoryAssetInstancePropertyModel propertyModel,
            string groupName,
            IDictionary<string, PropertyDataType> dictionary)
        {
            var group = propertyModel.GetGroup(groupName);

            if (group == null)
                return;

            foreach (var property in group.Properties)
            {
                var dictKey = GetNameDictionaryKey(groupName, property.InvariantName);
                // Example: "Custom.Weight" added as Number by one instance stops a later
                // "custom.weight" of type String from being added.
                if (!dictionary.Keys.Any(p => string.Compare(p, dictKey, StringComparison.OrdinalIgnoreCase) == 0))
                {
                    dictionary.Add(dictKey, property.DataType);
                }
            }
        }

        /// <summary>
        /// Keys here are built from the localized labels, not the invariant names, and every entry
        /// is typed as String; the indexer overwrites rather than throwing on a repeat.
        /// </summary>
        private static void AddAllSummaryPropertyNamesToDict(IDictionary<string, PropertyDataType> dictionary)
        {
            foreach (var name in summaryPropertyLocalNamesDict.Keys)
            {
                var dictKey = GetNameDictionaryKey("Summary",
                    summaryPropertyLocalNamesDict[name]);
                dictionary[dictKey] = PropertyDataType.String;
            }
        }

        /// <summary>
        /// Same as the summary version, using "Project" and the project labels.
        /// </summary>
        private static void AddAllProjectPropertyNamesIntoDict(IDictionary<string, PropertyDataType> dictionary)
        {
            foreach (var name in projectPropertyLocalNamesDict.Keys)
            {
                var dictKey = GetNameDictionaryKey("Project",
                    projectPropertyLocalNamesDict[name]);
                dictionary[dictKey] = PropertyDataType.String;
            }
        }

        /// <summary>
        /// Example: groupName "Custom" and name "Weight" give "Custom.Weight".
        /// </summary>
        public static string GetNameDictionaryKey(string groupName, string localName)
        {
            return groupName + '.' + localName;
        }

        /// <summary>
        /// Collects every summary and project key first, then the "Custom" properties of each
        /// instance, giving one dictionary of group-qualified names and their data types.
        /// </summary>
        public static IDictionary<string, PropertyDataType> GetInstancePropertiesNameTypeDict(
            IList<FactoryAssetInstanceModel> insts)
        {
            var dictionary = new Dictionary<string, PropertyDataType>();

            AddAllSummaryPropertyNamesToDict(dictionary);
            AddAllProjectPropertyNamesIntoDict(dictionary);

            foreach (var instance in insts)
            {
                // Instances are read in list order, so with a case-insensitive clash the earliest
                // instance decides the type.
                AddNameTypeToDict(instance.InstanceProperties, "Custom", dictionary);
            }

            return dictionary;
        }

        /// <summary>
        /// Keeps only entries whose key parses as a SummaryProperty; Enum.TryParse here is
        /// case-sensitive and also accepts numeric text.
        /// </summary>
        public static IDictionary<string, string> FilterSummaryProperties(IDictionary<string, string> propList)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();

            foreach (var prop in propList)
            {
                SummaryProperty value;
                if (Enum.TryParse(prop.Key, out value))
                {
                    results[prop.Key] = prop.Value;
                }
            }

            return results;
        }

        /// <summary>
        /// Keeps only entries whose key parses as a ProjectProperty, by the same case-sensitive
        /// parse.
        /// </summary>
        public static IDictionary<string, string> FilterProjectProperties(IDictionary<string, string> propList)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();

            foreach (var prop in propList)
            {
                ProjectProperty value;
                if (Enum.TryParse(prop.Key, out value))
                {
                    results[prop.Key] = prop.Value;
                }
            }

            return results;
        }

        /// <summary>
        /// Deserializes old-style definition properties and merges them into the instance model,
        /// which is freshly created when the instance string is empty or whitespace, then returns
        /// the model serialized again.
        /// </summary>
        public static string CombineOldDefinitionPropertiesAndInstanceProperties(string definitionProperties,
            string instanceProperties)
        {
            var defProp = SerializableUtil.DeserializeFromString<SerializableStringDictionary>(definitionProperties);

            //Instance properties may be empty or not set.
            FactoryAssetInstancePropertyModel instProp =
                string.IsNullOrWhiteSpace(instanceProperties) ? FactoryAssetInstancePropertyModel.Create() :
                SerializableUtil.DeserializeFromString<FactoryAssetInstancePropertyModel>(instanceProperties);
            instProp.LoadOldDefinitionPropertiesFrom(defProp);

            return instProp.SaveToString();
        }

        /// <summary>
        /// Builds at most two categories, summary then project, each holding only properties with
        /// non-empty values, and omits a category that would be empty.
        /// </summary>
        public static IEnumerable<ExpandablePropertyControlCategoryViewModel> BuildDefinitionPropertyVMs(
            FactoryAssetInstancePropertyModel instanceProperties, bool displayInCADSupported)
        {
            List<ExpandablePropertyControlCategoryViewModel> results = new List<ExpandablePropertyControlCategoryViewModel>();

            var apDict = GetLocalizedSummaryPropertiesWithDisplayInCAD(instanceProperties);
            var pjDict = GetLocalizedProjectPropertiesWithDisplayInCAD(instanceProperties);
            // TrimStart('*') removes any leading asterisks from the resource text before it is
            // used as a category name.
            var locNameSummary = Resource.CreateAsset_Summary.TrimStart('*');
            var summaryProps = BuildDefinitionPropertyVMs("Summary",
                apDict, SummaryPropertyLocalNamesDict);
            if (summaryProps.Any())
            {
                var summaryCategory = new ExpandablePropertyControlCategoryViewModel
                {
                    CategoryName = locNameSummary
                };
                // DisplayInCADSupported is set on each view model as it is added, overriding the
                // value passed to its constructor.
                summaryProps.ForEach(p => { summaryCategory.Properties.Add(p); p.DisplayInCADSupported = displayInCADSupported; });
                results.Add(summaryCategory);
            }

            var locNameProject = Resource.CreateAsset_Project.TrimStart('*');
            var projectProps = BuildDefinitionPropertyVMs("Project",
                pjDict, ProjectPropertyLocalNamesDict);
            if (projectProps.Any())
            {
                var projectCategory = new ExpandablePropertyControlCategoryViewModel
                {
                    CategoryName = locNameProject
                };
                projectProps.ForEach(p => { projectCategory.Properties.Add(p); p.DisplayInCADSupported = displayInCADSupported; });
                results.Add(projectCategory);
            }

            return results;
        }

        /// <summary>
        /// Makes one read-only string view model per entry with a non-empty value, mapping the
        /// localized key back to its invariant name and passing the DisplayInCAD flag from Item2.
        /// </summary>
        private static List<ExpandablePropertyControlPropertyViewModel> BuildDefinitionPropertyVMs(string groupName,
            Dictionary<string, Tuple<string, bool>> propertyNamesAndDisplayInCAD, Dictionary<string, string> invariantName2LocalizedNameDict)
        {
            var results = new List<ExpandablePropertyControlPropertyViewModel>();

            foreach (KeyValuePair<string, Tuple<string, bool>> pair in propertyNamesAndDisplayInCAD)
            {
                string propName = pair.Key;
                string propValue = pair.Value.Item1;
                if (!string.IsNullOrEmpty(propValue))
                {
                    var prop = new ExpandablePropertyControlPropertyViewModel(
                        GetInvariantPropertyName(propName, invariantName2LocalizedNameDict),
                        propName, groupName, string.Empty, propValue,
                        PropertyDataType.String, false, null, pair.Value.Item2, true);
                    results.Add(prop);
                }
            }

            return results;
        }

        /// <summary>
        /// Reverse lookup by value: returns the first invariant key whose label equals propName, or
        /// propName itself when no label matches or the table is null.
        /// </summary>
        private static string GetInvariantPropertyName(string propName, Dictionary<string, string> invariantName2LocalizedNameDict)
        {
            if (invariantName2LocalizedNameDict == null)
            {
                return propName;
            }

            foreach (string invariantName in invariantName2LocalizedNameDict.Keys)
            {
                if (invariantName2LocalizedNameDict[invariantName] == propName)
                {
                    return invariantName;
                }
            }

            return propName;
        }

        /// <summary>
        /// Checks the summary, project, descriptor and asset tag tables in that order and returns
        /// the first match, so a name in two tables gets the earlier label; null, empty or unknown
        /// names come back unchanged.
        /// </summary>
        public static string GetLocalizedPropertyName(string invariantPropertyName)
        {
            if (string.IsNullOrEmpty(invariantPropertyName))
            {
                return invariantPropertyName;
            }

            if (summaryPropertyLocalNamesDict.ContainsKey(invariantPropertyName))
            {
                return summaryPropertyLocalNamesDict[invariantPropertyName];
            }

            if (projectPropertyLocalNamesDict.ContainsKey(invariantPropertyName))
            {
                return projectPropertyLocalNamesDict[invariantPropertyName];
            }

            if (descriptorPropertyLocalNameDict.ContainsKey(invariantPropertyName))
            {
                return descriptorPropertyLocalNameDict[invariantPropertyName];
            }

            if (assetTagPropertyLocalNameDict.ContainsKey(invariantPropertyName))
            {
                return assetTagPropertyLocalNameDict[invariantPropertyName];
            }

            return invariantPropertyName;
        }

        /// <summary>
        /// Returns the localized group label, or the input unchanged when it is null, empty or not
        /// one of the four known groups.
        /// </summary>
        public static string GetLocalizedGroupName(string invariantGroupName)
        {
            if (string.IsNullOrEmpty(invariantGroupName))
            {
                return invariantGroupName;
            }

            if (groupLocalNamesDict.ContainsKey(invariantGroupName))
            {
                return groupLocalNamesDict[invariantGroupName];
            }

            return invariantGroupName;
        }
    }
}
