/*
 * Two file utilities: a recursive folder delete that skips a missing folder, and a whole-file read
 * that turns any failure into null.
 */
using System;
using System.IO;

namespace Filers
{
    public class FileHelper
    {
        public static void DeleteFileFolder(string path)
        {
            // Without this check, Directory.Delete would throw on a missing folder.
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        /// <summary>
        /// Returns null when the file can't be read.
        /// </summary>
        public static byte[] FileToByte(string path)
        {
            try
            {
                return File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
