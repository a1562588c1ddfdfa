// Stand-in for the energy data platform (a server): reads the frames that the Packagers build,
// verifies the terminal's signatures, opens the envelope of the zip, checks packet_end's md5, and
// answers, signing the login reply with the platform identity through Crypter.DataEncryption.
// Usage: mono Platform.exe <port> <platform certificate thumbprint>
using Crypter;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;

namespace Platform
{
    public class Program
    {
        private static readonly object signLock = new object();

        public static void Main(string[] args)
        {
            DataEncryption.SetSignerCert(args[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Platform listening on 127.0.0.1:{0}", args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Reads exactly count bytes, or returns null where the connection closes first.
        /// </summary>
        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                    return null;
            }
            return buffer;
        }

        /// <summary>
        /// The body is one DER structure: its tag, its length (short or long form), its content.
        /// </summary>
        private static byte[] ReadBody(Stream stream)
        {
            byte[] head = ReadBytes(stream, 2);
            if (head == null)
                return null;
            int lengthBytes = head[1] < 0x80 ? 0 : head[1] & 0x7F;
            byte[] lengthField = ReadBytes(stream, lengthBytes);
            int length = head[1] < 0x80 ? head[1] : 0;
            foreach (byte b in lengthField)
                length = (length << 8) | b;
            byte[] content = ReadBytes(stream, length);
            if (content == null)
                return null;
            byte[] body = new byte[2 + lengthBytes + length];
            head.CopyTo(body, 0);
            lengthField.CopyTo(body, 2);
            content.CopyTo(body, 2 + lengthBytes);
            return body;
        }

        private static void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            string fileName = null, md5 = null;
            try
            {
                byte[] header;
                while ((header = ReadBytes(stream, 7)) != null)
                {
                    byte[] body = ReadBody(stream);
                    if (body == null || ReadBytes(stream, 4) == null)
                        break;
                    int command = header[5];
                    if (command == 3)
                    {
                        md5 = MD5Helper.GetMD5Hash(body);
                        string received = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "received")).FullName;
                        File.WriteAllBytes(Path.Combine(received, Path.GetFileName(fileName ?? "unnamed.zip")), DataEncryption.DecryptMsg(body));
                        Console.WriteLine("EnergyData: {0} stored, {1} enveloped bytes, md5 {2}", fileName, body.Length, md5);
                        continue;
                    }
                    XmlDocument xml = Verify(body);
                    string node = Text(xml, "root/common/node_id"), building = Text(xml, "root/common/building_id");
                    string type = Text(xml, "root/common/type") ?? "unverified";
                    bool pass = xml != null && !string.IsNullOrEmpty(node) && !string.IsNullOrEmpty(building);
                    if (command == 2)
                        fileName = Text(xml, "root/packet/filename");
                    string result = pass ? "pass" : "fail";
                    if (command == 4)
                        result = pass && Text(xml, "root/packet/md5") == md5 ? "md5 matched" : "md5 differs";
                    string reply = command == 0
                        ? string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><root><common><node_id>{0}</node_id><building_id>{1}</building_id><type>result</type></common><id_validate operation=\"result\"><result>{2}</result></id_validate></root>",
                            node, building, result)
                        : string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><root><common><node_id>{0}</node_id><building_id>{1}</building_id><type>{2}</type></common><result>{3}</result></root>",
                            node, building, type, result);
                    byte[] replyBytes = Encoding.UTF8.GetBytes(reply);
                    if (command == 0)
                    {
                        lock (signLock)
                            replyBytes = DataEncryption.SignMsg(replyBytes);
                    }
                    stream.Write(replyBytes, 0, replyBytes.Length);
                    Console.WriteLine("command {0} ({1}) from node {2} building {3}: {4}", command, type, node, building, result);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("connection closed: {0}", ex.Message);
            }
            client.Close();
        }

        /// <summary>
        /// The signed XML, or null where the signature doesn't hold.
        /// </summary>
        private static XmlDocument Verify(byte[] body)
        {
            try
            {
                byte[] data = null;
                X509Certificate2 sender = null;
                DataEncryption.VerifyMsg(body, ref data, ref sender);
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(Encoding.UTF8.GetString(data));
                return xml;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Text(XmlDocument xml, string path)
        {
            return xml?.SelectSingleNode(path)?.InnerText;
        }
    }
}
