namespace WelmeRen.Core.BIM
{
    /// An enumeration of a lagging or leading power factor state
    public enum BIMElectricalPowerFactorStateEnum
    {
        /// kLaggingPowerFactorStateType
        kLaggingPowerFactorStateType,
        /// kLeadingPowerFactorStateType
        kLeadingPowerFactorStateType
    }
}
