/*
 * Supplies the text to append, given the typed pattern and its first match.
 */
namespace WelmeRen.Core.Wpf.Controls.AutoComplete
{
    public interface IAutoAppendDataProvider
    {
        string GetAppendText(string textPattern, string firstMatch);
    }
}
