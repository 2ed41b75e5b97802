using System.Reflection;

namespace WelmeRen.Core.Utilities
{
    /// <summary>
    /// The attribute keeps member names stable, since they may be matched as text.
    /// </summary>
    [Obfuscation]
    public enum UnitsType
    {
        Unknown,
        CostRate,
        EnergyConsumptionRate,
        Time,
        Speed,
        Length,
        Angularity,
        Unitless,
        Volume
    }
}
