using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace Filers
{
    public class FileCompression
    {
        /// <summary>
        /// Zips the directory at deflate level 0-9; an empty zipFilePath means "directory.zip"
        /// beside the directory.
        /// </summary>
        public static void CompressDirectory(string directory, string zipFilePath, int level, bool recursive)
        {
            if (string.IsNullOrEmpty(zipFilePath))
                zipFilePath = directory.TrimEnd('/', '\\') + ".zip";
            FastZip fastZip = new FastZip();
            fastZip.CompressionLevel = (Deflater.CompressionLevel)level;
            fastZip.CreateZip(zipFilePath, directory, recursive, null);
        }
    }
}
