/*
 * Exposes an EndProductCategoryProperty for binding, with the target quantity as a number and the
 * production rate unit as display text converted to and from its enum form; CollectPropertyItem
 * shows both under an end product category.
 */
using System.Globalization;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    public class ProductCharacteristicsViewModel : CharacteristicsViewModel
    {
        public ProductCharacteristicsViewModel()
        {
            // Needed because the base parameterless constructor leaves Data null.
            Data = new EndProductCategoryProperty(true);
        }

        public ProductCharacteristicsViewModel(EndProductCategoryProperty data) : base(data)
        {
        }

        public ProductCharacteristicsViewModel(ProductCharacteristicsViewModel other) : base(other)
        {
        }

        public override CharacteristicsViewModel Clone()
        {
            return new ProductCharacteristicsViewModel(this);
        }

        public EndProductCategoryProperty Property
        {
            // Returns null when Data holds another property type, which makes both accessors below
            // throw.
            get { return Data as EndProductCategoryProperty; }
        }

        public int TargetQuantities
        {
            get { return Property.TargetQuantities; }
            set
            {
                // No range check is made here; whatever int arrives, including zero or a negative
                // number, is stored and reported.
                Property.TargetQuantities = value;
                OnPropertyChanged("TargetQuantities");
            }
        }

        public string CurrentProductionRateUnit
        {
            get { return Property.ProductionRateUnit.ToDisplayString(); }
            set
            {
                // The string is stored as a time unit enum via GetTimeUnitEnum, and reading it
                // back goes through ToDisplayString.
                Property.ProductionRateUnit = value.GetTimeUnitEnum();
                OnPropertyChanged("CurrentProductionRateUnit");
            }
        }

        public override PropertyItem CollectPropertyItem()
        {
            return new PropertyItem
            {
                PropertyName = Properties.Resource.AssetProperties_Simulation_Category_EndProduct,
                Children =
                {
                    new PropertyItem {PropertyName = Properties.Resource.AssetPropertiesSimulationTargetQuantityColumn,PropertyValue = TargetQuantities.ToString(CultureInfo.CurrentCulture)},
                    new PropertyItem {PropertyName = Properties.Resource.AssetPropertiesSimulationProductionRateUnitColumn,PropertyValue = CurrentProductionRateUnit}
                }
            };
        }
    }
}
