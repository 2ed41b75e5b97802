namespace WelmeRen.Core.AssetPublish.ViewModels
{
    /// <summary>
    /// The delegate is used to update text in the viewmodel of AdvancedTextsGridCtrl through code-behind.
    /// </summary>
    public delegate void AdvancedHandler(ref string descriptorText, ref string descriptorExtText);
}
