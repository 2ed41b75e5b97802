namespace WelmeRen.Core.Utilities
{
    /// <summary>
    /// Rates of energy use, from kilowatts to joules over several time bases.
    /// </summary>
    public enum EnergyConsumptionRateUnit
    {
        kW,
        JoulePerHour,
        JoulePerMin,
        JoulePerSecond
    }
}
