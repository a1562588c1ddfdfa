namespace Crypter
{
    using System;
    using System.Text;

    public class Utils
    {
        public static byte[] HexStrToByte(string s)
        {
            int num = 0;
            try
            {
                byte[] buffer = new byte[s.Length / 2];
                num = 0;
                while (num < s.Length)
                {
                    buffer[num / 2] = byte.Parse(s.Substring(num, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    num += 2;
                }
                return buffer;
            }
            catch
            {
                throw new ApplicationException(string.Format("处理证书指纹是发生错误:{0},当前字节{1}", s, num));
            }
        }

        public static string StringToHexString(string _str)
        {
            _str = _str.Replace(" ", "");
            byte[] bytes = Encoding.UTF8.GetBytes(_str);
            string str = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                str = str + Convert.ToString((int) bytes[i], 0x10) + " ";
            }
            return str;
        }

        public static string ByteArrayToHexString(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte num in bytes)
            {
                builder.AppendFormat("{0:x2} ", num);
            }
            return builder.ToString();
        }
    }
}
