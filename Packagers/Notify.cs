/*
 * Builds the heartbeat message and checks its reply: Encode fills an XML template with node and
 * building ids, signs the bytes and frames them as a Heartbeat datagram, while Decode accepts any
 * reply that parses as XML.
 */
using System;
using System.Text;
using System.Xml;

namespace Packagers
{
    public class Notify
    {
        private static string notifyReqXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><common><node_id>{0}</node_id><building_id>{1}</building_id><gateway_id>0</gateway_id><type>notify</type></common><heat_beat operation = \"notify\"></heat_beat></root>";
        public static byte[] Encode(string nodeId, string buildId)
        {
            string xmlData = string.Format(notifyReqXML, nodeId, buildId);
            // Only a notice is logged, not the XML itself, unlike the other Encode methods.
            LogsLibrary.Log4netHelper.InfoFormat("发送心跳报文");
            byte[] xmlBytes = Encoding.UTF8.GetBytes(xmlData);
            byte[] signInfo = Crypter.DataEncryption.SignMsg(xmlBytes);
            byte[] sendBytes = Datagram.CompseDatagram(signInfo, Datagram.CommandType.Heartbeat);
            return sendBytes;
        }

        public static bool Decode(byte[] rawBytes)
        {
            // No signature check is made on the reply.
            string xmlData = Encoding.UTF8.GetString(rawBytes);
            LogsLibrary.Log4netHelper.InfoFormat("收到心跳回复报文");
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(xmlData);
                return true;
            }
            catch (Exception)
            {
                Console.WriteLine("Notify返回不是有效的XML", xmlData);
                // A malformed reply is logged at info level only, then false is returned.
                LogsLibrary.Log4netHelper.InfoFormat("心跳返回不是有效的XML:{0}", xmlData);
                return false;
            }
        }
    }
}
