using System;
using System.Security.Cryptography;
using System.Text;

namespace AlbeTo
{
    /// <summary>
    /// AES over UTF-8 text with this part's own key and IV, Base64 out.
    /// </summary>
    public class AesHelper
    {
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("AlbeTo.Register.Key.2019.Energy!");
        private static readonly byte[] IV = Encoding.UTF8.GetBytes("AlbeTo.Register!");

        public static string AesEncrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, IV))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// Throws on text that isn't Base64 or doesn't decrypt with this key.
        /// </summary>
        public static string AESDecrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
            {
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
