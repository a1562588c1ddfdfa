/*
 * Hashes a byte array with MD5 and returns the 16-byte digest as 32 lowercase hexadecimal
 * characters, two per byte through the x2 format.
 */
namespace Crypter
{
    using System.Security.Cryptography;
    using System.Text;

    public class MD5Helper
    {
        public static string GetMD5Hash(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder builder = new StringBuilder();
                foreach (byte b in md5.ComputeHash(data))
                {
                    builder.AppendFormat("{0:x2}", b);
                }
                return builder.ToString();
            }
        }
    }
}
