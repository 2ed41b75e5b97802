/*
 * Reads parameters, unit strings and bounding boxes from Inventor part and assembly documents, and
 * turns them into the factory's own parameter records and serialized strings. Most methods take an
 * optional document and fall back to the application's active document through
 * GetInventorActiveDocument. Parameter gathering starts at GetActiveDocumentKeyParameters, filters
 * with IsFactoryKey and IsRenamedParameter, and builds each record in BuildInventorParameter,
 * which reads extra metadata from the Factory_Parameter attribute set and evaluates every list
 * expression. Expressions are evaluated by asking UnitsOfMeasure to validate the text first and,
 * if it refuses, retrying after GetParsedExpression has replaced driving parameter names with
 * their values. The class keeps no state beyond its constant attribute names.
 */
namespace WelmeRen.Core.AssetVariant.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Media.Media3D;
    using Inventor;

    using Data.FactoryDataModel;
    using AssetService.Objects;
    using AssetPublish.Objects;
    using FactoryHost;
    using Main;
    using Misc;

    using WelmeRen.Core.Utilities;
    using System.Globalization;
    using Objects;
    using ViewModels;
    using Data.Interfaces;
    using System.Collections.ObjectModel;
    using Utils;
    using System.Text.RegularExpressions;

    using Application = Inventor.Application;

    public static class AssetVariantsHelper
    {
        #region Constants and Fields

        /// <summary>
        /// The default Factory Attribute Set Name
        /// </summary>
        private const string FACTORY_PARAMETER = "Factory_Parameter";

        /// <summary>
        /// The default Factory name attribute Name
        /// </summary>
        private const string FACTORY_NAME = "Factory_Name";

        /// <summary>
        /// Inventor parameter tool tip attribute Name
        /// </summary>
        private const string FACTORY_TOOLTIP = "Factory_Tooltip";

        /// <summary>
        /// Inventor parameter group attribute Name
        /// </summary>  
        private const string FACTORY_Group = "Factory_Group";
        
        #endregion

        /// <summary>
        /// Collects the document's key parameters, keeping only renamed ones because both filter
        /// flags are true. It appends to the caller's collection and returns false only when no
        /// document can be resolved.
        /// </summary>
        public static bool GetInventorCurrentDocumentKeyParameters(ICollection<InventorParameter> keyParameters, Document document = null)
        {
            return GetInventorCurrentDocumentParameters(keyParameters, document, true, true);
        }

        /// <summary>
        /// Produces the XML list of key, renamed parameters. If no document resolves, an empty list
        /// is serialized rather than an error raised.
        /// </summary>
        public static string GetInventorDocumentAssetKeyParametersString(Document document)
        {
            return GetInventorDocumentAssetParametersString(document, true, true);
        }

        /// <summary>
        /// Passing false for needKeyParameter selects parameters for which IsFactoryKey is false,
        /// still limited to renamed ones.
        /// </summary>
        public static string GetInventorDocumentAssetNonKeyParametersString(Document document)
        {
            return GetInventorDocumentAssetParametersString(document, false, true);
        }

        public static Rect3D GetInventorOccurrenceBoundingBox(ComponentOccurrence compOcc)
        {
            // The box comes from the occurrence's definition document, and no occurrence transform
            // is applied here, so it is expressed in that document's own space.
            return GetInventorDocumentBoundingBox((Document)compOcc.Definition.Document);
        }

        /// <summary>
        /// Only part and assembly documents provide a range box here; any other document type ends
        /// in InvalidCastException. Example: min (0,0,0) and max (2,3,4) give location (0,0,0) and
        /// size (2,3,4).
        /// </summary>
        public static Rect3D GetInventorDocumentBoundingBox(Document document)
        {
            PartDocument partDef = document as PartDocument;
            AssemblyDocument assemblyDef = document as AssemblyDocument;
            Box rangeBox = null;
            if (partDef != null)
            {
                rangeBox = partDef.ComponentDefinition.RangeBox;
            }
            else if (assemblyDef != null)
            {
                rangeBox = assemblyDef.ComponentDefinition.RangeBox;
            }

            // Also reached when a part or assembly definition returns a null range box.
            if (rangeBox == null)
            {
                throw new InvalidCastException("document");
            }

            double xMin = rangeBox.MinPoint.X;
            double yMin = rangeBox.MinPoint.Y;
            double zMin = rangeBox.MinPoint.Z;
            double xMax = rangeBox.MaxPoint.X;
            double yMax = rangeBox.MaxPoint.Y;
            double zMax = rangeBox.MaxPoint.Z;

            Point3D location = new Point3D(xMin, yMin, zMin);
            // Each size component is max minus min on its axis. Size3D rejects negative
            // components, so every min must not exceed its max.
            Size3D size = new Size3D(xMax - xMin, yMax - yMin, zMax - zMin);
            return new Rect3D(location, size);
        }

        public static string GetInventorDocumentBoundingBoxString(Document document)
        {
            Rect3D bounds = GetInventorDocumentBoundingBox(document);
            // Uses the same WPF serializer settings as the parameter list strings.
            return SerializableUtil.SerializeToString(bounds, SerializableUtil.XmlSettings.WpfSerializerSettings);
        }

        /// <summary>
        /// Converts the filtered parameters into AssetKeyParameter records for storage. The data
        /// type is chosen from the unit string: "Boolean" maps to Boolean, "Text" to String, and
        /// anything else (for example "mm", "deg" or "ul") to Number.
        /// </summary>
        private static string GetInventorDocumentAssetParametersString(Document document, bool needKeyParameter, bool needRenameParameter)
        {
            List<InventorParameter> keys = new List<InventorParameter>();
            GetInventorCurrentDocumentParameters(keys, document, needKeyParameter, needRenameParameter);

            List<AssetKeyParameter> savedkeys = new List<AssetKeyParameter>();
            foreach (InventorParameter item in keys)
            {
                AssetKeyParameter tempkey = new AssetKeyParameter();
                tempkey.Name = item.ParameterName;
                tempkey.UnitsType = item.ParameterUnitsType;
                tempkey.Value = item.ParameterValue;
                tempkey.Expression = item.ParameterExpression;

                tempkey.FactoryName = item.FactoryName;
                tempkey.GroupName = item.GroupName;
                tempkey.ParameterTips = item.ParameterTips;

                tempkey.Comment = item.Comment;
                if (item.ParameterType == "Boolean")
                {
                    tempkey.Type = PropertyDataType.Boolean;
                }
                else if (item.ParameterType == "Text")
                {
                    tempkey.Type = PropertyDataType.String;
                }
                else
                {
                    tempkey.Type = PropertyDataType.Number;
                }

                // Values is filled only when the parameter carried a non-empty value list.
                // Otherwise it keeps whatever AssetKeyParameter gives it by default.
                if (item.ParameterValueList != null && item.ParameterValueList.Count > 0)
                {
                    tempkey.Values = new List<string>(item.ParameterValueList);
                }

                savedkeys.Add(tempkey);
            }

            return savedkeys.SerializeToString(SerializableUtil.XmlSettings.WpfSerializerSettings);
        }

        /// <summary>
        /// Walks the whole parameter collection of the resolved document. Each parameter whose key
        /// status equals needKeyParameter is kept, and when needRenameParameter is true any
        /// default-named model parameter is dropped as well. Results are appended without clearing
        /// the collection. Returns false only when no document resolves.
        /// </summary>
        private static bool GetInventorCurrentDocumentParameters(ICollection<InventorParameter> keyParameters, Document document, bool needKeyParameter, bool needRenameParameter)
        {
            Parameters kps = GetActiveDocumentKeyParameters(document);
            if (kps == null)
            {
                return false;
            }

            // Inventor collections are 1-based, so the index runs from 1 up to and including
            // Count.
            for (int i = 1; i <= kps.Count; i++)
            {
                Parameter keyParam = kps[i];
                // Comparing with the flag lets one call select either the key set (true) or the
                // non-key set (false). Example: a reference parameter marked as key has
                // IsFactoryKey false, so it falls into the non-key set.
                if (needKeyParameter == IsFactoryKey(keyParam))
                {
                    if (!needRenameParameter || IsRenamedParameter(keyParam))
                    {
                        InventorParameter variantsKeyParameter = BuildInventorParameter(keyParam, document);
                        keyParameters.Add(variantsKeyParameter);
                    }                    
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike the key variant, this requires a document and ignores key status: every renamed
        /// parameter, user or model, is built and appended.
        /// </summary>
        public static bool GetInventorDocumentRenamedParameters(Document document, ICollection<InventorParameter> keyParameters)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            // Reads from the same CadComponentDefinition source as GetActiveDocumentKeyParameters,
            // but without the active-document fallback.
            Parameters kps = new CadComponentDefinition(document).Parameters;
            if (kps == null)
            {
                return false;
            }

            for (int i = 1; i <= kps.Count; i++)
            {
                Parameter keyParam = kps[i];
                if (IsRenamedParameter(keyParam))
                {
                    InventorParameter variantsKeyParameter = BuildInventorParameter(keyParam, document);
                    keyParameters.Add(variantsKeyParameter);
                }
            }

            return true;
        }

        /// <summary>
        /// Maps a column type to the unit string Inventor uses for Boolean or Text parameters.
        /// Numeric and any other column types return an empty string, as does a missing document.
        /// Callers compare a parameter's Units against this result to detect Boolean and Text
        /// parameters.
        /// </summary>
        public static string GetInventorParameterTypeString(VariantsColumnType type, Document document = null)
        {
            Document doc = document != null ? document : GetInventorActiveDocument();
            if (doc != null)
            {
                if (type == VariantsColumnType.BooleanColumn)
                {
                    return doc.UnitsOfMeasure.GetStringFromType(UnitsTypeEnum.kBooleanUnits);
                }
                else if (type == VariantsColumnType.TextColumn)
                {
                    return doc.UnitsOfMeasure.GetStringFromType(UnitsTypeEnum.kTextUnits);
                }

                return string.Empty;
            }

            return string.Empty;
        }

        #region Generic Code

        /// <summary>
        /// Classifies a unit string into the factory's UnitsType. Volume is tested first by
        /// compatibility with cubic inches, so any volume unit, such as "mm^3", maps to VOLUME.
        /// Length and angle units come from the enum lookup, and unitless maps to NUMBER.
        /// Everything else, including Boolean, Text or mass units, maps to NIL.
        /// </summary>
        public static WelmeRen.Core.Utilities.UnitsType GetParameterUnitsTypeFromString(string unitstring, Document document = null)
        {
            Document doc = document != null ? document : GetInventorActiveDocument();
            if (doc == null)
            {
                return WelmeRen.Core.Utilities.UnitsType.NIL;
            }

            try
            {
                // The "1" values make this a pure unit-compatibility test. A COMException from
                // either this call or the type lookup is turned into NIL below.
                if (doc.UnitsOfMeasure.CompatibleUnits("1", "in^3", "1", unitstring))
                {
                    return WelmeRen.Core.Utilities.UnitsType.VOLUME;
                }

                UnitsTypeEnum unitEnum = doc.UnitsOfMeasure.GetTypeFromString(unitstring);
                switch (unitEnum)
                {
                    case UnitsTypeEnum.kDefaultDisplayLengthUnits:
                    case UnitsTypeEnum.kDatabaseLengthUnits:
                    case UnitsTypeEnum.kCentimeterLengthUnits:
                    case UnitsTypeEnum.kMillimeterLengthUnits:
                    case UnitsTypeEnum.kMeterLengthUnits:
                    case UnitsTypeEnum.kMicronLengthUnits:
                    case UnitsTypeEnum.kInchLengthUnits:
                    case UnitsTypeEnum.kFootLengthUnits:
                    case UnitsTypeEnum.kYardLengthUnits:
                    case UnitsTypeEnum.kMileLengthUnits:
                    case UnitsTypeEnum.kNauticalMileLengthUnits:
                    case UnitsTypeEnum.kMilLengthUnits:
                        return WelmeRen.Core.Utilities.UnitsType.LENGTH;

                    case UnitsTypeEnum.kDefaultDisplayAngleUnits:
                    case UnitsTypeEnum.kDatabaseAngleUnits:
                    case UnitsTypeEnum.kRadianAngleUnits:
                    case UnitsTypeEnum.kDegreeAngleUnits:
                    case UnitsTypeEnum.kGradAngleUnits:
                    // Steradian is grouped with the angle units here.
                    case UnitsTypeEnum.kSteradianAngleUnits:
                        return WelmeRen.Core.Utilities.UnitsType.ANGLE;

                    case UnitsTypeEnum.kUnitlessUnits:
                        return WelmeRen.Core.Utilities.UnitsType.NUMBER;
                }

                return WelmeRen.Core.Utilities.UnitsType.NIL;
            }
            catch(System.Runtime.InteropServices.COMException)
            {
                return WelmeRen.Core.Utilities.UnitsType.NIL; 
            }
            
        }

        /// <summary>
        /// Checks a proposed value for a key parameter. It throws on an empty name or a null value,
        /// and returns false when the name is not among the document's key, renamed parameters. Any
        /// value is accepted for Text parameters; other values are validated as expressions in the
        /// parameter's unit string.
        /// </summary>
        public static bool ValidateVariantKeyParameterValue(string keyParameter, object keyParameterValue, Document document = null)
        {
            if (string.IsNullOrEmpty(keyParameter))
            {
                throw new ArgumentNullException("keyParameter");
            }

            if (keyParameterValue == null)
            {
                throw new ArgumentNullException("keyParameterValue");
            }

            List<InventorParameter> activedocument_keyparams = new List<InventorParameter>();
            if (GetInventorCurrentDocumentKeyParameters(activedocument_keyparams, document) && (activedocument_keyparams != null) && activedocument_keyparams.Any(p => p.ParameterName == keyParameter))
            {
                InventorParameter invParam = activedocument_keyparams.Find(p => p.ParameterName == keyParameter);
                Document doc = document != null ? document : GetInventorActiveDocument();
                // Only Text short-cuts here. Boolean parameters still go through expression
                // validation using the Boolean unit string.
                if (invParam.ParameterType == GetInventorParameterTypeString(VariantsColumnType.TextColumn, doc))
                {
                    return true;
                }

                // The original document argument is passed, so a null here again resolves to the
                // active document inside ValidateExpression.
                return ValidateExpression(keyParameterValue.ToString(), invParam.ParameterType, document);
            }

            return false;
        }

        /// <summary>
        /// Validates in two stages. The raw text is checked first; if Inventor rejects it, the text
        /// is checked again after driving parameter names have been replaced by their values. A
        /// document must be resolvable, either passed in or active.
        /// </summary>
        internal static bool ValidateExpression(string expression, string units, Document document = null)
        {
            if (string.IsNullOrEmpty(expression))
            {
                throw new ArgumentNullException("expression");
            }

            Document doc = document != null ? document : GetInventorActiveDocument();
            bool validation = doc.UnitsOfMeasure.IsExpressionValid(expression, units);
            if (!validation)
            {
                string parsedExp = GetParsedExpression(expression, units, doc);
                validation = doc.UnitsOfMeasure.IsExpressionValid(parsedExp, units);
            }

            return validation;
        }

        /// <summary>
        /// Recursively inlines parameter references. Each driving parameter's name is replaced by
        /// its value: evaluated directly when its own expression is valid, or else by parsing that
        /// expression too. The new text is parsed again until no driving parameters remain. Example
        /// with unitless parameters: "a+1", where a is "b*2" and b is 3, becomes "6+1", which has
        /// no drivers and is returned.
        /// </summary>
        internal static string GetParsedExpression(string expression, string units, Document document = null)
        {
            if (string.IsNullOrEmpty(expression))
            {
                throw new ArgumentNullException("expression");
            }

            Document doc = document != null ? document : GetInventorActiveDocument();
            string parsedExp = expression;
            ParametersEnumerator drivingParams = doc.UnitsOfMeasure.GetDrivingParameters(expression.ToString());
            if (drivingParams.Count > 0)
            {
                string ve = expression;
                foreach (Parameter param in drivingParams)
                {
                    string subExp = param.Expression;
                    string subUnits = param.Units;

                    object subValue = null;
                    if (doc.UnitsOfMeasure.IsExpressionValid(subExp, subUnits))
                    {
                        subValue = doc.UnitsOfMeasure.GetValueFromExpression(subExp, subUnits);
                    }
                    else
                    {
                        // Nested and follow-up calls pass null, so deeper lookups use the active
                        // document rather than the one given.
                        subValue = GetParsedExpression(subExp, subUnits, null);
                    }


                    string paraName = param.Name;

                    // Replacement is textual: every occurrence of the name's characters in the
                    // working text is substituted with the value's string form, which is in
                    // database units.
                    ve = ve.Replace(paraName, subValue.ToString());
                }

                return GetParsedExpression(ve, units, null);
            }

            return parsedExp;
        }

        /// <summary>
        /// Evaluates an expression and returns its database value as text. For numeric units the
        /// double is formatted with "R" in invariant culture, for example 2.5 becomes "2.5", and an
        /// unevaluable expression gives an empty string. For Boolean and Text units the evaluated
        /// object's own ToString is returned.
        /// </summary>
        public static string GetParameterDatabaseValueToString(string expression, object unitsSpecifier, Document document = null)
        {
            // unitsSpecifier must hold a string; the cast throws for any other type.
            string typeString = (string)unitsSpecifier;

            if (typeString != GetInventorParameterTypeString(VariantsColumnType.BooleanColumn, document)
                && typeString != GetInventorParameterTypeString(VariantsColumnType.TextColumn, document))
            {
                object dbValue = GetParameterDatabaseValueFromExpression(expression, typeString, document);

                return dbValue != null ? ((double)dbValue).ToString("R", CultureInfo.InvariantCulture) : string.Empty;
            }
            return GetParameterDatabaseValueFromExpression(expression, typeString, document).ToString();
        }

        /// <summary>
        /// Converts in the opposite direction, from a database value to a string in the given
        /// units. Returns null when no document resolves.
        /// </summary>
        public static string GetParameterExpressionFromDatabaseUnit(double value, object unitsSpecifier, Document document = null)
        {
            Document doc = document != null ? document : GetInventorActiveDocument();
            if (doc == null)
            {
                return null;
            }

            return doc.UnitsOfMeasure.GetPreciseStringFromValue(value, unitsSpecifier);
        }

        #endregion        

        #region API Related Methods

        /// <summary>
        /// Reports whether this parameter is among the document's objects whose AllowCustomValue
        /// attribute in the parameter-attributes set has the value 1 (the third FindObjects
        /// argument). A parameter whose Parent is not a Document always yields false.
        /// </summary>
        internal static bool AllowCustomValue(Parameter parameter)
        {
            Document doc = parameter.Parent as Document;

            if (doc != null)
            {
                ObjectCollection allowCustomValue = doc.AttributeManager.FindObjects("com.autodesk.inventor.ParameterAttributes", "AllowCustomValue", 1);
                if (allowCustomValue != null && allowCustomValue.Count > 0)
                {
                    foreach (var item in allowCustomValue)
                    {
                        Parameter customparam = item as Parameter;
                        if (customparam != null && customparam == parameter)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the factory record for one parameter. It copies the name, the unit string as
        /// ParameterType, the classified UnitsType, the invariant-culture value, the trimmed
        /// expression and the key flag. FactoryName and GroupName come from the Factory_Parameter
        /// attributes and are empty when those are absent. The tooltip attribute falls back to the
        /// parameter's comment.
        /// </summary>
        internal static InventorParameter BuildInventorParameter(Parameter parameterItem, Document document = null)
        {
            if (parameterItem == null)
            {
                throw new ArgumentNullException("parameterItem");
            }

            string paramTips = ReadAttributeValue(parameterItem, FACTORY_TOOLTIP);

            InventorParameter buildingParameter = new InventorParameter();
            buildingParameter.ParameterName = parameterItem.Name;
            buildingParameter.ParameterType = parameterItem.Units;
            buildingParameter.ParameterUnitsType = GetParameterUnitsTypeFromString(parameterItem.Units, document).ToString();
            buildingParameter.ParameterValue = parameterItem.Value.ToStringInvariantCulture();
            buildingParameter.ParameterExpression = parameterItem.Expression.Trim();
            buildingParameter.IsKey = IsFactoryKey(parameterItem);
            buildingParameter.FactoryName =  ReadAttributeValue(parameterItem, FACTORY_NAME);
            buildingParameter.ParameterTips = string.IsNullOrEmpty(paramTips) ? parameterItem.Comment : paramTips;
            buildingParameter.GroupName = ReadAttributeValue(parameterItem, FACTORY_Group);
            buildingParameter.Comment = parameterItem.Comment;

            // For parameters that carry an expression list, the list is trimmed and, if the
            // current expression matches none of the entries by value, the current expression is
            // appended. Example: list {"10 mm","20 mm"} with current "15 mm" becomes three
            // entries.
            if (parameterItem.ExpressionList != null)
            {
                string[] expressionList = parameterItem.ExpressionList.GetExpressionList();

                if (expressionList != null)
                {
                    Collection<string> collection = new Collection<string>();

                    foreach (var expression in expressionList)
                    {
                        collection.Add(expression.Trim());
                    }

                    buildingParameter.ParameterExpressionList = collection;
                }

                // Only needs to add current value to list when there is at least one value in the list.
                if (buildingParameter.ParameterExpressionList.Count() > 0 && !HasMatchedExpression(parameterItem, buildingParameter.ParameterExpression, document))
                {
                    // The appended list is a new collection built from a copy, so the collection
                    // assigned above is not modified.
                    Collection<string> extendedList = new Collection<string>(buildingParameter.ParameterExpressionList.ToList());
                    extendedList.Add(buildingParameter.ParameterExpression);
                    buildingParameter.ParameterExpressionList = extendedList;
                }

                // Produces one database-value string per expression, in the same order, so
                // ParameterValueList stays position-aligned with ParameterExpressionList. A
                // numeric expression that cannot be evaluated contributes an empty string.
                foreach (var expression in buildingParameter.ParameterExpressionList)
                {
                    string dbValue = GetParameterDatabaseValueToString(expression, buildingParameter.ParameterType, document);
                    buildingParameter.ParameterValueList.Add(dbValue);
                }

                // The custom-value flag is only looked up for parameters that ended up with list
                // values.
                if (buildingParameter.ParameterValueList.Count > 0)
                {
                    buildingParameter.AllowCustomValue = AllowCustomValue(parameterItem);
                }
            }

            return buildingParameter;
        }

        /// <summary>
        /// Returns the named attribute from the Factory_Parameter set. An empty string is returned
        /// when either the set or the attribute is missing. The value is cast to string, the type
        /// WriteAttributeValue stores.
        /// </summary>
        internal static string ReadAttributeValue(Parameter keyParam, string attributeName)
        {
            AttributeSet attrSet;

            if (!TryGetAttributeSet(GetAttributeSets(keyParam), FACTORY_PARAMETER, out attrSet))
            {
                return string.Empty;
            }

            Inventor.Attribute attr;

            if (!TryGetAttribute(attrSet, attributeName, out attr))
            {
                return string.Empty;
            }

            return (string)attr.Value;
        }

        /// <summary>
        /// Creates the Factory_Parameter set if it is missing, then overwrites an existing
        /// attribute or adds a new string attribute. Repeated calls update one attribute rather
        /// than adding duplicates.
        /// </summary>
        internal static void WriteAttributeValue(Parameter keyParam, string attributeName, string attributeValue)
        {
            AttributeSet attrSet;
            AttributeSets attrSets = GetAttributeSets(keyParam);

            if (!TryGetAttributeSet(attrSets, FACTORY_PARAMETER, out attrSet))
            {
                attrSet = attrSets.Add(FACTORY_PARAMETER, false);
            }

            Inventor.Attribute attr;

            if (TryGetAttribute(attrSet, attributeName, out attr))
            {
                attr.Value = attributeValue;
                return;
            }

            attr = attrSet.Add(attributeName, ValueTypeEnum.kStringType, attributeValue);
        }

        /// <summary>
        /// Reads the AttributeSets property through late-bound reflection, so any Inventor object
        /// exposing that property can be passed. The result is null if the property value is not an
        /// AttributeSets, and the call throws if the object has no such property.
        /// </summary>
        internal static AttributeSets GetAttributeSets(object InventorObject)
        {
            if (InventorObject == null)
            {
                throw new ArgumentNullException("InventorObject");
            }

            return InventorObject.GetType().InvokeMember(
                "AttributeSets",
                BindingFlags.GetProperty,
                null,
                InventorObject,
                null,
                CultureInfo.CurrentCulture) as AttributeSets;
        }

        internal static bool TryGetAttributeSet(object inventorObject, string attributeSetName, out AttributeSet matchedAttributeSet)
        {
            return TryGetAttributeSet(
                GetAttributeSets(inventorObject),
                attributeSetName,
                out matchedAttributeSet);
        }

        /// <summary>
        /// Does a linear scan with an exact, case-sensitive name match, and the first match wins.
        /// When nothing matches, the out value is null and the method returns false.
        /// </summary>
        internal static bool TryGetAttributeSet(AttributeSets attributeSets, string attributeSetName, out AttributeSet matchedAttributeSet)
        {
            if (attributeSets == null)
            {
                throw new ArgumentNullException("attributeSets");
            }

            matchedAttributeSet = null;

            foreach (AttributeSet attrSet in attributeSets)
            {
                if (attrSet.Name == attributeSetName)
                {
                    matchedAttributeSet = attrSet;
                    break;
                }
            }

            return matchedAttributeSet != null;
        }

        /// <summary>
        /// Uses the same first-match, case-sensitive scan as TryGetAttributeSet, applied to the
        /// attributes inside one set.
        /// </summary>
        internal static bool TryGetAttribute(AttributeSet attributeSet, string attributeName, out Inventor.Attribute matchedAttribute)
        {
            if (attributeSet == null)
            {
                throw new ArgumentNullException("attributeSet");
            }

            matchedAttribute = null;

            foreach (Inventor.Attribute attr in attributeSet)
            {
                if (attr.Name == attributeName)
                {
                    matchedAttribute = attr;
                    break;
                }
            }

            return matchedAttribute != null;
        }

        /// <summary>
        /// Returns null when the host holds no application reference or no document is open.
        /// </summary>
        private static Document GetInventorActiveDocument()
        {
            Application inventorApp = FactoryCore.InventorApplication;
            if (inventorApp == null)
            {
                return null;
            }

            Document activeDoc = inventorApp.ActiveDocument;
            if (activeDoc == null)
            {
                return null;
            }

            return activeDoc;
        }

        /// <summary>
        /// Returns every parameter of the resolved document; key and rename filtering is left to
        /// the callers. Returns null when no document resolves.
        /// </summary>
        public static Parameters GetActiveDocumentKeyParameters(Document document)
        {
            Document doc = document != null ? document : GetInventorActiveDocument();
            if (doc == null)
            {
                return null;
            }

            return new CadComponentDefinition(doc).Parameters;
        }


        public static bool IsKeyAndRenamedParameter(Parameter parameter)
        {
            // A null parameter is reported as false instead of reaching IsFactoryKey.
            return parameter != null ? IsFactoryKey(parameter) && IsRenamedParameter(parameter) : false;
        }

        /// <summary>
        /// User parameters always count as renamed. Other parameters count only when their name is
        /// not the default form of "d" followed by digits. Examples: "d12" gives false, while
        /// "Width" and "d12a" give true.
        /// </summary>
        public static bool IsRenamedParameter(Parameter parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            if (parameter.ParameterType == ParameterTypeEnum.kUserParameter)
            {
                return true;
            }

            return !Regex.IsMatch(parameter.Name, @"^d\d+$");
        }

        /// <summary>
        /// Uses Inventor's key flag, but reference parameters are never treated as factory keys.
        /// </summary>
        public static bool IsFactoryKey(Parameter parameter)
        {
            return parameter.IsKey && !(parameter.ParameterType == ParameterTypeEnum.kReferenceParameter);
        }

        /// <summary>
        /// Searches all parameters of the document, not only key ones, using an exact
        /// case-sensitive name match. Returns null when no document resolves or no name matches.
        /// </summary>
        public static Parameter GetInventorParameter(string paramName, Document document = null)
        {
            Parameters parameters = GetActiveDocumentKeyParameters(document);
            if (parameters == null)
            {
                return null;
            }

            return parameters.Cast<Parameter>().FirstOrDefault(p => p.Name == paramName);
        }

        /// <summary>
        /// Returns the evaluated database value, or null when there is no document, no units
        /// object, or the expression cannot be evaluated even after inlining. Numeric callers cast
        /// the result to double.
        /// </summary>
        public static object GetParameterDatabaseValueFromExpression(string expression, string units, Document document = null)
        {
            Document doc = document != null ? document : GetInventorActiveDocument();
            if (doc == null)
            {
                return null;
            }

            UnitsOfMeasure measure = doc.UnitsOfMeasure;
            if (measure == null)
            {
                return null;
            }

            if (measure.IsExpressionValid(expression, units))
            {
                return measure.GetValueFromExpression(expression, units);
            }

            string parsedExp = GetParsedExpression(expression, units, doc);
            if (measure.IsExpressionValid(parsedExp, units))
            {
                return measure.GetValueFromExpression(parsedExp, units);
            }

            return null;
        }

        /// <summary>
        /// [NO Public API, only for current system to decide to treat selected value as expression or value]
        /// 
        /// Check if parameter DB value equal, this evaluates a string from the expression
        /// </summary>
        internal static bool IsParamValueEqual(Parameter invParam, string expression1, string expression2, Document document = null)
        {
            // Text parameters are compared as strings, ignoring case. Otherwise both expressions
            // are evaluated, either one failing gives false, and the doubles are compared with
            // tolerance; for example, "10 mm" and "1 cm" are equal.
            if (invParam.Units == GetInventorParameterTypeString(VariantsColumnType.TextColumn, document))
            {
                return expression1.Equals(expression2, StringComparison.OrdinalIgnoreCase);
            }

            object dbvalue1 = GetParameterDatabaseValueFromExpression(expression1, invParam.Units, document);
            if (dbvalue1 == null)
            {
                return false;
            }

            double value1 = (double)dbvalue1;

            object dbvalue2 = GetParameterDatabaseValueFromExpression(expression2, invParam.Units, document);
            if (dbvalue2 == null)
            {
                return false;
            }

            double value2 = (double)dbvalue2;

            return value1.EqualsWithTolerance(value2);
        }

        /// <summary>
        /// [NO Public API, only for current system to decide to treat selected value as expression or value]
        /// 
        /// Check if parameter DB value equal, this evaluates a string from the expression
        /// </summary>
        internal static bool IsParamValueEqual(Parameter invParam, string expression, double dbValue, Document document = null)
        {
            object dbvalue1 = GetParameterDatabaseValueFromExpression(expression, invParam.Units, document);
            if (dbvalue1 == null)
            {
                return false;
            }

            double expressionValue = (double)dbvalue1;

            return dbValue.EqualsWithTolerance(expressionValue);
        }

        /// <summary>
        /// [NO Public API, only for current system to decide to treat selected value as expression or value]
        /// 
        /// Check param expression list where value was an exact match
        /// </summary>
        internal static bool HasMatchedExpression(Parameter invParam, string expression, Document document = null)
        {
            string[] expList = invParam.ExpressionList.GetExpressionList();
            if (expList != null)
            {
                string expTrimed = expression.Trim();
                return expList.Any(exp => IsParamValueEqual(invParam, exp.Trim(), expTrimed, document));
            }

            return false;
        }

        /// <summary>
        /// Finds the list entry whose value equals dbValue. Candidates are the list entries plus
        /// the current expression, added only when it is neither textually present nor value-equal
        /// to an entry. Returns the first matching trimmed entry in list order, null when none
        /// match, and an empty string when the parameter has no list. Example: list {"10 mm","20
        /// mm"} with the value of 2 cm returns "20 mm".
        /// </summary>
        public static string GetMatchedExpressionString(string paramName, double dbValue, Document document = null)
        {
            Parameter invParam = GetInventorParameter(paramName, document);
            if (invParam.ExpressionList != null && invParam.ExpressionList.Count > 0)
            {
                string[] expList = invParam.ExpressionList.GetExpressionList();
                if (expList != null)
                {
                    List<string> expSet = new List<string>(expList);
                    if (!expList.Contains(invParam.Expression))
                    {
                        string expression = invParam.Expression.Trim();
                        if (!expSet.Any(exp => IsParamValueEqual(invParam, exp, expression, document)))
                        {
                            expSet.Add(invParam.Expression);
                        }
                    }

                    foreach (string exp in expSet)
                    {
                        string value = exp.Trim();
                        if (IsParamValueEqual(invParam, value, dbValue, document))
                        {
                            return value;
                        }
                    }

                    return null;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Rewrites variant values for numeric key parameters into database-value strings and sets
        /// their UnitType. With the default flag, values that already parse as numbers are left
        /// unchanged and only expressions such as "10 mm" are evaluated; with false, every numeric
        /// value is re-evaluated. Boolean, Text and unknown parameter names are skipped.
        /// </summary>
        public static void UpdateVariantsToDataBaseUnit(ICollection<Variant> variants, Document activeDoc = null, bool onlyConvertExpressionToDatabaseUnit = true)
        {
            Document doc = activeDoc != null ? activeDoc : GetInventorActiveDocument();
            if (doc == null)
            {
                return;
            }

            List<InventorParameter> activedocument_keyparams = new List<InventorParameter>();
            if (!GetInventorCurrentDocumentKeyParameters(activedocument_keyparams, doc))
            {
                return;
            }

            foreach(var _curVariant in variants)
            {
                foreach (string sKey in _curVariant.Parameters.Keys.ToList())
                {
                    var matchingParameters = from b in activedocument_keyparams
                                   where b.ParameterName == sKey
                                   select b;
                    InventorParameter invpram = matchingParameters.FirstOrDefault();
                    if (invpram == null)
                    {
                        continue;
                    }

                    if (invpram.ParameterType != GetInventorParameterTypeString(VariantsColumnType.BooleanColumn, doc)
                        && invpram.ParameterType != GetInventorParameterTypeString(VariantsColumnType.TextColumn, doc))
                    {
                        double dbValue;
                        // The value text is first normalized by
                        // ConvertDoubleStringToInvariantCulture. Example: "12.5" parses, so it is
                        // left as it is while the flag is true.
                        if (!double.TryParse(_curVariant.Parameters[sKey].Value.ToString().ConvertDoubleStringToInvariantCulture(), NumberStyles.Float, CultureInfo.InvariantCulture, out dbValue)
                            || !onlyConvertExpressionToDatabaseUnit)
                        {
                            string value = GetParameterDatabaseValueToString(_curVariant.Parameters[sKey].Value.ToString(), invpram.ParameterType, doc);
                            var unitType = GetParameterUnitsTypeFromString(invpram.ParameterType, doc);

                            _curVariant.Parameters[sKey].Value = value;
                            _curVariant.Parameters[sKey].UnitType = unitType;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For numeric columns of list parameters, replaces a cell's text with the matching list
        /// expression when their values match but the text differs beyond case. For example, "2 cm"
        /// becomes "20 mm". Returns false only for null inputs or a cell value that cannot be
        /// evaluated; otherwise true, even when nothing changed. Always uses the active document.
        /// </summary>
        public static bool GetCorrectExpressionFromExpressionList(VariantsTableColumn column, VariantViewModel item, string sKey)
        {
            if (column == null || item == null)
            {
                return false;
            }

            if (column.ColumnType == VariantsColumnType.NumericColumn)
            {
                Parameter invParam = GetInventorParameter(sKey);
                if (invParam.ExpressionList != null && invParam.ExpressionList.Count > 0)
                {
                    string expressionValue = item.Parameters[sKey].ToString().ConvertDoubleStringToInvariantCulture();
                    object value = GetParameterDatabaseValueFromExpression(expressionValue, invParam.Units);
                    if (value == null)
                    {
                        return false;
                    }

                    double dbValue = (double)value;
                    string correctExp = GetMatchedExpressionString(sKey, dbValue);
                    // A null result means no list entry matched, so the cell keeps its typed text.
                    if (correctExp != null && string.Compare(correctExp, expressionValue, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        item.Parameters[sKey] = correctExp;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Get renamed parameters dictionary. Return key as parameter name, value as parameter value
        /// </summary>
        public static Dictionary<string, string> GetRenamedParametersDictionary(Document document, bool onlyKeyParameter)
        {
            Dictionary<string, string> renamedParamsDictionary = new Dictionary<string, string>();

            if (document == null)
            {
                return renamedParamsDictionary;
            }

            List<InventorParameter> renamedParams = new List<InventorParameter>();

            if (onlyKeyParameter)
            {
                if (!GetInventorCurrentDocumentKeyParameters(renamedParams, document))
                {
                    return renamedParamsDictionary;
                }
            }
            else
            {
                if (!GetInventorDocumentRenamedParameters(document, renamedParams))
                {
                    return renamedParamsDictionary;
                }
            }

            if (renamedParams == null || renamedParams.Count <= 0)
            {
                return renamedParamsDictionary;
            }

            foreach (InventorParameter param in renamedParams)
            {
                if (!renamedParamsDictionary.ContainsKey(param.ParameterName))
                {
                    // The host converter formats the invariant value string according to the
                    // parameter's classified units type.
                    string valueAsString = FactoryHost.Host.StringValueConverter.ValueAsString(null, param.ParameterValue, param.ParameterUnitsType, true, true);
                    renamedParamsDictionary.Add(param.ParameterName, valueAsString);
                }
            }

            return renamedParamsDictionary;
        }

        /// <summary>
        /// Get collection of renamed parameters from document
        /// </summary>
        /// <param name="onlyKeyParameter">If true, filtered with key parameter only</param>
        public static ICollection<InventorParameter> GetRenamedParameters(Document document, bool onlyKeyParameter)
        {
            List<InventorParameter> renamedParams = new List<InventorParameter>();

            if (document == null)
            {
                return renamedParams;
            }

            if (onlyKeyParameter)
            {
                GetInventorCurrentDocumentKeyParameters(renamedParams, document);
                return renamedParams;
            }
            else
            {
                GetInventorDocumentRenamedParameters(document, renamedParams);
                return renamedParams;
            }
        }

        #endregion

        /// <summary>
        /// Exposes the same host converter that GetRenamedParametersDictionary uses for formatting.
        /// </summary>
        public static IStringValueConverter GetConverter()
        {
            return FactoryHost.Host.StringValueConverter;
        }
    }
}
