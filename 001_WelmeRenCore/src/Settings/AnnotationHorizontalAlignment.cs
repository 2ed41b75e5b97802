/*
 * Horizontal annotation placement: Left is 0, Center is 1, Right is 2.
 */
namespace WelmeRen.Core.Settings
{
    public enum AnnotationHorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }
}
