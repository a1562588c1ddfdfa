/*
 * Reads live tag values from a gateway SOAP service and maps the reply into OPCData objects, one
 * slot per requested tag. The service proxy is created once, in the static initializer, with its
 * URL read from gw.config, so a change to that file takes effect only in a new process.
 */
using System;
using System.Linq;

using LogsLibrary;
using System.Xml;
using System.IO;
using EnergyData.WebReference;

namespace EnergyData
{
    /// <summary>
    /// 能耗服务，单例，供所有建筑物使用
    /// </summary>
    public class ReadDatas
    {
        /// <summary>
        /// Asks the server to return item names and times with each reply.
        /// </summary>
        static RequestOptions Options = new RequestOptions()
         {
             ReturnItemTime = true,
             ReturnItemName = true,
             LocaleID = "en-US",
             ClientRequestHandle = ""
         };
        static RequestOptions ReadOptions = new RequestOptions()
        {

        };
        /// <summary>
        /// 读取程序目录下的XML格式配置文件gw.config中的网关URL
        /// </summary>
        /// <returns></returns>
        private static string readGwDAXmlUrl()
        {
            // Fallback used when the config file is missing or unreadable, or has no entry with
            // text.
            string url = "http://localhost:8080/soap";
            //本目录进行搜索
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gw.config"));
                // Takes the document's second child node, which for a file with an XML declaration
                // is the root element.
                XmlNode appSettingNode = xmlDoc.ChildNodes[1];
                if (appSettingNode != null)
                {
                    // Every child with non-empty text overwrites url, so the last such entry wins.
                    foreach (XmlNode xmlnode in appSettingNode.ChildNodes)
                    {
                        if (!string.IsNullOrEmpty(xmlnode.InnerText))
                            url = xmlnode.InnerText;
                    }
                }

            }
            catch (System.Exception ex)
            {
                Log4netHelper.ErrorFormat("加载网关的URL配置文件出错:{0}",ex.Message);
            }

            Console.WriteLine("网关的URL为:{0}", url);
            Log4netHelper.InfoFormat("网关的URL为:{0}", url);

            return url;
        }
        /// <summary>
        /// DAS通用接口
        /// </summary>
        static Service service = new Service()
        {
            Url = readGwDAXmlUrl()
        };

        /// <summary>
        /// 读取实时数据
        /// </summary>
        /// <param name="tagList"></param>
        /// <returns></returns>
        public static OPCData[] ReadData(string[] tagList)
        {
            // Results are indexed like tagList, and a tag with no reply item leaves its slot null.
            OPCData[] datas = new OPCData[tagList.Length];

            ReadRequestItemList itemList = new ReadRequestItemList();
            itemList.Items = new ReadRequestItem[tagList.Length];

            for (int i = 0; i < tagList.Length; i++)
            {
                itemList.Items[i] = new ReadRequestItem();
                // Each item's index is sent as its client handle so its reply can be put back in
                // the matching slot: handle 1 refers to tagList[1].
                itemList.Items[i].ClientItemHandle = i.ToString();
                itemList.Items[i].ItemName = tagList[i];
            }


            try
            {
                ReplyItemList replyItemList;
                OPCError[] errors;
                ReplyBase serverReply = service.Read(Options, itemList, out replyItemList, out errors);
                

                if (replyItemList.Items.Count() > 0)
                {
                    foreach (var item in replyItemList.Items)
                    {
                        int sendRequestId = Convert.ToInt32(item.ClientItemHandle.ToString());
                        datas[sendRequestId] = new OPCData();
                        datas[sendRequestId].OPCName = itemList.Items[sendRequestId].ItemName;
                        // A reading counts as good only when its quality and value are both
                        // present and the quality field is good.
                        if (item.Quality != null && item.Value != null && item.Quality.QualityField == qualityBits.good)
                        {
                            datas[sendRequestId].GoodQuality = true;
                            // The value is kept as text, and callers parse it to a number.
                            datas[sendRequestId].OPCValue = item.Value.ToString();
                        }
                        else
                        {
                            datas[sendRequestId].GoodQuality = false;
                            Log4netHelper.ErrorFormat("Query Real Data {0} Quality Error", itemList.Items[sendRequestId].ItemName);
                        }
                        // This is the local time the reply was processed, not the item time the
                        // server returns.
                        datas[sendRequestId].OPCTime = DateTime.Now.ToString();
                    }
                }

                return datas;
            }
            catch (System.Exception ex)
            {
                // Any failure, including a reply without an item list, is logged and yields null
                // instead of the partly filled array.
                Log4netHelper.ErrorFormat("Query Real Data Occur Error :{0}", ex.Message);
            }
            return null;
        }
    }
}
