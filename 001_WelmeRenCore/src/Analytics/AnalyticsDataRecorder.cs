using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WelmeRen.Core.Analytics
{
    /// <summary>
    /// Collects extra name/value data that belongs to the command being run, in the order given.
    /// </summary>
    public static class AnalyticsDataRecorder
    {
        private static readonly ConcurrentQueue<KeyValuePair<string, string>> s_extraData = new ConcurrentQueue<KeyValuePair<string, string>>();

        public static void QueueUpExtraDataForCommand(string name, string value)
        {
            s_extraData.Enqueue(new KeyValuePair<string, string>(name, value));
        }
    }
}
