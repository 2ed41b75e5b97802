namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// Contract for showing errors to the user, either as a plain notice or as a choice among
    /// buttons.
    /// </summary>
    public interface IErrorReporter
    {
        /// <summary>
        /// Reports the error.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="detail">The detail.</param>
        void ReportError(string title, string message, string detail);

        /// <summary>
        /// Reports the error.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="detail">The detail.</param>
        /// <param name="buttonOptions">The button options.</param>
        /// <param name="defaultButton">The default button.</param>
        /// <returns>The index of the selected button.</returns>
        int ReportError(string title, string message, string detail, string[] buttonOptions, int defaultButton);
    }
}
