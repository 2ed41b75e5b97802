using System;

namespace WelmeRen.Utils.Exceptions
{
    /// <summary>
    /// The returned flag tells the caller whether this handler dealt with the exception.
    /// </summary>
    public interface IExceptionHandler
    {
        /// <summary>
        /// Handles the exception. Gives us a chance to modify the error message
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns></returns>
        bool HandleException(Exception ex);
    }
}
