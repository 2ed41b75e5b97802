/*
 * Delegate type for callbacks that receive a progress step label string.
 */
namespace WelmeRen.Core.AssetPublish.Objects
{
    public delegate void UpdateProgressStepLabel(string label);
}
