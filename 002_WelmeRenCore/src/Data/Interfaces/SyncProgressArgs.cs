/*
 * Event data for sync progress: an overall ratio and a message, set at construction and writable
 * later.
 */
using System;

namespace WelmeRen.Core.Data.Interfaces
{
    /// <summary>
    /// Progress: EventArgs
    /// </summary>
    public sealed class SyncProgressArgs : EventArgs
    {
        /// <summary>
        /// Both values are stored as given, with no range check on the ratio.
        /// </summary>
        public SyncProgressArgs(double ratio, string msg)
        {
            OverallRatio = ratio;
            Message = msg;
        }

        public string Message { get; set; }
        public double OverallRatio { get; set; }
    }
}
