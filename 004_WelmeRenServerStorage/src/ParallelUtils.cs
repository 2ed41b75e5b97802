/*
 * Builds the parallel options used for downloads, allowing twice the processor count but at most
 * eight.
 */
using System;
using System.Threading.Tasks;

namespace WelmeRen.Server.Storage
{
    public static class ParallelUtils
    {
        private const int MAXIMUM_PARALLEL = 8;
        /// <summary>
        /// With 2 processors the limit is 4; with 6 processors, 12 is capped to 8.
        /// </summary>
        public static ParallelOptions CreateDefaultDownloadParallelOption()
        {
            return new ParallelOptions
            {
                MaxDegreeOfParallelism = Math.Min(2 * Environment.ProcessorCount, MAXIMUM_PARALLEL)
            };
        }
    }
}
