using WelmeRen.PublicAPI.Currency.v2;

namespace WelmeRen.PublicAPI.Objects.v2
{
    /// <summary>
    /// The Properties array is shared as assigned, not copied, and may be null.
    /// </summary>
    public class InstancePropertyGroup : IInstancePropertyGroup
    {
        /// <summary>
        /// The name of the property group
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The grouped instance properties
        /// </summary>
        public IInstanceProperty[] Properties { get; set; }
    }
}
