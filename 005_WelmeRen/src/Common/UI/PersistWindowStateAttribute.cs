using System;

namespace WelmeRen.Common.UI
{
    /// <summary>
    /// Makes a CommonModalDialog remember where it was (and, unless LocationOnly, its size)
    /// from one showing to the next.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class PersistWindowStateAttribute : Attribute
    {
        public bool LocationOnly { get; set; }
    }
}
