/*
 * Turns a zip file into an EnergyData datagram by enveloping its bytes, and reports through md5
 * the hash of the enveloped bytes.
 */
using Crypter;
using LogsLibrary;
using Filers;

namespace Packagers
{
    public class EnergyData
    {
        //对文件进行加密、组包
        public static byte[] Encode(string zipFilePath, ref string md5)
        {
            byte[] rawBytes = FileHelper.FileToByte(zipFilePath);
            // If the file could not be read, both md5 and the result are null.
            if (rawBytes == null)
            {
                md5 = null;
                return null;
            }
            Log4netHelper.FatalFormat("对{0}文件字节流进行信封加密", zipFilePath);
            byte[] envelopedBytes = DataEncryption.EncryptMsg(rawBytes);
            // The hash covers the encrypted bytes, not the raw file.
            md5 = MD5Helper.GetMD5Hash(envelopedBytes);

            return Datagram.CompseDatagram(envelopedBytes, Datagram.CommandType.EnergyData);
        }

        public static bool Decode(byte[] rawBytes)
        {
            return true;
        }
    }
}
