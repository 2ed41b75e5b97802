using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using WelmeRen.Core.Misc;

namespace WelmeRen.Utils.Exceptions
{
    /// <summary>
    /// Logs technical error details to the trace and to a log file in the suite's temporary folder.
    /// </summary>
    public static class GlobalExceptionLogger
    {
        private static readonly object s_lock = new object();

        /// <summary>
        /// A key sent with server requests so that server logs can be matched with this session's.
        /// </summary>
        public static string DiagnosticKey { get; set; }

        public static string LogFilePath => Path.Combine(PathUtilities.GetFactoryTempPath(), "Errors.log");

        public static void Log(string details)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:u} {1}", DateTime.UtcNow, details);
            Trace.WriteLine(line);
            lock (s_lock)
            {
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
        }
    }
}
