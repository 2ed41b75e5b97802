/*
 * Times a block: a stopwatch starts on construction, and Dispose traces the elapsed milliseconds,
 * for example "Load families: 42 ms".
 */
using System;
using System.Diagnostics;

namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// Traces how long the operation in its using block took.
    /// </summary>
    public sealed class OperationTimer : IDisposable
    {
        private readonly string m_operationName;
        /// <summary>
        /// The stopwatch starts at construction, so the measured span runs from the using statement
        /// to Dispose.
        /// </summary>
        private readonly Stopwatch m_stopwatch = Stopwatch.StartNew();

        public OperationTimer(string operationName)
        {
            m_operationName = operationName;
        }

        public void Dispose()
        {
            m_stopwatch.Stop();
            Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1} ms", m_operationName, m_stopwatch.ElapsedMilliseconds));
        }
    }
}
