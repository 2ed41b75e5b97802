namespace WelmeRen.Core.Guidance
{
    /// <summary>
    /// Callback for external link hanlding
    /// </summary>
    public interface IGuideLinkHandler
    {
        /// <summary>
        /// Callback for when a link was clicked
        /// </summary>
        void ExternalLinkClicked(string path);
    }
}
