using System.Threading.Tasks;

namespace System.IO
{
    /// <summary>
    /// Asynchronous whole-stream reads, used by FileAsync.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the stream to its end.
        /// </summary>
        public static async Task<byte[]> ReadAllBytesAsync(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory).ConfigureAwait(false);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Reads the stream to its end in buffers of the size, handing each buffer and the
        /// count of bytes read into it to the action.
        /// </summary>
        public static async Task ReadBuffersAsync(this Stream stream, int bufferSize, Action<byte[], int> bufferAvailable)
        {
            var buffer = new byte[bufferSize];
            int count;
            while ((count = await stream.ReadAsync(buffer, 0, bufferSize).ConfigureAwait(false)) > 0)
            {
                bufferAvailable(buffer, count);
            }
        }
    }
}
