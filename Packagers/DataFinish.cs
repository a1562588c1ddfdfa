/*
 * Builds the end-of-upload message and checks its reply: Encode fills an XML template with node,
 * building and checksum, signs the UTF-8 bytes and frames them as an UploadFinishConfirm datagram,
 * while Decode only tests whether the reply is well-formed XML.
 */
using System;
using System.Text;
using System.Xml;

namespace Packagers
{
    public class DataFinish
    {
        /// <summary>
        /// Placeholders {0}, {1} and {2} take node id, building id and checksum, inserted verbatim
        /// with no XML escaping.
        /// </summary>
        private static string dataFinishXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><common><node_id>{0}</node_id><building_id>{1}</building_id><gateway_id>0</gateway_id><type>packet_end</type></common><packet operation = \"packet_end\"><md5>{2}</md5></packet></root>";
        public static byte[] Encode(string nodeId, string buildId, string zipFileMD5)
        {
            string xmlData = string.Format(dataFinishXML, nodeId, buildId, zipFileMD5);
            LogsLibrary.Log4netHelper.InfoFormat("DataFinish发送报文: {0}", xmlData);
            byte[] xmlBytes = Encoding.UTF8.GetBytes(xmlData);
            byte[] signInfo = Crypter.DataEncryption.SignMsg(xmlBytes);
            byte[] sendBytes = Datagram.CompseDatagram(signInfo, Datagram.CommandType.UploadFinishConfirm);
            return sendBytes;
        }

        public static bool Decode(byte[] rawBytes)
        {
            // The reply is read as plain UTF-8 with no signature check, unlike the login reply.
            string xmlData = Encoding.UTF8.GetString(rawBytes);
            LogsLibrary.Log4netHelper.InfoFormat("DataFinish收到回复报文: {0}", xmlData);
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(xmlData);
                // Any well-formed document counts as success; its content is not inspected.
                return true;
            }
            catch (Exception)
            {
                Console.WriteLine("DataFinish返回不是有效的XML", xmlData);
                LogsLibrary.Log4netHelper.ErrorFormat("DataFinish收到回复报文: {0}", xmlData);
                return false;
            }
        }
    }
}
