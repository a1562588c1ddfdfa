/*
 * Handles login: Encode sets the signing certificate from a thumbprint, signs a request XML
 * carrying node and building ids and frames it as a Login datagram; Decode verifies the signed
 * reply, parses the recovered XML and succeeds only when root/id_validate/result reads pass.
 */
using System;
using System.Text;
using System.Xml;

namespace Packagers
{
    public class LogIn
    {
        private static string loginReqXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><common><node_id>{0}</node_id><building_id>{1}</building_id><gateway_id>0</gateway_id><type>request</type></common><id_validate operation = \"request\"></id_validate></root>";
        //登录指令组包
        public static byte[] Encode(
            string signerCertThumbprint,
            string nodeId,
            string buildId)
        {
            // Runs before SignMsg below; this is the only Encode in these files that sets the
            // signer certificate.
            Crypter.DataEncryption.SetSignerCert(signerCertThumbprint);
            //登录指令xml拼接
            string xmlData = string.Format(loginReqXML, nodeId, buildId);
            LogsLibrary.Log4netHelper.InfoFormat("LogIn发送报文: {0}", xmlData);
            byte[] xmlBytes = Encoding.UTF8.GetBytes(xmlData);
            byte[] signInfo = Crypter.DataEncryption.SignMsg(xmlBytes);
            byte[] sendBytes = Datagram.CompseDatagram(signInfo, Datagram.CommandType.Login);
            return sendBytes;
        }
        public static bool Decode(byte[] rawBytes)
        {
            // Passed by ref, so VerifyMsg may fill this 5 KB buffer or replace it.
            byte[] xmlBytes = new byte[5 * 1024];
            bool verified = Crypter.DataEncryption.VerifyMsg(rawBytes, ref xmlBytes);
            if (!verified)
            {
                LogsLibrary.Log4netHelper.Error("Login收到回复报文验证失败", null);
                return false;
            }
            string xmlData = Encoding.UTF8.GetString(xmlBytes);
            LogsLibrary.Log4netHelper.InfoFormat("Login收到回复报文: {0}", xmlData);
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(xmlData);
                // If the node is absent, SelectSingleNode returns null and InnerText throws, which
                // the catch turns into false.
                string result = xmlDoc.SelectSingleNode("root/id_validate/result").InnerText;
                // Exact, case-sensitive match; any other result falls through to the final false.
                if (string.Equals(result, "pass"))
                {
                    LogsLibrary.Log4netHelper.Info("Login成功", null);
                    return true;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Login返回不是有效的XML", xmlData);
                LogsLibrary.Log4netHelper.ErrorFormat("Login返回不是有效的XML:{0}", xmlData);
                return false;
            }
            return false;
        }
    }
}
