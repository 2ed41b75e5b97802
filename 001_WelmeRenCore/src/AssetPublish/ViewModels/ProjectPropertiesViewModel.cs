/*
 * Keeps one property view model for each ProjectProperty enum value, keyed by the value's name,
 * and copies values between them and a FactoryAssetInstancePropertyModel's project property group.
 * Load reads the group without asking for it to be created. It pads the group with empty entries
 * for any missing names, then copies each entry's value, DisplayInCAD flag and the property itself
 * into the matching view model. Save asks for the group to be created, clears it and writes back
 * only the view models whose value is not blank. The named accessors are shortcuts into the same
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Wpf.Controls;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
	public sealed class ProjectPropertiesViewModel : BasePropertiesViewModel
	{
		public ProjectPropertiesViewModel()
		{
			// EstimatedCost becomes a Number defaulting to "0", CreateDate a Date, and every other
			// value a String defaulting to empty text.
			foreach (ProjectProperty projectProperty in Enum.GetValues(typeof(ProjectProperty)))
			{
				PropertyDataType dataType = PropertyDataType.String;
				if (projectProperty == ProjectProperty.EstimatedCost)
					dataType = PropertyDataType.Number;
				if (projectProperty == ProjectProperty.CreateDate)
					dataType = PropertyDataType.Date;

				string defaultValue = projectProperty == ProjectProperty.EstimatedCost ? "0" : string.Empty;

				AddViewModel(projectProperty.ToString(), "Project", defaultValue, dataType);
			}
		}

		/// <summary>
		/// Each accessor indexes ViewModels with the enum name, which is the same string the
		/// constructor passes to AddViewModel for that value.
		/// </summary>
		public ExpandablePropertyControlPropertyViewModel FileSubtypeVM
		{
			get { return ViewModels[ProjectProperty.FileSubtype.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel PartNumberVM
		{
			get { return ViewModels[ProjectProperty.PartNumber.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel StockNumberVM
		{
			get { return ViewModels[ProjectProperty.StockNumber.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel DescriptionVM
		{
			get { return ViewModels[ProjectProperty.Description.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel RevisionNumberVM
		{
			get { return ViewModels[ProjectProperty.RevisionNumber.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel ProjectVM
		{
			get { return ViewModels[ProjectProperty.Project.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel DesignerVM
		{
			get { return ViewModels[ProjectProperty.Designer.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel AuthorityVM
		{
			get { return ViewModels[ProjectProperty.Authority.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel CostCenterVM
		{
			get { return ViewModels[ProjectProperty.CostCenter.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel EstimatedCostVM
		{
			get { return ViewModels[ProjectProperty.EstimatedCost.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel CreateDateVM
		{
			get { return ViewModels[ProjectProperty.CreateDate.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel VendorVM
		{
			get { return ViewModels[ProjectProperty.Vendor.ToString()]; }
		}

		public ExpandablePropertyControlPropertyViewModel WEBLinkVM
		{
			get { return ViewModels[ProjectProperty.WEBLink.ToString()]; }
		}

		public void Load(FactoryAssetInstancePropertyModel propertyModel)
		{
			// Load passes false and handles a null result, so a model without a project group
			// leaves every view model at its current value.
			var projectGroup = propertyModel.ProjectPropertiesGroup(false);
			if(projectGroup != null)
			{
				// Padding adds empty entries to the model's own group, so each view model,
				// including EstimatedCost, is then overwritten with empty text when its entry was
				// missing.
				FillMissingPropertyWithEmptyProperties(projectGroup);

				foreach(Property property in projectGroup.Properties)
				{
					ProjectProperty projectProperty;
					// Entries whose invariant name is not an enum name are skipped and left
					// untouched in the group.
					if(Enum.TryParse(property.InvariantName, out projectProperty))
					{
						ViewModels[projectProperty.ToString()].DataValue = property.Value;
						ViewModels[projectProperty.ToString()].DisplayInCAD = property.DisplayInCAD;
						ViewModels[projectProperty.ToString()].InnerProperties = new List<Property>() { property };
						// Cleared last so the values just loaded count as unedited.
						ViewModels[projectProperty.ToString()].UserChanged = false;
					}
				}
			}
		}

		public void Save(FactoryAssetInstancePropertyModel propertyModel)
		{
			var projectGroup = propertyModel.ProjectPropertiesGroup(true);
			// The group is rebuilt from scratch, so entries with names outside the enum and
			// entries left blank are dropped from the model.
			projectGroup.Properties.Clear();

			foreach(ProjectProperty property in Enum.GetValues(typeof(ProjectProperty)))
			{
				ExpandablePropertyControlPropertyViewModel viewModel = ViewModels[property.ToString()];

				// Whitespace-only values are treated as empty and produce no property.
				if(!string.IsNullOrWhiteSpace(viewModel.DataValue))
				{
					projectGroup.AddProperty(viewModel.ToCustomProperty().ConvertToProperty());
				}
			}
		}

		public void TryToFixCreateDate()
		{
			// The date is filled only when it equals the current culture's representation of an
			// empty date; any other value, valid or not, is kept.
			if(CreateDateVM.DataValue != Property.ConvertToCurrentCultureRepresentation(string.Empty, PropertyDataType.Date))
			{
				return;
			}

			// "d" yields the current culture's short date pattern for today's date.
			CreateDateVM.DataValue = DateTime.Now.ToString("d", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// For each enum value, scans the existing entries for a matching parsed name. When none
		/// matches, it appends a String-typed entry with empty value and display name.
		/// </summary>
		private static void FillMissingPropertyWithEmptyProperties(PropertyGroup projectGroup)
		{
			foreach(ProjectProperty key in Enum.GetValues(typeof(ProjectProperty)))
			{
				bool found = false;

				foreach(var kvp in projectGroup.Properties)
				{
					ProjectProperty projectProperty;
					if(Enum.TryParse(kvp.InvariantName, out projectProperty))
					{
						if(key == projectProperty)
						{
							found = true;
							break;
						}
					}
				}

				if(!found)
				{
					projectGroup.AddProperty(key.ToString(), string.Empty, string.Empty, PropertyDataType.String);
				}
			}
		}
	}
}
