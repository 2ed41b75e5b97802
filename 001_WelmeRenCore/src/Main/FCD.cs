using System.Diagnostics;

namespace WelmeRen.Core
{
    /// <summary>
    /// Trace output of the core.
    /// </summary>
    internal static class FCD
    {
        public static void TraceWriteLine(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
