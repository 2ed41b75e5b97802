/*
 * Describes one placed asset in a factory layout: its identity, recipe, layer, placement matrices,
 * bounding box, key and non-key parameters and instance property groups. The copy constructor
 * copies the recipe, parameter lists and instance properties into new objects while sharing the
 * native object. EqualsByDeepComparison decides whether two instances describe the same placement,
 * comparing matrices exactly and key parameter values with unit-specific tolerances; the base
 * class reaches it through DeepEqualToOther. For expression evaluation the instance builds a
 * cached name-to-parameter table from its parameter lists, optionally formatted by a unit
 * converter, and registers itself as the evaluator of its instance properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Data.Interfaces;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    public class FactoryAssetInstanceModel : FactoryEntity, IExpressionEvaluator
    {
        #region members
        private const string UNITSTYPE_LENGTH = "Length";
        private const string UNITSTYPE_ANGLE = "Angularity";
        private const double LENGTH_TOLERANCE = 1e-6;
        private const double ANGLE_TOLERANCE = 1e-10;
        /// <summary>
        /// Public static matrix with an identity rotation part and every translation offset at
        /// double.MaxValue, kept out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public static Matrix3D s_UninitializedPosition = new Matrix3D()
        {
            M11 = 1,
            M12 = 0,
            M13 = 0,
            M14 = 0,
            M21 = 0,
            M22 = 1,
            M23 = 0,
            M24 = 0,
            M31 = 0,
            M32 = 0,
            M33 = 1,
            M34 = 0,
            OffsetX = double.MaxValue,
            OffsetY = double.MaxValue,
            OffsetZ = double.MaxValue,
            M44 = 1
        };
        #endregion // members

        public List<string> ChildIDs { get; set; }

        public FactoryAssetInstanceModel()
        {
            // Rect3D.Empty is set explicitly because a default Rect3D is a zero-size box at the
            // origin, which Rect3D.IsEmpty does not report as empty.
            this.BoundingBox = Rect3D.Empty;
        }

        public FactoryAssetInstanceModel(FactoryAssetInstanceModel other) : base(other)
        {
            if (other == null)
            {
                throw new System.ArgumentNullException("other");
            }

            InstanceName = other.InstanceName;
            // Instance properties, both parameter lists and the recipe are copied into new
            // objects, so edits to the copy do not reach the source. NativeObject and NPLS_Model
            // are assigned by reference, and the matrices and box are value types. The private
            // evaluation table is not carried over, so the copy builds its own from its lists.
            InstanceProperties = other.InstanceProperties == null ? null : new FactoryAssetInstancePropertyModel(other.InstanceProperties);
            KeyParameterList = other.KeyParameterList == null ? null : other.KeyParameterList.Select(n => new AssetKeyParameter(n)).ToList();
            NonKeyParameterList = other.NonKeyParameterList == null ? null : other.NonKeyParameterList.Select(n => new AssetKeyParameter(n)).ToList();
            LayerName = other.LayerName;
            NativeObject = other.NativeObject;
            this.Position = other.Position;
            this.BoundingBox = other.BoundingBox;
            this.Pivot = other.Pivot;
            this.NPLS_Model = other.NPLS_Model;
            this.Recipe = other.Recipe == null ? null : new RecipeDefinition(other.Recipe);
            this.VariantID = other.VariantID;
        }

        public string InstanceName { get; set; }

        public string VariantID { get; set; }

        public RecipeDefinition Recipe { get; set; }

        public string LayerName { get; set; }

        public Matrix3D Position { get; set; }
        
        public Rect3D BoundingBox { get; set; }

        public Matrix3D Pivot { get; set; }

        public AssetNPLSModel NPLS_Model { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public Matrix3D NormalizedPosition
        {
            // Derived from Position on each read, so it always matches Position and is not
            // serialized.
            get { return Matrix3DUtilitiy.NormalizeMatrix3D(Position); }
            
        }
        public List<AssetKeyParameter> KeyParameterList { get; set; }

        public List<AssetKeyParameter> NonKeyParameterList { get; set; }

        public FactoryAssetInstancePropertyModel InstanceProperties { get; set; }

        /// <summary>
        /// Fields are checked in a fixed order and the first difference returns false.
        /// InstanceName, NativeObject, ChildIDs and NonKeyParameterList take no part. Position,
        /// BoundingBox and Pivot must match exactly, with no tolerance.
        /// </summary>
        public bool EqualsByDeepComparison(FactoryAssetInstanceModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.EntityId != other.EntityId)
            {
                return false;
            }

            if (this.VariantID != other.VariantID)
            {
                return false;
            }

            // A null Recipe only matches a null Recipe.
            if ((this.Recipe == null) != (other.Recipe == null))
            {
                return false;
            }

            // Only these three fields identify a recipe; the null test above ensures other.Recipe
            // is set whenever this one is.
            if(this.Recipe != null && this.Recipe.AssetID != other.Recipe.AssetID)
            {
                return false;
            }

            if (this.Recipe != null && this.Recipe.Version != other.Recipe.Version)
            {
                return false;
            }

            if (this.Recipe != null && this.Recipe.FamilyName != other.Recipe.FamilyName)
            {
                return false;
            }

            if(this.LayerName != other.LayerName)
            {
                return false;
            }

            if (!this.Position.Equals(other.Position))
            {
                return false;
            }

            if (!this.BoundingBox.Equals(other.BoundingBox))
            {
                return false;
            }

            if (!this.Pivot.Equals(other.Pivot))
            {
                return false;
            }

            if (!this.EqualKeyParameterList(other))
            {
                return false;
            }

            // NPLS_Model follows the same rule as Recipe: both null, or both set and deep-equal.
            if (this.NPLS_Model != null)
            {
                if (other.NPLS_Model == null)
                {
                    return false;
                }

                if (!this.NPLS_Model.EqualsByDeepComparison(other.NPLS_Model))
                {
                    return false;
                }
            }
            else if (other.NPLS_Model != null)
            {
                return false;
            }

            // A null InstanceProperties only matches a null InstanceProperties.
            if (this.InstanceProperties == null || other.InstanceProperties == null ? this.InstanceProperties != other.InstanceProperties : !this.InstanceProperties.EqualsByDeepComparison(other.InstanceProperties))
            {
                return false;
            }

            return true;
        }

        private double ConvertToValue(string originalValue)
        {
            // Invariant culture with the Float style parses "1.5e-3" the same way on every
            // machine. A string that is not a number throws FormatException, and null throws as
            // well.
            return double.Parse(originalValue, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Matches key parameters by name regardless of order. The units type of this side's
        /// parameter decides whether values are compared as lengths, as angles or as plain strings.
        /// </summary>
        public bool EqualKeyParameterList(FactoryAssetInstanceModel other)
        {
            if (other == null)
            {
                return false;
            }

            // A null KeyParameterList only matches a null KeyParameterList.
            if (this.KeyParameterList == null || other.KeyParameterList == null)
            {
                return this.KeyParameterList == other.KeyParameterList;
            }

            // Different counts fail before any value is parsed.
            if (this.KeyParameterList.Count != other.KeyParameterList.Count)
            {
                return false;
            }

            Dictionary<string, AssetKeyParameter> otherParameters = new Dictionary<string, AssetKeyParameter>();

            // Build dictionary of parameters from the other list

            foreach (AssetKeyParameter key in other.KeyParameterList)
            {
                // Names in the other list must be unique; Dictionary.Add throws ArgumentException
                // on a repeated Name.
                otherParameters.Add(key.Name, key);
            }

            // See that everything of this list is contained in the other list.

            foreach (AssetKeyParameter key in this.KeyParameterList)
            {
                AssetKeyParameter otherKey = otherParameters.FirstOrDefault(p => p.Value.Name == key.Name).Value;

                if (otherKey == null)
                {
                    return false;
                }

                if (string.Compare(key.UnitsType, UNITSTYPE_LENGTH, StringComparison.Ordinal) == 0)
                {
                    // Lengths match within an absolute 1e-6: "10" and "10.0000004" differ by 4e-7
                    // and count as equal, while "10" and "10.00001" differ by 1e-5 and do not.
                    if (Math.Abs(ConvertToValue(key.Value) - ConvertToValue(otherKey.Value)) > LENGTH_TOLERANCE)
                    {
                        return false;
                    }
                }
                else if (string.Compare(key.UnitsType, UNITSTYPE_ANGLE, StringComparison.Ordinal) == 0)
                {
                    // Angles use the tighter 1e-10, so "0.5" and "0.5000001" differ by 1e-7 and
                    // fail.
                    if (Math.Abs(ConvertToValue(key.Value) - ConvertToValue(otherKey.Value)) > ANGLE_TOLERANCE)
                    {
                        return false;
                    }
                }
                else
                {
                    // Any other units type compares the Value strings exactly and then the Values
                    // lists. Those lists must be both null, or of equal length with the elements
                    // at each index equal.
                    if (key.Value != otherKey.Value)
                    {
                        return false;
                    }

                    if (key.Values == null && otherKey.Values != null)
                    {
                        return false;
                    }

                    if (key.Values != null && otherKey.Values == null)
                    {
                        return false;
                    }

                    if (key.Values != null)
                    {
                        if (key.Values.Count != otherKey.Values.Count)
                        {
                            return false;
                        }

                        for (int i = 0; i < key.Values.Count; i++)
                        {
                            if (key.Values[i] != otherKey.Values[i])
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            // Equality and hashing stay those of the base class; comparison by content goes
            // through EqualsByDeepComparison.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #region  IExpressionEvaluator

        public string Evaluate(string expression)
        {
            // Goes through EvaluationParameters, so the first evaluation builds the parameter
            // table.
            return ExpressionParseUtils.ParseExpression(expression, EvaluationParameters);
        }

        public void InitPropertiesEvaluator(IStringValueConverter unitConvertor)
        {
            // The converter is stored, but a table that is already built keeps its old strings
            // until ResetEvaluationParameters is called. Without InstanceProperties only the
            // converter is recorded.
            m_unitConvertor = unitConvertor;
            if (this.InstanceProperties != null)
            {
                this.InstanceProperties.SetEvaluator(this);
            }
        }

        private Dictionary<string, FactoryParameter> m_paramName2ValueDict;

        private IStringValueConverter m_unitConvertor;

        [XmlIgnore]
        public Dictionary<string, FactoryParameter> EvaluationParameters
        {
            get
            {
                // The table is built once and then returned as is. Changes to either parameter
                // list or to the converter show up only after ResetEvaluationParameters drops it.
                if (m_paramName2ValueDict != null)
                    return m_paramName2ValueDict;
                else
                    m_paramName2ValueDict = new Dictionary<string, FactoryParameter>();

                if (this.KeyParameterList != null && this.KeyParameterList.Count > 0)
                    foreach (var p in this.KeyParameterList)
                    {
                        // Without a converter the raw Expression text is used; with one, Value is
                        // formatted from its units type together with the native object. Key
                        // parameters keep their FactoryName.
                        FactoryParameter factoryParameter = new FactoryParameter()
                        {
                            FactoryName = p.FactoryName,
                            ParameterValue = (m_unitConvertor == null) ? p.Expression : m_unitConvertor.ValueAsString(this.NativeObject, p.Value, p.UnitsType, true, true),
                        };
                        m_paramName2ValueDict[p.Name] = factoryParameter;
                    }


                if (this.NonKeyParameterList != null && this.NonKeyParameterList.Count > 0)
                    foreach (var p in this.NonKeyParameterList)
                    {
                        FactoryParameter factoryParameter = new FactoryParameter()
                        {
                            FactoryName = string.Empty,
                            ParameterValue = (m_unitConvertor == null) ? p.Expression : m_unitConvertor.ValueAsString(this.NativeObject, p.Value, p.UnitsType, true, true),
                        };
                        // Non-key parameters are added after key ones and indexed by Name, so a
                        // non-key parameter with the same name replaces the key entry. Their
                        // FactoryName is always empty.
                        m_paramName2ValueDict[p.Name] = factoryParameter;
                    }

                return m_paramName2ValueDict;
            }
        }

        public void ResetEvaluationParameters()
        {
            if (this.m_paramName2ValueDict != null)
            {
                // Setting the field to null, not only clearing it, is what makes the next read of
                // EvaluationParameters rebuild the table.
                this.m_paramName2ValueDict.Clear();
                this.m_paramName2ValueDict = null;
            }
        }


        #endregion IExpressionEvaluator

        #region public const string
        public const string PARAMETERNAME = "ParameterName";
        public const string PARAMETERFACTORYNAME = "FactoryName";
        public const string PARAMETERVALUE = "ParameterValue";
        #endregion

        protected override bool DeepEqualToOther(FactoryEntity other)
        {
            // The as cast turns any other entity type into null, which EqualsByDeepComparison
            // rejects.
            return EqualsByDeepComparison(other as FactoryAssetInstanceModel);
        }
    }

    public class RecipeDefinition
    {
        public string AssetID { get; set; }
        public string Version { get; set; }
        public string FamilyName { get; set; }

        public RecipeDefinition()
        {

        }

        /// <summary>
        /// Copies the three strings; a null argument throws NullReferenceException.
        /// </summary>
        public RecipeDefinition(RecipeDefinition other)
        {
            AssetID = other.AssetID;
            Version = other.Version;
            FamilyName = other.FamilyName;
        }
    }
}
