/*
 * Computes the standard reflected CRC-32 of a file. It uses a 256-entry lookup table built once
 * when the type loads. The file is read in 80 KiB chunks, so memory use does not grow with file
 * size.
 */
using System.IO;

namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// The CRC-32 (IEEE 802.3) of a file's bytes, as an unsigned decimal string.
    /// </summary>
    public static class CrcUtil
    {
        private static readonly uint[] s_table = CreateTable();

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    // Shifts one bit at a time, folding in the reflected polynomial 0xEDB88320
                    // whenever the dropped bit is 1.
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        public static string CalcCrc(string filePath)
        {
            uint crc = 0xFFFFFFFFu;
            var buffer = new byte[81920];
            using (var stream = File.OpenRead(filePath))
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        crc = s_table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                    }
                }
            }
            // The final inversion gives the standard check value: the bytes "123456789" yield
            // 3421780262, and an empty file yields "0".
            return (crc ^ 0xFFFFFFFFu).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string CalcCrc(FileInfo file)
        {
            return CalcCrc(file.FullName);
        }
    }
}
