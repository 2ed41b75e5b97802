namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// A tree node view
    /// </summary>
    public interface ISelectableExpandable
    {
        /// <summary>
        /// Whether or not the node is selected
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Whether or not the node is expanded
        /// </summary>
        bool IsExpanded { get; set; }
    }
}
