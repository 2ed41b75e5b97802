/*
 * Lists angle units; Degree is an alias sharing DecimalDegree's value.
 */
namespace WelmeRen.Core.Utilities
{
    public enum AngularityUnit
    {
        Radians,
        DecimalDegree,
        Degree = DecimalDegree,
        Grad,
        Steradian,
        Unknown
    }
}
