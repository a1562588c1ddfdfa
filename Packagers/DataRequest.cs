/*
 * Builds the start-of-upload message and checks its reply: Encode fills an XML template with node,
 * building, file name and file length, signs the UTF-8 bytes and frames them as an
 * UploadDataRequest datagram, while Decode accepts any reply that parses as XML.
 */
using System;
using System.Text;
using System.Xml;
using Crypter;
using System.Xml.Serialization;


namespace Packagers
{
    public class DataRequest
    {
        /// <summary>
        /// Placeholder {3} receives zipFileSize as plain digits, so a 20480-byte file yields
        /// &lt;filelength&gt;20480&lt;/filelength&gt;.
        /// </summary>
        private static string dataReqXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><common><node_id>{0}</node_id><building_id>{1}</building_id><gateway_id>0</gateway_id><type>packet_start</type></common><packet operation = \"packet_start\"><filename>{2}</filename><filelength>{3}</filelength></packet></root>";
        public static byte[] Encode(string nodeId, string buildId, string zipFileName, long zipFileSize)
        {
            // Argument order must match the placeholder numbers in the template.
            string xmlData = string.Format(dataReqXML, nodeId, buildId, zipFileName, zipFileSize);
            LogsLibrary.Log4netHelper.InfoFormat("DataRequest发送报文: {0}", xmlData);
            byte[] xmlBytes = Encoding.UTF8.GetBytes(xmlData);
            byte[] signInfo = DataEncryption.SignMsg(xmlBytes);
            byte[] sendBytes = Datagram.CompseDatagram(signInfo, Datagram.CommandType.UploadDataRequest);
            return sendBytes;
        }


        public static bool Decode(byte[] rawBytes)
        {
            // The reply is parsed directly, without verifying a signature.
            string xmlData = Encoding.UTF8.GetString(rawBytes);
            LogsLibrary.Log4netHelper.InfoFormat("DataRequest收到回复报文: {0}", xmlData);
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // Success means only that the text is well-formed XML.
                xmlDoc.LoadXml(xmlData);
                return true;
            }
            catch (Exception)
            {
                Console.WriteLine("DataRequest返回不是有效的XML", xmlData);
                LogsLibrary.Log4netHelper.ErrorFormat("DataRequest返回不是有效的XML", xmlData);
                return false;
            }
        }
    }
}
