using System.IO;

namespace WelmeRen.Web.Storage.Utils
{
    public static class StreamMethods
    {
        /// <summary>
        /// Copies the rest of the input to the output and returns the number of bytes copied.
        /// </summary>
        public static long CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[81920];
            long total = 0;
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
                total += read;
            }
            return total;
        }
    }
}
