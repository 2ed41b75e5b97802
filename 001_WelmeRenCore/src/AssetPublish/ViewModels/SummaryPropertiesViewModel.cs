/*
 * Keeps one editable view model per SummaryProperty enum member, keyed by the member's name, and
 * moves values between them and the summary property group of a FactoryAssetInstancePropertyModel.
 * Load first pads the group with empty entries for any member it lacks, then copies each
 * recognized property into its view model. Save rebuilds the group from the view models in enum
 * declaration order. The constructor registers an entry for every member, so the typed accessors,
 * Load and Save can index ViewModels by name without checking.
 */
using System;
using System.Collections.Generic;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Wpf.Controls;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    /// <summary>
    /// View Model for SummaryProperties panel in PropertiesView
    /// </summary>
    public sealed class SummaryPropertiesViewModel : BasePropertiesViewModel
    {
        /// <summary>
        /// Initialize a new instance of SummaryPropertiesViewModel class
        /// </summary>
        public SummaryPropertiesViewModel()
        {
            // Enum.GetValues returns members in ascending value order, which fixes the order in
            // which view models are registered.
            foreach (SummaryProperty p in Enum.GetValues(typeof(SummaryProperty)))
            {
                AddViewModel(p.ToString(), "Summary", string.Empty);
            }
        }

        /// <summary>
        /// Title ViewModel
        /// </summary>
        public ExpandablePropertyControlPropertyViewModel TitleVM
        {
            get { return ViewModels[SummaryProperty.Title.ToString()]; }
        }

        /// <summary>
        /// Company ViewModel
        /// </summary>
        public ExpandablePropertyControlPropertyViewModel CompanyVM
        {
            get { return ViewModels[SummaryProperty.Company.ToString()]; }
        }

        /// <summary>
        /// Category ViewModel
        /// </summary>
        public ExpandablePropertyControlPropertyViewModel CategoryVM
        {
            get { return ViewModels[SummaryProperty.Category.ToString()]; }
        }

        /// <summary>
        /// Comments ViewModel
        /// </summary>
        public ExpandablePropertyControlPropertyViewModel CommentsVM
        {
            get { return ViewModels[SummaryProperty.Comments.ToString()]; }
        }

        /// <summary>
        /// Author ViewModel
        /// </summary>
        public ExpandablePropertyControlPropertyViewModel AuthorVM
        {
            get { return ViewModels[SummaryProperty.Author.ToString()]; }
        }

        /// <summary>
        /// Keywords ViewModel
        /// </summary>
        public ExpandablePropertyControlPropertyViewModel KeywordsVM
        {
            get { return ViewModels[SummaryProperty.Keywords.ToString()]; }
        }

        /// <summary>
        /// Subject ViewModel
        /// </summary>
        public ExpandablePropertyControlPropertyViewModel SubjectVM
        {
            get { return ViewModels[SummaryProperty.Subject.ToString()]; }
        }

        /// <summary>
        /// Manager ViewModel
        /// </summary>
        public ExpandablePropertyControlPropertyViewModel ManagerVM
        {
            get { return ViewModels[SummaryProperty.Manager.ToString()]; }
        }

        public void Load(FactoryAssetInstancePropertyModel propertyModel)
        {
            // When no summary group is returned, the view models keep their current values.
            var summaryGroup = propertyModel.SummaryPropertiesGroup(false);
            if (summaryGroup == null)
            {
                return;
            }

            // This mutates the loaded model's group: any summary name it lacks is added with an
            // empty value.
            FillMissingPropertyWithEmptyProperties(summaryGroup);

            foreach (Property property in summaryGroup.Properties)
            {
                SummaryProperty eSummaryProp;
                // Enum.TryParse matches member names case-sensitively here, so properties whose
                // invariant name is not a member name are skipped; if two properties share a name,
                // the later one wins.
                if (Enum.TryParse(property.InvariantName, out eSummaryProp))
                {
                    ViewModels[eSummaryProp.ToString()].DataValue = property.Value;
                    ViewModels[eSummaryProp.ToString()].DisplayInCAD = property.DisplayInCAD;
                    ViewModels[eSummaryProp.ToString()].InnerProperties = new List<Property> { property };
                    // UserChanged is reset because these values come from the model rather than
                    // from the user.
                    ViewModels[eSummaryProp.ToString()].UserChanged = false;
                }
            }
        }

        public void Save(FactoryAssetInstancePropertyModel propertyModel)
        {
            // The Clear below drops every property in the group, including any whose name is not a
            // summary member, before the members are re-added.
            var summaryGroup = propertyModel.SummaryPropertiesGroup(true);

            // Clear all summary properties first
            summaryGroup.Properties.Clear();

            // Use same order as SummaryProperties when saving
            foreach (SummaryProperty eSummaryProp in Enum.GetValues(typeof(SummaryProperty)))
            {
                var vm = ViewModels[eSummaryProp.ToString()];
                // Blank or whitespace-only values are not saved: with Title "Plant A" and Company
                // " ", only Title is written.
                if (string.IsNullOrWhiteSpace(vm.DataValue))
                {
                    continue;
                }
                summaryGroup.AddProperty(vm.ToCustomProperty().ConvertToProperty());
            }
        }

        private static void FillMissingPropertyWithEmptyProperties(PropertyGroup summaryGroup)
        {
            // Actually Summary group contains all 8 summary properties, but sometime
            // the file might contains less than 8 such properties. So fill in the missing ones
            // with empty properties
            foreach (SummaryProperty eSummaryProp in Enum.GetValues(typeof(SummaryProperty)))
            {
                bool found = false;
                // Linear scan of the group for a property whose invariant name parses to the
                // current member; entries added for earlier members are scanned too.
                foreach (Property property in summaryGroup.Properties)
                {
                    SummaryProperty eOtherProp;
                    if (Enum.TryParse(property.InvariantName, out eOtherProp) && eSummaryProp == eOtherProp)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // The entry is added with two empty strings and the String data type, so a
                    // group holding only Title and Author gains one such entry for each other
                    // member.
                    summaryGroup.AddProperty(eSummaryProp.ToString(), String.Empty, String.Empty, PropertyDataType.String);
                }
            }
        }
    }
}
