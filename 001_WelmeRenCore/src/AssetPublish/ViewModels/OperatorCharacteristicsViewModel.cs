/*
 * Gives the operator category of an asset's simulation characteristics a view model over an
 * OperatorCategoryProperty, with copying through Clone and a preview heading through
 * CollectPropertyItem.
 */
using WelmeRen.Utils.Wpf.MvvmFoundation;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Properties;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    public class OperatorCharacteristicsViewModel : CharacteristicsViewModel
    {
        public OperatorCharacteristicsViewModel()
        {
            Data = new OperatorCategoryProperty(true);
        }

        public OperatorCharacteristicsViewModel(OperatorCategoryProperty data) : base(data)
        {
        }

        public OperatorCharacteristicsViewModel(OperatorCharacteristicsViewModel other) : base(other)
        {
        }

        public override CharacteristicsViewModel Clone()
        {
            return new OperatorCharacteristicsViewModel(this);
        }

        public OperatorCategoryProperty Property
        {
            // Null when Data is not an OperatorCategoryProperty.
            get { return this.Data as OperatorCategoryProperty; }
        }

        /// <summary>
        /// Returns only the category heading; unlike the processor view model, it adds no child
        /// rows.
        /// </summary>
        public override PropertyItem CollectPropertyItem()
        {
            PropertyItem operatorItem = new PropertyItem()
            {
                PropertyName = Resource.AssetProperties_Simulation_Category_Operator
            };

            return operatorItem;
        }

    }
}
