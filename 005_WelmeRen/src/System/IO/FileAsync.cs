using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace System.IO
{
    // FileAsync provides convenience methods for asynchronously
    // reading or writing an entire file.
    public static class FileAsync
    {
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Buffer size for I/O operations.
        /// </summary>
        private const int BUFFER_SIZE = 0x2000;

        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Opens a stream on the specified path, with read access.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>A stream on the file.</returns>
        public static FileStream OpenRead(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, BUFFER_SIZE, true);
        }

        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Opens a stream on the specified path, with write access.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>A stream on the file.</returns>
        public static FileStream OpenWrite(string path)
        {
            // OpenOrCreate keeps an existing file's old bytes, so callers that replace the
            // contents must truncate it themselves.
            return new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, BUFFER_SIZE, true);
        }

        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Opens the file at the specified path and asynchronously reads its entire contents.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <returns>The file contents, or an exception.</returns>
        /// <remarks>If an exception occurs, the file is automatically closed.</remarks>
        public static Task<byte[]> ReadAllBytes(string path)
        {
            // The stream is opened for asynchronous I/O, and the continuation below is its only
            // owner and closes it.
            FileStream fs = FileAsync.OpenRead(path);

            // When the asynchronous operation is completed this
            // continuation will close the file and return its buffer.
            return fs.ReadAllBytesAsync().ContinueWith(
                (Task<byte[]> t) =>
                {
                    // The file is closed before Result is read, so it is released even when Result
                    // rethrows the read's failure as an AggregateException.
                    fs.Close();
                    return t.Result;
                }
                , TaskContinuationOptions.ExecuteSynchronously);
        }

        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Writes bytes to a file, asynchronously.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <param name="bytes">Bytes to write.</param>
        /// <returns>A task that creates the file, writes the bytes, then closes the file.</returns>
        /// <remarks>If an exception occurs, the file is automatically closed.</remarks>
        public static Task WriteAllBytes(string path, byte[] bytes)
        {
            FileStream fs = FileAsync.OpenWrite(path);
            // Truncating first stops a shorter write from leaving the tail of an older, longer
            // file behind.
            fs.SetLength(0);

            // Write the bytes async, and chain a continuation to close the file.
            return fs.WriteAsync(bytes, 0, bytes.Length).ContinueWith(
                (Task t) =>
                {
                    // The exception is captured before Close so that a failed write still closes
                    // the file and then faults the returned task.
                    AggregateException ex = t.Exception;

                    // Always close the file.
                    fs.Close();

                    // If an error occurred, re-throw it.
                    if(ex != null)
                        throw ex;
                }
                , TaskContinuationOptions.ExecuteSynchronously);
        }

        // Reads text from a file, asynchronously and using UTF-8 encoding.
        // Handles exceptions and closes the file, automatically.
        public static Task<string> ReadAllText(string path)
        {
            // UTF-8 encoding object
            UTF8Encoding utf8enc = new UTF8Encoding();
            // A Decoder keeps state between calls, so a multi-byte UTF-8 character split across
            // two buffers still decodes as one character.
            Decoder decoder = utf8enc.GetDecoder();

            // Text will accumulate in this StringBuilder
            StringBuilder text = new StringBuilder();

            // Read each buffer asynchronously and decode to UTF-8.
            FileStream fs = OpenRead(path);
            // Only the first count bytes of each buffer are valid and decoded.
            return fs.ReadBuffersAsync(BUFFER_SIZE, (byte[] buffer, int count) =>
                {
                    // Decode to UTF-8 and accumulate.
                    char[] chars = new char[decoder.GetCharCount(buffer, 0, count)];
                    decoder.GetChars(buffer, 0, count, chars, 0);
                    text.Append(chars);
                }

                // When the operation is done, close the file.
                ).ContinueWith((Task t) =>
                    {
                        // The file is closed whether or not reading failed. The text is returned
                        // only on success.
                        AggregateException ex = t.Exception;

                        fs.Close();

                        if(ex != null)
                            throw ex;

                        return text.ToString();
                    }
                    , TaskContinuationOptions.ExecuteSynchronously);
        }

        // Writes text to a file, in UTF-8 encoding.
        // Handles exceptions and closes the file, automatically.
        public static Task WriteAllText(string path, string contents)
        {
            // Encoding runs on a pool thread. If it fails, reading t.Result throws inside the
            // continuation, and that faults the returned task.
            return Task.Factory.StartNew(state =>
            {
                return System.Text.Encoding.UTF8.GetBytes((string)state);
            }, contents).ContinueWith(t =>
            {
                // WriteAllBytes returns a Task, so the continuation yields Task<Task>. Unwrap
                // makes the result finish only when the write itself finishes.
                return WriteAllBytes(path, t.Result);
            }).Unwrap();
        }
    }
}
