/*
 * Property categories valued 0 to 3; identifiers cannot start with a digit, hence _2DOptions.
 */
namespace WelmeRen.Core.AssetPublish.ViewModels
{
    public enum AssetPropertyType
    {
        General = 0, 
        Simulation, 
        Variants, 
        _2DOptions
    }
}
