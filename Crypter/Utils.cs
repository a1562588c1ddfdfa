/*
 * Converts between hex text and bytes for certificate thumbprints and diagnostic output.
 */
namespace Crypter
{
    using System;
    using System.Text;

    public class Utils
    {
        /// <summary>
        /// Reads two hex digits per byte and does not skip spaces; an odd length, a non-hex pair or
        /// a null string becomes an ApplicationException naming the string and the offset reached.
        /// "0A1" stores 0x0A and then fails at offset 2.
        /// </summary>
        public static byte[] HexStrToByte(string s)
        {
            int index = 0;
            try
            {
                byte[] buffer = new byte[s.Length / 2];
                index = 0;
                while (index < s.Length)
                {
                    buffer[index / 2] = byte.Parse(s.Substring(index, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    index += 2;
                }
                return buffer;
            }
            catch
            {
                throw new ApplicationException(string.Format("处理证书指纹是发生错误:{0},当前字节{1}", s, index));
            }
        }

        /// <summary>
        /// Removes spaces, then writes each UTF-8 byte in hex followed by a space with no zero
        /// padding, so "A\n" gives "41 a ".
        /// </summary>
        public static string StringToHexString(string _str)
        {
            _str = _str.Replace(" ", "");
            byte[] bytes = Encoding.UTF8.GetBytes(_str);
            string hex = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                hex = hex + Convert.ToString(bytes[i], 16) + " ";
            }
            return hex;
        }

        /// <summary>
        /// Same layout but always two lowercase digits per byte: 10 gives "0a ", and the result
        /// keeps a trailing space.
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                builder.AppendFormat("{0:x2} ", b);
            }
            return builder.ToString();
        }
    }
}
