using System;

namespace WelmeRen.Core.ExportProperties
{
    /// <summary>
    /// An imported cell value that does not match its property's data type; the message names
    /// the column.
    /// </summary>
    public class InvalidPropertyValueException : Exception
    {
        public InvalidPropertyValueException(string columnName)
            : base(columnName)
        {
        }
    }
}
