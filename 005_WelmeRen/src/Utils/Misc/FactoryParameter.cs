namespace WelmeRen.Utils.Misc
{
    /// <summary>
    /// A family parameter as an expression can refer to it: its factory name and its value text
    /// (the number with its unit, e.g. "1000 mm").
    /// </summary>
    public class FactoryParameter
    {
        public string FactoryName { get; set; }

        public string ParameterValue { get; set; }
    }
}
