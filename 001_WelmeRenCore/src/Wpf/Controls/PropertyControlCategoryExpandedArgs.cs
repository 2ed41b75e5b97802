namespace WelmeRen.Core.Wpf.Controls
{
    using System;

    /// <summary>
    /// Event arguments raised when a property category is expanded or collapsed.
    /// </summary>
    public sealed class PropertyControlCategoryExpandedArgs : System.EventArgs
    {
        public String CategoryName { get; set; }

        public bool IsExpanded { get; set; }

        /// <summary>
        /// Carries the category name and its new expanded state to listeners of the static expand
        /// event.
        /// </summary>
        public PropertyControlCategoryExpandedArgs(string categoryName, bool expanded)
        {
            CategoryName = categoryName;
            IsExpanded = expanded;
        }
    }
}
