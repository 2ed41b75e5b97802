namespace WelmeRen.Utils.AssetChaining
{
    /// <summary>
    /// Rules about chaining style parameters.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Whether a segment parameter may stay without a family parameter: the extensions of an
        /// extended arc turn, which a value of 0 leaves out.
        /// </summary>
        public static bool CanBeUnMapped(string parameterName)
        {
            return parameterName == "Extend1" || parameterName == "Extend2";
        }
    }
}
