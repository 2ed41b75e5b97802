namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// A type enumeration
    /// </summary>
    internal enum AssetSourceType
    {
        /// <summary>
        /// The system
        /// </summary>
        SYSTEM,
        /// <summary>
        /// The user
        /// </summary>
        USER,
        /// <summary>
        /// The project
        /// </summary>
        PROJECT
    }
}
