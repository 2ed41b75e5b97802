/*
 * Provides the fallback characteristics view model around an UndefinedCategoryProperty, whose only
 * displayed value is the default name from the base class.
 */
using WelmeRen.Core.AssetService.Objects;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    public class UndefinedCharacteristicsViewModel : CharacteristicsViewModel
    {
        public UndefinedCharacteristicsViewModel()
        {
            // There is no constructor taking an existing property, so instances come either from
            // here with a new UndefinedCategoryProperty or from copying another view model.
            Data = new UndefinedCategoryProperty();
        } 

        public UndefinedCharacteristicsViewModel(UndefinedCharacteristicsViewModel other) : base(other)
        {
        }

        public override PropertyItem CollectPropertyItem()
        {
            return new PropertyItem
            {
                PropertyName = Properties.Resource.AssetProperties_Simulation_Category_Undefined,
                Children =
                {
                    new PropertyItem {PropertyName = Properties.Resource.AssetPropertiesSimulationDefaultNameColumn,PropertyValue = DefaultName}
                }
            };
        }

        public override CharacteristicsViewModel Clone()
        {
            return new UndefinedCharacteristicsViewModel(this);
        }
    }
}
