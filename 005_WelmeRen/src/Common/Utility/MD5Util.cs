/*
 * Computes MD5 hashes of strings, files or streams and returns them as hexadecimal text. Every
 * overload funnels into one of two hashing methods, and each of those creates and disposes its own
 * MD5 instance and formats the digest with BytesToString.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace WelmeRen.Common.Utility
{
    public static class MD5Util
    {
        static string BytesToString(byte[] bytes)
        {
            // BitConverter gives uppercase pairs such as "0A-1F", and dropping the dashes leaves
            // 32 hex characters for an MD5 digest.
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        //----------------------------------------------------------------------

        public static string CalcMD5(string inputString)
        {
            // The text is hashed as UTF-16 little-endian bytes, so the result differs from an MD5
            // of the same text encoded as UTF-8.
            return CalcMD5(UnicodeEncoding.Unicode.GetBytes(inputString));
        }

        //----------------------------------------------------------------------

        public static string CalcMD5(FileInfo fileName)
        {
            using (var stream = new FileStream(fileName.FullName,
                FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return CalcMD5(stream);
            }
        }

        //----------------------------------------------------------------------

        public static string CalcMD5(Stream stream)
        {
            using (var md5 = MD5.Create())
            {
                return BytesToString(md5.ComputeHash(stream));
            }
        }

        //----------------------------------------------------------------------

        static string CalcMD5(byte[] bytes)
        {
            using (var md5 = MD5.Create())
            {
                return BytesToString(md5.ComputeHash(bytes));
            }
        }
    }
}
