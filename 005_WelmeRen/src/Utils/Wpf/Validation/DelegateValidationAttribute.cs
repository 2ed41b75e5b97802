using System;

namespace WelmeRen.Utils.Wpf.Validation
{
    /// <summary>
    /// Names a public method of the view model, taking no argument and returning the error text
    /// of the property (null or empty when it is valid).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class DelegateValidationAttribute : Attribute
    {
        public DelegateValidationAttribute(string methodName)
        {
            MethodName = methodName;
        }

        public string MethodName { get; }
    }
}
