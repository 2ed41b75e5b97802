namespace WelmeRen.Utils.Wpf.Validation
{
    /// <summary>
    /// Receives the total count of active validation errors, not the change in it, so zero means
    /// none remain.
    /// </summary>
    public interface IValidationExceptionHandler
    {
        /// <summary>
        /// Method called to signal a change in the number of active validation errors.
        /// </summary>
        /// <param name="count">
        /// Specifies the current number of active validation errors.
        /// </param>
        void ValidationExceptionsChanged(int count);
    }
}
