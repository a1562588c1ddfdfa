/*
 * Keeps each tag's last good reading in a static in-memory map that is mirrored to an XML file in
 * the application directory. LoadCacheFromFile rebuilds the map from the file and SearchTag looks
 * up a single tag. SaveCacheToFile merges new readings into the map, keeping the larger value for
 * each tag, then rewrites the whole file from the map.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using LogsLibrary;
using System.IO;

namespace EnergyData
{
    /// <summary>
    /// 缓存实时数据类
    /// </summary>
    public class LastValueFileCache
    {
        private static readonly String cacheFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JNCache.xml");
        static Dictionary<string, CacheData> mapTagId2Value = new Dictionary<string, CacheData>();


        public static bool LoadCacheFromFile()
        {
            // Because the map is cleared first, a failed load leaves only the entries read before
            // the error, not the old contents.
            mapTagId2Value.Clear();

            //读Cache实时数据文件缓存
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(cacheFileName);
                XmlNodeList nodeList = doc.GetElementsByTagName("Data");
                foreach (XmlNode node in nodeList)
                {
                    // A Data node missing TagId, Value, Quality or TimeStamp, an unparsable value,
                    // or a repeated TagId throws and ends the load with false.
                    string TagId = node["TagId"].InnerText;

                    CacheData cacheData = new CacheData();
                    // Numbers and booleans are parsed with the current culture, which matches the
                    // ToString calls that wrote them.
                    cacheData.TagValue = Convert.ToDouble(node["Value"].InnerText);
                    cacheData.TagQuality = Convert.ToBoolean(node["Quality"].InnerText);
                    cacheData.TimeStamp = node["TimeStamp"].InnerText;

                    mapTagId2Value.Add(TagId, cacheData);
                }

            }
            catch (System.Exception ex)
            {
                Log4netHelper.ErrorFormat("加载缓存文件出错:{0}",ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 如果存在就取大的那条
        /// </summary>
        /// <param name="second"></param>
        static Dictionary<string, CacheData> mergeDictionary(Dictionary<string, CacheData> second)
        {
            // Unseen tags are added, and an existing entry is replaced only when the new value is
            // strictly larger: a cached 1200 becomes 1250 when 1250 arrives, but stays 1200 when
            // 1150 or 1200 arrives. The shared map is changed in place and also returned.
            if (second == null)
                return mapTagId2Value;

            foreach (var kv in second)
            {
                if (!mapTagId2Value.ContainsKey(kv.Key))
                    mapTagId2Value.Add(kv.Key, kv.Value);
                else 
                {
                    CacheData  data = mapTagId2Value[kv.Key];
                    if (data.TagValue < kv.Value.TagValue)
                    {
                        mapTagId2Value[kv.Key] = kv.Value;
                    }
                }
            }
            return mapTagId2Value;
        }

        public static bool SearchTag(string tagId, out CacheData cacheData)
        {
            // On a miss, cacheData is null and the result is false.
            return mapTagId2Value.TryGetValue(tagId, out cacheData);
        }

        public static bool SaveCacheToFile(Dictionary<string, CacheData> newCacheDatas)
        {
            //保存历史值和当前值去大的那条
            mergeDictionary(newCacheDatas);

            XmlDocument doc = new XmlDocument();

            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement rootNode = doc.CreateElement("Datas");

            doc.InsertBefore(dec, doc.DocumentElement);
            doc.AppendChild(rootNode);

            // The whole merged map is written, so tags absent from this batch keep their old
            // entries in the file.
            foreach (var data in mapTagId2Value)
            {
                XmlNode datasNode = doc.CreateElement("Data");
                XmlElement tagIdNode = doc.CreateElement("TagId");
                tagIdNode.InnerText = data.Key;
                datasNode.AppendChild(tagIdNode);
                XmlElement valueNode = doc.CreateElement("Value");
                valueNode.InnerText = data.Value.TagValue.ToString();
                datasNode.AppendChild(valueNode);

                XmlElement qualityNode = doc.CreateElement("Quality");
                qualityNode.InnerText = data.Value.TagQuality.ToString();
                datasNode.AppendChild(qualityNode);

                XmlElement timeStampNode = doc.CreateElement("TimeStamp");
                timeStampNode.InnerText = data.Value.TimeStamp;
                datasNode.AppendChild(timeStampNode);

               

                rootNode.AppendChild(datasNode);
            }

            // This overwrites the file; errors from Save are not caught here and reach the caller.
            doc.Save(cacheFileName);

            return true;

        }
    }
}
