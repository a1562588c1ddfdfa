/*
 * Persists the record-id counter in a one-line text file in the application directory, so
 * numbering continues across restarts.
 */
using System;
using System.IO;
using System.Text;

namespace EnergyData
{
    /// <summary>
    /// 缓存序号类
    /// </summary>
    public class SNoFileCache
    {
        /// <summary>
        /// Starts at 1 until a saved value is loaded.
        /// </summary>
        public static UInt64 SNo = 1;

        private static readonly String cacheFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SNoCache.txt");


        /// <summary>
        /// 从程序目录下的缓存文件读取序号
        /// </summary>
        /// <returns></returns>
        public static bool LoadSNoFromFile()
        {
            try
            {
                using (StreamReader sr = new StreamReader(cacheFileName, Encoding.UTF8))
                {
                    String line;
                    // Only the first line is read; an empty file returns false, and a non-numeric
                    // line throws into the catch, leaving SNo unchanged either way.
                    while ((line = sr.ReadLine()) != null)
                    {
                        Console.WriteLine(line);
                        SNo = Convert.ToUInt64(line);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("The file could not be read:");
                Console.WriteLine(ex.Message);
            }

            return false;
        }

        public static void SaveSNoToFile()
        {


            //UTF-8（8-bit Unicode Transformation Format）是一种针对Unicode的可变长度字符编码，也是一种前缀码。它可以用来表示Unicode
            UTF8Encoding encoding = new UTF8Encoding(true);//声明utf8编码，true代表带签名
            // Write errors are not caught here and reach the caller.
            using (StreamWriter sw = new StreamWriter(cacheFileName, false, encoding))//false一般代表不追加新内容而是覆盖，如果文件不存在会自动创建
            {
                sw.WriteLine(Convert.ToString(SNo));
            }

        }



    }
}
