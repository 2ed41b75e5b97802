using System;

namespace WelmeRen.Core.Objects.CodeAnnotation.Markers
{
    /// <summary>
    /// Operating systems a member is written for.
    /// </summary>
    public enum OS
    {
        Windows,
    }

    /// <summary>
    /// Marks a member as written for the given operating system; it changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SupportedOSAttribute : Attribute
    {
        public SupportedOSAttribute(OS os)
        {
            OS = os;
        }

        public OS OS { get; private set; }
    }
}
