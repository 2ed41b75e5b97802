namespace WelmeRen.Core.Wpf.Controls
{
    /// <summary>
    /// Members take 0 to 2 in the order shown.
    /// </summary>
    public enum SplitButtonMode
    {
        /// <summary>
        /// Left part will invoke Command, and right part will display the drop down
        /// </summary>
        Split,
        /// <summary>
        /// Left part shows the current selected item, right part displays the drop down
        /// </summary>
        DropDown,
        /// <summary>
        /// Acts like a normal button, just invoking the command, no drop down
        /// </summary>
        Button
    }

}
