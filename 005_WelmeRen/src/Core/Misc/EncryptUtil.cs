using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace WelmeRen.Core.Misc
{
    /// <summary>
    /// Encrypts and decrypts text with AES-256 (CBC, PKCS7) under a key derived from the given
    /// secret with PBKDF2, so the same secret reads back what it wrote in any later run. Each
    /// text gets a random IV, stored before the cipher text; the result is Base64.
    /// </summary>
    internal sealed class EncryptUtil
    {
        private static readonly byte[] s_salt = Encoding.UTF8.GetBytes("WelmeRen.Core.Misc.EncryptUtil");
        private const int Iterations = 10000;

        private readonly byte[] m_key;

        public EncryptUtil(SecureString key)
        {
            IntPtr chars = Marshal.SecureStringToGlobalAllocUnicode(key);
            try
            {
                var secret = new byte[key.Length * 2];
                Marshal.Copy(chars, secret, 0, secret.Length);
                using (var derive = new Rfc2898DeriveBytes(secret, s_salt, Iterations))
                {
                    m_key = derive.GetBytes(32);
                }
                Array.Clear(secret, 0, secret.Length);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(chars);
            }
        }

        /// <summary>
        /// Null stays null.
        /// </summary>
        public string Encrypt(string text)
        {
            if (text == null)
            {
                return null;
            }
            using (var aes = Aes.Create())
            {
                aes.Key = m_key;
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(text);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Null stays null. Text this key did not encrypt gives the empty string, which the
        /// licence reads as damaged data.
        /// </summary>
        public string Decrypt(string encrypted)
        {
            if (encrypted == null)
            {
                return null;
            }
            try
            {
                byte[] data = Convert.FromBase64String(encrypted);
                using (var aes = Aes.Create())
                {
                    aes.Key = m_key;
                    var iv = new byte[aes.BlockSize / 8];
                    if (data.Length <= iv.Length)
                    {
                        return string.Empty;
                    }
                    Array.Copy(data, iv, iv.Length);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return string.Empty;
            }
        }
    }
}
