/*
 * Vertical annotation placement, which is only ever Below (0) or Center (1).
 */
namespace WelmeRen.Core.Settings
{
    public enum AnnotationVerticalAlignment
    {
        Below = 0,
        Center = 1
    }
}
