/*
 * Value type holding a browser node's expanded, selected and active flags; a default instance has
 * all three false.
 */
namespace WelmeRen.Core.Browser
{
    internal struct BrowserNodeStates
    {
        internal bool IsExpanded;
        internal bool IsSelected;
        internal bool IsActive;
    }
}
