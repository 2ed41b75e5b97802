using System;

namespace WelmeRen.Utils
{
    /// <summary>
    /// Marks a type whose behaviour unit tests cover.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class ReviewedByUnitTestAttribute : Attribute
    {
    }
}
