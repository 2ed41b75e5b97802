/*
 * Lists save access modes numbered one to three, so zero matches no member.
 */
namespace WelmeRen.Core.Utilities
{
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlShared,
        xlExclusive,
    }
}
