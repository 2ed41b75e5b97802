/*
 * Turns the properties of one vault view node into grouped categories for an expandable property
 * palette. The constructor stores the node and calls UpdateProperties. UpdateProperties rebuilds
 * the palette's PropertyCategories from BuildPropertyCategoryViewModel and then runs the base
 * class's initialisation. Building sorts the node's properties and files each under a category
 * matched by display name. Ordinary categories are ordered alphabetically, and five resource-named
 * categories are appended at the end in a fixed order. GetPropertiesFromContext lets the base
 * class look up the underlying Property for a group and name, trying the asset instance before the
 * asset family.
 */
namespace WelmeRen.VaultExplorer.Addin.ViewModel {
    using WelmeRen.Core.Data.FactoryDataModel;
    using WelmeRen.Core.Wpf.Controls;
    using WelmeRen.VaultExplorer.Addin.FactoryDataBrowser;
    using System.Collections.Generic;
    using System.Linq;

    public class VaultPropertyPaletteViewModel : ExpandablePropertyControlViewModel {
        // Vault data structure - view node
        private ViewNode _viewNode = null;

        /// <summary>
        /// The palette is filled as soon as the object exists, and UpdateProperties can be called
        /// again later to rebuild it from the same node.
        /// </summary>
        public VaultPropertyPaletteViewModel(ViewNode viewNode) {
            this._viewNode = viewNode;

            // Update properties view
            UpdateProperties();
        }

        private List<ExpandablePropertyControlCategoryViewModel> BuildPropertyCategoryViewModel() {
            List<ExpandablePropertyControlCategoryViewModel> propertyCategories = new List<ExpandablePropertyControlCategoryViewModel>();

            // ViewNode.Properties builds a new list on each read, so it is read once and that copy is
            // sorted with NodeProperty's default comparison. Properties appear within each category in this order.
            List<NodeProperty> properties = this._viewNode.Properties;
            properties.Sort();              // Display it in default sort order.

            // propertyCategory_Unknown holds the category the previous property went into. The
            // other five hold the special categories, which are kept out of propertyCategories
            // until the final append.
            ExpandablePropertyControlCategoryViewModel propertyCategory_Description = null;
            ExpandablePropertyControlCategoryViewModel propertyCategory_Project = null;
            ExpandablePropertyControlCategoryViewModel propertyCategory_Summary = null;
            ExpandablePropertyControlCategoryViewModel propertyCategory_KeyParameter = null;
            ExpandablePropertyControlCategoryViewModel propertyCategory_AssetTag = null;
            ExpandablePropertyControlCategoryViewModel propertyCategory_Unknown = null;

            // Displayed category name.
            foreach (NodeProperty property in properties) {
                // The lookups only run when the category differs from the previous property's, so
                // a run of properties in one category reuses the current view model. Matching is
                // by display name with ordinal, case-sensitive Equals.
                if ((propertyCategory_Unknown == null) || (propertyCategory_Unknown.CategoryName != property.Category.CategoryDisplayName)) {
                    // A category seen earlier but not just before is found again here, first among
                    // the ordinary categories and then among the special slots, which may still be
                    // null. This way all properties of one category share one view model. For
                    // example, categories Size, Color, Size yield two categories, with Size
                    // holding both of its properties.
                    ExpandablePropertyControlCategoryViewModel foundCategory = propertyCategories.Find(
                        (ExpandablePropertyControlCategoryViewModel cat) => {
                            return cat.CategoryName.Equals(property.Category.CategoryDisplayName);
                        }
                    ) ?? new[] { propertyCategory_KeyParameter, propertyCategory_Project, propertyCategory_Summary, propertyCategory_Description, propertyCategory_AssetTag }.FirstOrDefault(
                        (ExpandablePropertyControlCategoryViewModel cat) => (cat != null) && cat.CategoryName.Equals(property.Category.CategoryDisplayName)
                    );

                    if (foundCategory != null) {
                        propertyCategory_Unknown = foundCategory;
                    } else {
                        // A new category goes into the special slot whose resource name it equals.
                        // If it matches none of the five, it is added to the ordinary list.
                        propertyCategory_Unknown = new ExpandablePropertyControlCategoryViewModel { CategoryName = property.Category.CategoryDisplayName };

                        // Add to different Group.
                        if (propertyCategory_Unknown.CategoryName.Equals(WelmeRen.VaultExplorer.Addin.Properties.Resource.PropertyGrid_KeyParameter_Name)) {
                            propertyCategory_KeyParameter = propertyCategory_Unknown;
                        } else if (propertyCategory_Unknown.CategoryName.Equals(WelmeRen.VaultExplorer.Addin.Properties.Resource.PropertyGrid_Project_Name)) {
                            propertyCategory_Project = propertyCategory_Unknown;
                        } else if (propertyCategory_Unknown.CategoryName.Equals(WelmeRen.VaultExplorer.Addin.Properties.Resource.PropertyGrid_Summary_Name)) {
                            propertyCategory_Summary = propertyCategory_Unknown;
                        } else if (propertyCategory_Unknown.CategoryName.Equals(WelmeRen.VaultExplorer.Addin.Properties.Resource.PropertyGrid_Desriptor_Name)) {
                            propertyCategory_Description = propertyCategory_Unknown;
                        } else if (propertyCategory_Unknown.CategoryName.Equals(WelmeRen.VaultExplorer.Addin.Properties.Resource.PropertyGrid_AssetTag_Name)) {
                            propertyCategory_AssetTag = propertyCategory_Unknown;
                        } else {
                            propertyCategories.Add(propertyCategory_Unknown);
                        }
                    }
                }

                // Every property is presented as an editable string, whatever its value, with the
                // category's internal name as the group and its display name as the category.
                ExpandablePropertyControlPropertyViewModel propertyEditor = new ExpandablePropertyControlPropertyViewModel(
                                                                                    name: property.PropertyName,
                                                                                    displayName: property.PropertyDisplayName,
                                                                                    groupName: property.Category.CategoryName,
                                                                                    categoryName: property.Category.CategoryDisplayName,
                                                                                    value: property.PropertyValue,
                                                                                    dataType: PropertyDataType.String,
                                                                                    valueEditable: true,
                                                                                    valueCollection: null
                                                                                ) {
                    DisplayInCADSupported = false
                };
                // An empty tooltip is stored as null rather than as an empty string.
                propertyEditor.ToolTips = string.IsNullOrEmpty(property.FactoryTooltips) ? null : property.FactoryTooltips;
                propertyCategory_Unknown.Properties.Add(propertyEditor);
            }

            // OrderBy sorts the ordinary categories by name with the default culture-aware string
            // comparison and returns a new list, leaving propertyCategories as built.
            List<ExpandablePropertyControlCategoryViewModel> tempCategories = propertyCategories.OrderBy(
                (ExpandablePropertyControlCategoryViewModel cat) => { return cat.CategoryName; }
            ).ToList();          // Display in standard order.

            // Set the specific categories to the last place.
            if (propertyCategory_KeyParameter != null) {
                // The special categories follow in this fixed order: key parameter, summary,
                // project, descriptor, asset tag. Each is appended only if some property used it.
                // For example, categories Size, the key-parameter name and Color end up as Color,
                // Size, then the key-parameter category.
                tempCategories.Add(propertyCategory_KeyParameter);
            }
            if (propertyCategory_Summary != null) {
                tempCategories.Add(propertyCategory_Summary);
            }
            if (propertyCategory_Project != null) {
                tempCategories.Add(propertyCategory_Project);
            }
            if (propertyCategory_Description != null) {
                tempCategories.Add(propertyCategory_Description);
            }
            if (propertyCategory_AssetTag != null) {
                tempCategories.Add(propertyCategory_AssetTag);
            }

            return tempCategories;
        }

        public void UpdateProperties() {
            // The same collection object is cleared and refilled rather than replaced, so anything
            // bound to PropertyCategories keeps seeing it.
            this.PropertyCategories.Clear();
            List<ExpandablePropertyControlCategoryViewModel> categories = this.BuildPropertyCategoryViewModel();
            if (categories != null) {
                for (int i = 0; i < categories.Count; i++) {
                    ExpandablePropertyControlCategoryViewModel viewModel = categories[i];
                    this.PropertyCategories.Insert(i, viewModel);
                }
            }

            // Both initialisation calls come after the loop, so they see the complete set of
            // categories.
            this.InitCategoryParentViewModel();
            this.InitPropertyViewModels();
        }

        /// <summary>
        /// Returns at most one Property: the match from the asset instance's properties if there is
        /// one, otherwise the match from the asset family's. An empty list means there is no node
        /// or no match.
        /// </summary>
        protected override IEnumerable<Property> GetPropertiesFromContext(string propertyGroup, string propertyName) {
            List<Property> properties = new List<Property>();

            if (null == this._viewNode) {
                return properties;
            }

            Property property = null;
            if ((property == null) && (this._viewNode.AssetInstance != null) && (this._viewNode.AssetInstance.InstanceProperties != null)) {
                property = this._viewNode.AssetInstance.InstanceProperties.GetPropertyByName(propertyGroup, propertyName);
            }

            // The family is consulted only when the instance has no such property, or has no
            // instance properties at all.
            if ((property == null) && (this._viewNode.AssetFamily != null) && (this._viewNode.AssetFamily.InstanceProperties != null)) {
                property = this._viewNode.AssetFamily.InstanceProperties.GetPropertyByName(propertyGroup, propertyName);
            }

            if (property != null) {
                properties.Add(property);
            }

            return properties;
        }
    }
}
