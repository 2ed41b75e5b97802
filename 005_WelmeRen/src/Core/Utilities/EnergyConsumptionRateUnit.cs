/*
 * Lists energy consumption rate units; KiloWatt is an alias equal to kW.
 */
namespace WelmeRen.Core.Utilities
{
    public enum EnergyConsumptionRateUnit
    {
        kW,
        KiloWatt = kW,
        JoulePerHour,
        JoulePerMin,
        JoulePerSecond
    }
}
