// Stand-in for the OPC XML-DA gateway (a device): answers the Read call of EnergyData.WebReference
// with the values that a plain text file (one tagId=value a line, read again at every request)
// gives the requested tags; a tag the file lacks comes back with bad quality and no value.
// Usage: mono OpcGateway.exe <values file> [url, default http://127.0.0.1:8080/soap]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace OpcGateway
{
    public class Program
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Opc = "http://opcfoundation.org/webservices/XMLDA/1.0/";

        public static void Main(string[] args)
        {
            string url = args.Length > 1 ? args[1] : "http://127.0.0.1:8080/soap";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url.TrimEnd('/') + "/");
            listener.Start();
            Console.WriteLine("OPC XML-DA gateway at {0}, values from {1}", url, args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                byte[] reply = Read(request, ReadValues(args[0]));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        private static Dictionary<string, string> ReadValues(string path)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return values;
        }

        private static byte[] Read(XmlDocument request, Dictionary<string, string> values)
        {
            MemoryStream stream = new MemoryStream();
            List<string> printed = new List<string>();
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("soap", "Envelope", Soap);
                writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                writer.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
                writer.WriteStartElement("Body", Soap);
                writer.WriteStartElement("ReadResponse", Opc);
                writer.WriteStartElement("ReadResult", Opc);
                writer.WriteAttributeString("ReplyTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local));
                writer.WriteAttributeString("ServerState", "running");
                writer.WriteEndElement();
                writer.WriteStartElement("RItemList", Opc);
                foreach (XmlElement item in request.GetElementsByTagName("Items", Opc))
                {
                    string name = item.GetAttribute("ItemName");
                    bool found = values.TryGetValue(name, out string value);
                    writer.WriteStartElement("Items", Opc);
                    // Written whatever ReturnItemName says, whereas an OPC XML-DA server returns
                    // ItemName only when the request sets ReturnItemName.
                    writer.WriteAttributeString("ItemName", name);
                    writer.WriteAttributeString("ClientItemHandle", item.GetAttribute("ClientItemHandle"));
                    // An OPC XML-DA server reports an unknown item name with the ResultID
                    // E_UNKNOWNITEMNAME and an OPCError in Errors, neither of which this stub
                    // writes.
                    if (found)
                    {
                        writer.WriteStartElement("Value", Opc);
                        // Every value is typed xsd:string whatever the tag holds, so Service.Read
                        // always gets a string Value; an OPC XML-DA server sends the item's own
                        // XML type.
                        writer.WriteAttributeString("xsi", "type", "http://www.w3.org/2001/XMLSchema-instance", "xsd:string");
                        writer.WriteString(value);
                        writer.WriteEndElement();
                    }
                    writer.WriteStartElement("Quality", Opc);
                    writer.WriteAttributeString("QualityField", found ? "good" : "bad");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    printed.Add(found ? name + "=" + value : name + " bad");
                }
                writer.WriteEndDocument();
            }
            Console.WriteLine("Read: {0}", string.Join(", ", printed));
            return stream.ToArray();
        }
    }
}
