/*
 * Presents a ConnectionCategoryProperty for editing, with load and unload times each split into a
 * numeric value and a unit string. Each unit is converted between its enum form and display text
 * on every read and write. The Expression properties join the two parts into one string, and
 * CollectPropertyItem lists the default name and both expressions under a connector category.
 */
using System.Globalization;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    public class ConnectorCharacteristicsViewModel : CharacteristicsViewModel
    {
        public ConnectorCharacteristicsViewModel()
        {
            // Gives a new connector its own property object, since the base parameterless
            // constructor leaves Data unset.
            Data = new ConnectionCategoryProperty(true);
        }

        public ConnectorCharacteristicsViewModel(ConnectionCategoryProperty data) : base(data)
        {
        }

        public ConnectorCharacteristicsViewModel(ConnectorCharacteristicsViewModel other) : base(other)
        {
        }

        public override CharacteristicsViewModel Clone()
        {
            return new ConnectorCharacteristicsViewModel(this);
        }

        public ConnectionCategoryProperty Property
        {
            // Null when Data is not a ConnectionCategoryProperty, in which case the accessors
            // below throw.
            get { return Data as ConnectionCategoryProperty; }
        }

        public double LoadTime
        {
            get { return Property.LoadTime.Value; }
            set
            {
                Property.LoadTime.Value = value;
                OnPropertyChanged("LoadTime");
            }
        }

        public string LoadTimeUnit
        {
            get { return Property.LoadTime.Unit.ToDisplayString(); }
            set
            {
                // The incoming text is parsed with GetTimeUnitEnum and only the enum is stored;
                // the getter rebuilds text with ToDisplayString, so the bound string may come back
                // in that form rather than as typed.
                Property.LoadTime.Unit = value.GetTimeUnitEnum();
                OnPropertyChanged("LoadTimeUnit");
            }
        }

        public double UnloadTime
        {
            get { return Property.UnloadTime.Value; }
            set
            {
                Property.UnloadTime.Value = value;
                OnPropertyChanged("UnloadTime");
            }
        }

        public string UnloadTimeUnit
        {
            get { return Property.UnloadTime.Unit.ToDisplayString(); }
            set
            {
                Property.UnloadTime.Unit = value.GetTimeUnitEnum();
                OnPropertyChanged("UnloadTimeUnit");
            }
        }

        public string LoadTimeExpression
        {
            // Value in current-culture format, a space, then the unit text; for example 2.5 under
            // a culture using a decimal comma becomes 2,5 followed by the unit.
            get { return Property.LoadTime.Value.ToString(CultureInfo.CurrentCulture) + " " + LoadTimeUnit;}
        }

        public string UnloadTimeExpression
        {
            get { return Property.UnloadTime.Value.ToString(CultureInfo.CurrentCulture) + " " + UnloadTimeUnit; }
        }

        public override PropertyItem CollectPropertyItem()
        {
            return new PropertyItem
            {
                PropertyName = Properties.Resource.AssetProperties_Simulation_Category_Connector,
                Children =
                {
                    new PropertyItem {PropertyName = Properties.Resource.AssetPropertiesSimulationDefaultNameColumn,PropertyValue = DefaultName},
                    new PropertyItem {PropertyName = Properties.Resource.AssetProperties_Simulation_Connector_LoadTime,PropertyValue = LoadTimeExpression},
                    new PropertyItem {PropertyName = Properties.Resource.AssetProperties_Simulation_Connector_UnloadTime,PropertyValue = UnloadTimeExpression}
                }
            };
        }
    }
}
