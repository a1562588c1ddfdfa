/*
 * Reads and updates the gateway URL stored in gw.config in the application's base directory.
 * Reading falls back to a built-in default and returns null only when the file cannot be loaded;
 * writing reports failure as false instead of throwing.
 */
using System;
using System.IO;
using System.Xml;

namespace AlbeTo
{
    public class RWGwConfig
    {
        static string gwConfigPath = AppDomain.CurrentDomain.BaseDirectory + "\\gw.config";

        public static bool DAXMLExist()
        {
            return File.Exists(gwConfigPath);
        }

        public static string readGwDAXmlUrl()
        {
            String DAXmlUrl = "http://127.0.0.1:8080/soap";
            XmlDocument xml = new XmlDocument();
            try
            {
                xml.Load(gwConfigPath);
                // Index 1 skips the first top-level node, such as an XML declaration; with only
                // one top-level node the lookup yields null and the default is kept.
                System.Xml.XmlNode root = xml.ChildNodes[1];//根节点 configuration
                if (root != null)
                {
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        // Every child element counts, whatever its name, so the last child with
                        // non-empty text wins.
                        if (!String.IsNullOrEmpty(node.InnerText)) DAXmlUrl = node.InnerText;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            Console.WriteLine("网关的URL为:{0}", DAXmlUrl);
            return DAXmlUrl;
        }

        public static bool SetGwDAXmlUrl(string url)
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(gwConfigPath);
                // A missing URI element makes uriNode null, which surfaces as a false return.
                XmlNode uriNode = xml.SelectSingleNode("/configuration/URI");
                uriNode.InnerText = url;
                xml.Save(gwConfigPath);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
