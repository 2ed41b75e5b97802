namespace WelmeRen.Core.Data.FactoryDataModel
{
    /// <summary>
    /// Enumeration of types of distributions for intervals. Used in Process Simulation.
    /// </summary>
    public enum DistributionType
    {
        /// <summary>
        /// No distribution defined.
        /// </summary>
        None,
        /// <summary>
        /// Uniform distribution.
        /// </summary>
        Uniform,
        /// <summary>
        /// Normal distribution.
        /// </summary>
        Normal
    }
}
