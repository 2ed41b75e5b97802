/*
 * Keeps an asset instance's properties as a list of named PropertyGroup objects and reaches every
 * group through GetGroup's exact, case-sensitive match on InvariantName, which returns the first
 * hit. Create starts a model with an AssetTag group that already holds two empty String
 * properties. Fixed-name helpers build the Summary, Project, Descriptor, AssetTag, Process and
 * Custom groups on demand, and the read-only accessors turn a missing group or property into an
 * empty string. Groups can also be filled from CustomProperty collections, old dictionaries, or
 * another model through Merge, and SaveToString writes the model out as XML. Groups and properties
 * added through AddProperty(Property) or copy constructors carry no evaluator, so SetEvaluator
 * should run after loading or merging.
 */
using WelmeRen.Core.Data.AssetService.Objects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using static WelmeRen.Utils.SerializableUtil;

namespace WelmeRen.Core.Data.FactoryDataModel
{
    public class FactoryAssetInstancePropertyModel
    {
        #region Properties

        /// <summary>
        /// Null until the getter first runs; setting null is allowed because the getter replaces it
        /// with an empty list on the next read, so callers never see a null list.
        /// </summary>
        private List<PropertyGroup> m_instancePropertyGroups;
        public List<PropertyGroup> InstancePropertyGroups 
        { 
            get 
            {
                if (m_instancePropertyGroups == null)
                {
                    m_instancePropertyGroups = new List<PropertyGroup>();
                }

                return m_instancePropertyGroups;
            }

            set { m_instancePropertyGroups = value; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Only Create runs Initialize; an instance built with the private constructor starts with
        /// no groups at all, not even the AssetTag group.
        /// </summary>
        public static FactoryAssetInstancePropertyModel Create()
        {
            var instance = new FactoryAssetInstancePropertyModel();
            instance.Initialize();
            return instance;
        }

        private FactoryAssetInstancePropertyModel()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public FactoryAssetInstancePropertyModel(FactoryAssetInstancePropertyModel other)
        {
            // The new list is already empty. Each group is deep-copied without its evaluator, and
            // NativeObject and the model's Evaluator are not carried over. EnsureAssetTagGroup is
            // not called, so the copy has exactly the source's groups. A null other throws
            // NullReferenceException.
            InstancePropertyGroups.Clear();
            foreach (var group in other.InstancePropertyGroups)
            {
                InstancePropertyGroups.Add(new PropertyGroup(group));
            }
        }

        private void Initialize()
        {
            m_instancePropertyGroups = new List<PropertyGroup>();

            EnsureAssetTagGroup();
        }

        /// <summary>
        /// Acts only when the group is missing; if an AssetTag group exists without these
        /// properties, nothing is added. The new group keeps AddedPropertiesAreEditable true, so
        /// both properties get ValueEditable true even though PropertySetEditable is false.
        /// </summary>
        public void EnsureAssetTagGroup()
        {
            if (GetGroup(InstancePropertiesConstants.ASSETTAG_PROPERTY_GROUP_NAME) == null)
            {
                var propGroup = AssetTagPropertiesGroup(true);
                propGroup.AddProperty(InstancePropertiesConstants.ASSETTAG_PROPERTY_NAME, string.Empty, string.Empty, PropertyDataType.String);
                propGroup.AddProperty(InstancePropertiesConstants.ASSETTAGEXT_PROPERTY_NAME, string.Empty, string.Empty, PropertyDataType.String);
            }
        }

        #endregion

        /// <summary>
        /// Excluded from XML, so a model loaded by deserialization starts with NativeObject null.
        /// </summary>
        [XmlIgnore]
        public object NativeObject { get; set; }

        #region Compare

        /// <summary>
        /// Group order does not matter because each group is looked up by name in otherProperty.
        /// Group comparison covers only property names, Value, DataType, ValueEditable and
        /// DisplayInCAD; Category, ValueCollection and PropertySetEditable are ignored. A null
        /// otherProperty throws.
        /// </summary>
        public bool EqualsByDeepComparison(FactoryAssetInstancePropertyModel otherProperty)
        {
            if (this.InstancePropertyGroups.Count != otherProperty.InstancePropertyGroups.Count)
                return false;

            foreach (var group in this.InstancePropertyGroups)
            {
                var otherPropertyGroup = otherProperty.InstancePropertyGroups.FirstOrDefault(p => p.InvariantName == group.InvariantName);
                if (otherPropertyGroup == null) return false;
                if (!otherPropertyGroup.EqualsByDeepComparison(group)) return false;
            }
            return true;
        }

        /// <summary>
        /// Equals and GetHashCode keep reference identity; EqualsByDeepComparison is the content
        /// comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region Group

        public PropertyGroup GetGroup(string groupName)
        {
            return InstancePropertyGroups.FirstOrDefault(p => p.InvariantName == groupName);
        }

        /// <summary>
        /// Removes only the first group with this name and does nothing when none matches.
        /// </summary>
        public void DeleteGroup(string propertyGroupName)
        {
            var propertyGroup = GetGroup(propertyGroupName);
            if (propertyGroup == null)
            {
                return;
            }
            InstancePropertyGroups.Remove(propertyGroup);
        }

        public PropertyGroup GetOrCreateGroup(string groupName)
        {
            return GetOrCreateGroup(groupName, true);
        }

        /// <summary>
        /// An existing group is returned as is, even if its PropertySetEditable differs from the
        /// argument. A new group takes the model's current Evaluator and starts with an empty
        /// property collection.
        /// </summary>
        public PropertyGroup GetOrCreateGroup(string groupName, bool propertySetEditable)
        {
            var group = GetGroup(groupName);

            if (group == null)
            {
                group = new PropertyGroup();
                group.InvariantName = groupName;
                group.PropertySetEditable = propertySetEditable;
                group.Evaluator = Evaluator;
                group.Properties = new Collection<Property>();
                InstancePropertyGroups.Add(group);
            }

            return group;
        }

        #endregion

        #region Summary

        /// <summary>
        /// With create true, AddedPropertiesAreEditable is set to false on every call, including
        /// for an existing group, so properties added afterwards become read-only. The flag is not
        /// serialized, so a deserialized group reverts to true until this runs again. With create
        /// false the result can be null.
        /// </summary>
        public PropertyGroup ProjectPropertiesGroup(bool create)
        {
            if (create)
            {
                var group = GetOrCreateGroup(InstancePropertiesConstants.PROJECT_PROPERTY_GROUP_NAME, false);
                group.AddedPropertiesAreEditable = false;
                return group;
            }
            else
            {
                return GetGroup(InstancePropertiesConstants.PROJECT_PROPERTY_GROUP_NAME);
            }
        }

        public PropertyGroup SummaryPropertiesGroup(bool create)
        {
            if (create)
            {
                var group = GetOrCreateGroup(InstancePropertiesConstants.SUMMARY_PROPERTY_GROUP_NAME, false);
                group.AddedPropertiesAreEditable = false;
                return group;
            }
            else
            {
                return GetGroup(InstancePropertiesConstants.SUMMARY_PROPERTY_GROUP_NAME);
            }
        }
        #endregion

        #region Asset tag
        public PropertyGroup DescriptorPropertiesGroup(bool create)
        {
            if (create)
            {
                var group = GetOrCreateGroup(InstancePropertiesConstants.DESCRIPTOR_PROPERTY_GROUP_NAME, false);
                group.AddedPropertiesAreEditable = false;
                return group;
            }
            else
            {
                return GetGroup(InstancePropertiesConstants.DESCRIPTOR_PROPERTY_GROUP_NAME);
            }
        }

        /// <summary>
        /// Unlike the Project, Summary and Descriptor helpers, this one leaves
        /// AddedPropertiesAreEditable unchanged, so properties added here stay editable unless the
        /// flag was cleared elsewhere.
        /// </summary>
        public PropertyGroup AssetTagPropertiesGroup(bool create)
        {
            if (create)
            {
                return GetOrCreateGroup(InstancePropertiesConstants.ASSETTAG_PROPERTY_GROUP_NAME, false);
            }
            else
            {
                return GetGroup(InstancePropertiesConstants.ASSETTAG_PROPERTY_GROUP_NAME);
            }
        }

        public PropertyGroup ProcessPropertiesGroup(bool create)
        {
            if (create)
            {
                return GetOrCreateGroup(InstancePropertiesConstants.PROCESS_GROUP_NAME, false);
            }
            else
            {
                return GetGroup(InstancePropertiesConstants.PROCESS_GROUP_NAME);
            }
        }

        /// <summary>
        /// Null when either the group or the property is missing. The string accessors below turn
        /// only that case into an empty string; a present property whose Value is null still yields
        /// null.
        /// </summary>
        public Property AssetTagProperty
        {
            get
            {
                var group = AssetTagPropertiesGroup(false);
                if (group != null)
                {
                    return group.GetProperty(InstancePropertiesConstants.ASSETTAG_PROPERTY_NAME);
                }
                return null;
            }
        }

        public string AssetTag
        {
            get
            {
                var assetTagProperty = AssetTagProperty;
                return assetTagProperty == null ? string.Empty : assetTagProperty.Value;
            }
        }

        /// <summary>
        /// ExpressionResult passes the stored text through the Evaluator only for String-typed
        /// properties that have an Evaluator; otherwise it returns the raw value.
        /// </summary>
        public string AssetTagResult
        {
            get
            {
                var assetTagProperty = AssetTagProperty;
                return assetTagProperty == null ? string.Empty : assetTagProperty.ExpressionResult;
            }
        }

        public Property AssetTagExtProperty
        {
            get
            {
                var group = AssetTagPropertiesGroup(false);
                if (group != null)
                {
                    return group.GetProperty(InstancePropertiesConstants.ASSETTAGEXT_PROPERTY_NAME);
                }
                return null;
            }
        }

        public string AssetTagExt
        {
            get
            {
                var assetTagExtProperty = AssetTagExtProperty;
                return assetTagExtProperty == null ? string.Empty : assetTagExtProperty.Value;
            }
        }

        public string AssetTagExtResult
        {
            get
            {
                var assetTagExtProperty = AssetTagExtProperty;
                return assetTagExtProperty == null ? string.Empty : assetTagExtProperty.ExpressionResult;
            }
        }

        public Property DescriptorProperty
        {
            get
            {
                var group = DescriptorPropertiesGroup(false);
                if (group != null)
                {
                    return group.GetProperty(InstancePropertiesConstants.DESCRIPTOR_PROPERTY_NAME);
                }
                return null;
            }
        }

        public string Descriptor
        {
            get
            {
                var descriptorProperty = DescriptorProperty;
                return descriptorProperty == null ? string.Empty : descriptorProperty.Value;
            }
        }

        public string DescriptorResult
        {
            get
            {
                var descriptorProperty = DescriptorProperty;
                return descriptorProperty == null ? string.Empty : descriptorProperty.ExpressionResult;
            }
        }

        public Property DescriptorExtProperty
        {
            get
            {
                var group = DescriptorPropertiesGroup(false);
                if (group != null)
                {
                    return group.GetProperty(InstancePropertiesConstants.DESCRIPTOREXT_PROPERTY_NAME);
                }
                return null;
            }
        }

        public string DescriptorExt
        {
            get
            {
                var descriptorExtProperty = DescriptorExtProperty;
                return descriptorExtProperty == null ? string.Empty : descriptorExtProperty.Value;
            }
        }

        public string DescriptorExtResult
        {
            get
            {
                var descriptorExtProperty = DescriptorExtProperty;
                return descriptorExtProperty == null ? string.Empty : descriptorExtProperty.ExpressionResult;
            }
        }

        /// <summary>
        /// Each descriptor property that is present and whose value is not an expression, as
        /// decided by ExpressionParseUtils.IsExpression, is overwritten with its fixed constant
        /// value. Values that are already expressions are kept. No group or property is created
        /// when absent.
        /// </summary>
        public void ReplaceDescriptorData()
        {
            var descriptorGroup = GetGroup(InstancePropertiesConstants.DESCRIPTOR_PROPERTY_GROUP_NAME);
            if (descriptorGroup != null)
            {
                var descriptor = descriptorGroup.GetProperty(InstancePropertiesConstants.DESCRIPTOR_PROPERTY_NAME);
                if (descriptor != null && !Utils.Misc.ExpressionParseUtils.IsExpression(descriptor.Value))
                {
                    descriptor.Value = InstancePropertiesConstants.DESCRIPTOR_PROPERTY_VALUE;
                }

                var descriptorExt = descriptorGroup.GetProperty(InstancePropertiesConstants.DESCRIPTOREXT_PROPERTY_NAME);
                if (descriptorExt != null && !Utils.Misc.ExpressionParseUtils.IsExpression(descriptorExt.Value))
                {
                    descriptorExt.Value = InstancePropertiesConstants.DESCRIPTOREXT_PROPERTY_VALUE;
                }
            }
        }
        #endregion

        #region Custom property

        /// <summary>
        /// The only fixed-name helper that creates its group with PropertySetEditable true.
        /// </summary>
        public PropertyGroup CustomPropertiesGroup(bool create)
        {
            if (create)
            {
                return GetOrCreateGroup(InstancePropertiesConstants.CUSTOM_PROPERTY_GROUP_NAME, true);
            }
            else
            {
                return GetGroup(InstancePropertiesConstants.CUSTOM_PROPERTY_GROUP_NAME);
            }
        }
        #endregion

        #region load
        /// <summary>
        /// Passing true lets the incoming collection replace every property in the group, read-only
        /// ones included.
        /// </summary>
        public void CopyAllPropertiesFrom(Collection<CustomProperty> customProperties, string provideGroupName)
        {
            CopyPropertiesFrom(customProperties, provideGroupName, true);
        }

        /// <summary>
        /// Passing false keeps the group's existing read-only properties over incoming ones with
        /// the same name.
        /// </summary>
        public void CopyEditablePropertiesFrom(Collection<CustomProperty> customProperties, string provideGroupName)
        {
            CopyPropertiesFrom(customProperties, provideGroupName, false);
        }

        /// <summary>
        /// A group created here gets no Evaluator and keeps AddedPropertiesAreEditable true.
        /// Read-only properties are captured before Clear, and every converted property has its
        /// ValueEditable reset by the group's AddProperty. In keep mode, each captured property
        /// replaces the first incoming one whose name matches while ignoring case and is appended
        /// at the end. For example, read-only "Cost" with incoming "cost" and "Color" gives Color
        /// then the old Cost. Re-adding the captured property also resets its ValueEditable to the
        /// group's flag.
        /// </summary>
        void CopyPropertiesFrom(Collection<CustomProperty> customProperties, string provideGroupName, bool overrideExistingReadOnlyProperties)
        {
            if (customProperties == null || string.IsNullOrEmpty(provideGroupName)) return;

            var group = InstancePropertyGroups.FirstOrDefault(p => p.InvariantName == provideGroupName);
            if (group == null)
            {
                group = new PropertyGroup();
                group.InvariantName = provideGroupName;
                group.PropertySetEditable = true;
                InstancePropertyGroups.Add(group);
            }

            var readOnlyProperties = group.Properties.Where(p => !p.ValueEditable).ToList();

            group.Properties.Clear();
            foreach (var customProperty in customProperties)
            {
                var property = customProperty.ConvertToProperty();
                group.AddProperty(property);
            }

            if (!overrideExistingReadOnlyProperties)
            {
                foreach (var prop in readOnlyProperties)
                {
                    var existingProp = group.Properties.FirstOrDefault(pr => string.Compare(pr.InvariantName, prop.InvariantName, true) == 0);
                    if (existingProp != null)
                    {
                        group.Properties.Remove(existingProp);
                    }

                    group.AddProperty(prop);
                }
            }

            // An empty result removes the group. For example, an empty collection in replace-all
            // mode deletes the whole group.
            if (group.Properties.Count == 0)
                InstancePropertyGroups.Remove(group);
        }

        #endregion

        #region Save

        /// <summary>
        /// Serializes the whole model through SerializableUtil with an XML declaration and
        /// indentation. Members marked XmlIgnore, such as NativeObject, are not written.
        /// </summary>
        public string SaveToString()
        {
            return SerializeToString(this, XmlSettings.XmlDeclaration | XmlSettings.Indent);
        }

        #endregion

        #region Get/Set properties

        /// <summary>
        /// Exact, case-sensitive match on both names; null when either the group or the property is
        /// missing.
        /// </summary>
        public Property GetPropertyByName(string groupName, string propName)
        {
            var group = InstancePropertyGroups.FirstOrDefault(p => p.InvariantName == groupName);
            if (group == null) return null;
            return group.Properties.FirstOrDefault(p => p.InvariantName == propName);
        }

        /// <summary>
        /// Groups are searched in list order, so when several groups share a property name the
        /// earliest group wins.
        /// </summary>
        public Property GetPropertyByName(string propName)
        {
            foreach (var group in this.InstancePropertyGroups)
            {
                var prop = group.Properties.FirstOrDefault(p => p.InvariantName == propName);
                if (prop != null) return prop;
            }
            return null;
        }

        /// <summary>
        /// Converts the input to its invariant form for the property's DataType before storing it.
        /// With a current culture of de-DE, "1,5" on a Number becomes "1.5"; "Yes" on a Boolean
        /// becomes "1". It still returns true when conversion fails and stores null. A null value
        /// on a Boolean or Enums property throws.
        /// </summary>
        public bool SetPropertyValue(string propName, string propValue)
        {
            var prop = GetPropertyByName(propName);
            if (prop == null) return false;

            prop.Value = Property.ConvertToInvariantCultureRepresentation(propValue, prop.DataType);
            return true;
        }

        #endregion Get/Set properties

        #region Merge

        /// <summary>
        /// Only add non-existing properties or groups, won't override existing values
        /// </summary>
        /// <param name="modelToMerge"></param>
        public void Merge(FactoryAssetInstancePropertyModel modelToMerge)
        {
            // Existing properties are not always kept: MergeSingleGroup overwrites an existing
            // property with CopyFrom whenever the two differ by deep comparison.
            if (modelToMerge == null)
                return;

            foreach (var otherGroup in modelToMerge.InstancePropertyGroups)
            {
                this.MergeSingleGroup(otherGroup);
            }
        }

        /// <summary>
        /// A missing group is added as a deep copy without an evaluator. An equal group is left
        /// alone; otherwise missing properties are added as copies, with ValueEditable set by this
        /// group's flag, and differing ones are overwritten. Properties found only here are kept,
        /// and PropertySetEditable is not touched. For example, here Custom {A=1} merged with
        /// Custom {A=2, B=3} becomes {A=2, B=3}.
        /// </summary>
        public void MergeSingleGroup(PropertyGroup groupToMerge)
        {
            if (groupToMerge == null) return;

            var group = InstancePropertyGroups.FirstOrDefault(g => g.InvariantName == groupToMerge.InvariantName);
            if (group == null)
            {
                InstancePropertyGroups.Add(new PropertyGroup(groupToMerge));
                return;
            }

            //do merge inside the group only if the inner properties are different
            if (!groupToMerge.EqualsByDeepComparison(group))
            {
                foreach (var propertyToMerge in groupToMerge.Properties)
                {
                    var prop = group.Properties.FirstOrDefault(p => p.InvariantName == propertyToMerge.InvariantName);
                    if (prop == null)
                        group.AddProperty(new Property(propertyToMerge));
                    else
                    {
                        if (!prop.EqualsByDeepComparison(propertyToMerge))
                            prop.CopyFrom(propertyToMerge);
                    }
                }
            }
        }
        #endregion

        #region old facilities
        /// <summary>
        /// A null dictionary is ignored. Keys are tested case-sensitively against the names of
        /// SummaryProperty first, then ProjectProperty; keys in neither are dropped. A group is
        /// created only for its first matching key, and a matching name already in the group is
        /// updated in place as a read-only String property.
        /// </summary>
        public void LoadOldDefinitionPropertiesFrom(Dictionary<string, string> oldDefinitionProperties)
        {
            if (oldDefinitionProperties != null)
            {
                foreach (var oldPropertyPair in oldDefinitionProperties)
                {
                    // skip properties without values, so we do not override existed properties
                    if (string.IsNullOrWhiteSpace(oldPropertyPair.Value)) continue;

                    if (Enum.IsDefined(typeof(SummaryProperty), oldPropertyPair.Key))
                        SummaryPropertiesGroup(true).AddProperty(oldPropertyPair.Key, oldPropertyPair.Value, string.Empty, PropertyDataType.String);
                    else if (Enum.IsDefined(typeof(ProjectProperty), oldPropertyPair.Key))
                        ProjectPropertiesGroup(true).AddProperty(oldPropertyPair.Key, oldPropertyPair.Value, string.Empty, PropertyDataType.String);
                }
            }
        }

        /// <summary>
        /// Returns without creating the group when both values are blank. Otherwise the read-only
        /// Descriptor group is created, and only the non-blank values are written, with their
        /// display flags stored in DisplayInCAD. A blank value leaves any existing property of that
        /// name unchanged.
        /// </summary>
        public void SetAssetDescriptorData(string descriptor, bool displayDescriptor, string descriptorExt, bool displayDescriptorExt)
        {
            if (string.IsNullOrWhiteSpace(descriptor) && string.IsNullOrWhiteSpace(descriptorExt))
                return;

            var descriptorPg = DescriptorPropertiesGroup(true);
            if (!string.IsNullOrWhiteSpace(descriptor))
                descriptorPg.AddProperty(InstancePropertiesConstants.DESCRIPTOR_PROPERTY_NAME, descriptor, string.Empty, PropertyDataType.String, displayDescriptor);
            if (!string.IsNullOrWhiteSpace(descriptorExt))
                descriptorPg.AddProperty(InstancePropertiesConstants.DESCRIPTOREXT_PROPERTY_NAME, descriptorExt, string.Empty, PropertyDataType.String, displayDescriptorExt);
        }
        #endregion

        #region Evaluator

        /// <summary>
        /// Not serialized and settable only through SetEvaluator; GetOrCreateGroup gives it to each
        /// group it creates.
        /// </summary>
        [XmlIgnore]
        private IExpressionEvaluator Evaluator { get; set; }

        /// <summary>
        /// Pushes the evaluator to every current group but only to String-typed properties, the
        /// only type whose ExpressionResult uses it. Passing null clears them. Properties added
        /// later through AddProperty(Property), as CopyPropertiesFrom and MergeSingleGroup do, get
        /// no evaluator, so call this again after such loads.
        /// </summary>
        public void SetEvaluator(IExpressionEvaluator evaluator)
        {
            this.Evaluator = evaluator;

            if (this.InstancePropertyGroups != null && this.InstancePropertyGroups.Count > 0)
            {
                foreach (var group in this.InstancePropertyGroups)
                {
                    group.Evaluator = evaluator;
                    if (group.Properties != null && group.Properties.Count > 0)
                    {
                        foreach (var property in group.Properties)
                        {
                            if (property.DataType == PropertyDataType.String)
                            {
                                property.Evaluator = evaluator;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
