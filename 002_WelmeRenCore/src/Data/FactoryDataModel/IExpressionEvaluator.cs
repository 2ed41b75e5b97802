namespace WelmeRen.Core.Data.FactoryDataModel
{
    /// <summary>
    /// Evaluate a given expression string
    /// </summary>
    public interface IExpressionEvaluator
    {
        /// <summary>
        /// Evaluate the given expresion string
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        string Evaluate(string expression);
    }
}
