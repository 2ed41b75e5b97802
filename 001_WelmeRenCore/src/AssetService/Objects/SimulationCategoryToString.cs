/*
 * A WPF binding converter that turns a SimulationCategory value into its localized display text
 * from the resource strings. It works in one direction only, and ConvertBack always throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WelmeRen.Core.Properties;

namespace WelmeRen.Core.AssetService.Objects
{
  public class SimulationCategoryToString : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // value is unboxed directly, so null throws NullReferenceException and a value of another
      // type throws InvalidCastException.
      switch ((SimulationCategory)value)
      {
        case SimulationCategory.Buffer:
          return Resource.AssetProperties_Simulation_Category_Buffer;
        case SimulationCategory.Processor:
          return Resource.AssetProperties_Simulation_Category_Processor;
        case SimulationCategory.Source:
          return Resource.AssetProperties_Simulation_Category_Source;
        case SimulationCategory.Operator:
          return Resource.AssetProperties_Simulation_Category_Operator;
        case SimulationCategory.EndProduct:
          return Resource.AssetProperties_Simulation_Category_EndProduct;
        // Connection maps to the Connector resource string.
        case SimulationCategory.Connection:
          return Resource.AssetProperties_Simulation_Category_Connector;
        default:
          // Any value not listed above, such as an undefined number cast to the enum, throws
          // rather than returning text.
          throw new InvalidOperationException();
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
