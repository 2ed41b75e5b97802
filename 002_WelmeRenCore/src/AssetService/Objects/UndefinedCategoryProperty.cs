using WelmeRen.Utils;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Holds no settings beyond those inherited; its category alone identifies it.
    /// </summary>
    public class UndefinedCategoryProperty : CategoryProperty
    {
        public UndefinedCategoryProperty()
            : base(SimulationCategory.Undefined)
        {
        }

        public UndefinedCategoryProperty(UndefinedCategoryProperty other)
            : base(other)
        {
        }

        public override CategoryProperty Clone()
        {
            return new UndefinedCategoryProperty(this);
        }

        public override string SaveToString()
        {
            return SerializableUtil.SerializeToString<UndefinedCategoryProperty>(this, settings: SerializableUtil.XmlSettings.KeepNullNodes);
        }

        #region Comparison methods

        /// <summary>
        /// This method help brute-force check if two UndefinedCategoryProperty are equal or not.
        /// </summary>
        /// <param name="otherProp">The UndefinedCategoryProperty being compared to.</param>
        /// <returns>True if equal, false if not.</returns>
        public override bool Equals(CategoryProperty otherProp)
        {
            // With no properties of its own, any two Undefined categories are equal. otherProp
            // must not be null.
            if (otherProp.Category != SimulationCategory.Undefined)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
