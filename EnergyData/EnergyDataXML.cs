/*
 * Turns one hour of meter readings for a building into an energy report XML file. Generate reads
 * live values for the building's tags, and generateDatas subtracts each tag's cached previous
 * reading to get hourly consumption. generateXML writes the records, and generateDataXML then
 * compresses the building directory on success or deletes it on failure. Whatever the report
 * outcome, Generate then merges the good readings into the last-value cache, saves the serial
 * counter, and reloads both from their files. Record ids come from a shared counter that advances
 * once for each configured tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

using Models;
using Filers;
using LogsLibrary;

namespace EnergyData
{
    /// <summary>
    /// 定时采集能耗数据，生成指定建筑物的数据
    /// </summary>
    public class EnergyDataXML
    {
        /// <summary>
        /// Multiplier for the equivalent value: 100 units of hourly consumption give 100 × 0.1229 =
        /// 12.29, rounded to four places.
        /// </summary>
        private static float HourEquValueRate = 0.1229f;
        
        /// <summary>
        /// Builds a record id from the building id, the digit 2 and the counter padded to nine
        /// digits, then advances the counter; for building B1 and counter 42 it returns
        /// B12000000042. PadLeft never truncates, so a counter above nine digits makes the id
        /// longer. The counter reaches disk only when Generate calls SaveSNoToFile.
        /// </summary>
        private static string GenerateSN(string buildingId)
        {
            string SN = SNoFileCache.SNo.ToString().PadLeft(9, '0');
            SNoFileCache.SNo = SNoFileCache.SNo + 1;
            return string.Format("{0}2{1}", buildingId,SN);
        }
        /// <summary>
        /// 根据实时数据，生成上级程序需要的数据
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        private static List<EnergyXMLData> generateDatas(DeviceInfo deviceInfo, OPCData[] datas)
        {
            //生成对应点位数据对象
            List<EnergyXMLData> lstEnergyXMLData = new List<EnergyXMLData>();
            // Each configured tag yields at most one record, and tags without a cached previous
            // reading yield none.
            foreach (TagInfo tagInfo in deviceInfo.TagInfos)
            {
                EnergyXMLData energyXMLData = new EnergyXMLData();

                //建筑物编码+“2”+9位自增编码
                energyXMLData.HourResultID = GenerateSN(deviceInfo.BuildingId);

                //能耗类型
                energyXMLData.EnergyItemCode = tagInfo.EnergyItemCode;

               
                //从上次实时数据缓存中查找点位的上次记录
                CacheData cacheData;
                bool bFound = LastValueFileCache.SearchTag(tagInfo.TagId, out cacheData);
                //如果没有找到说明是第一次启动程序，没有之前的记录
                if (bFound == false)
                {
                    Log4netHelper.WarnFormat("tagId:{0}在缓存中没有找到上一次的记录", tagInfo.TagId);
                    // The tag is skipped rather than reported, because there is no baseline to
                    // subtract from.
                    continue;
                }

                //采样时间
                DateTime lastDatetime = DateTime.Now.AddHours(-1);
                // The period is the previous whole hour: a run at 14:05 covers 13:00:00 to
                // 14:00:00, and each bound comes from its own DateTime.Now call.
                string startHour = lastDatetime.ToString("yyyy-MM-dd HH:00:00");
                energyXMLData.StartHour = startHour;
                energyXMLData.EndHour = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");

                //当时间采集周期内能耗累加值
                energyXMLData.HourValue = 0.0f;
                // State 1 (invalid) is the default; a good reading that does not fall sets it to 0.
                energyXMLData.HourEquValue = 0.0f;
                //数据状态:0为有效;1为无效;2为重传;3为反控 
                energyXMLData.State = 1;

                //查找对应实时数据进行计算
                bFound = false;
                // The first reading whose name matches the tag id is used.
                foreach (OPCData data in datas)
                {
                    if (data.OPCName == tagInfo.TagId)
                    {
                        bFound = true;
                        if (data.GoodQuality == true)
                        {
                            double tagValue;
                            // An unparsable value leaves tagValue at 0, so with any positive
                            // cached value the difference is negative and the branch below is
                            // taken.
                            double.TryParse(data.OPCValue, out tagValue);
                            
                            // Hourly consumption is the current meter reading minus the cached
                            // one, e.g. 1300 − 1200 = 100.
                            energyXMLData.HourValue = tagValue - cacheData.TagValue;

                            //可能的原因是采集器掉电，重新计时
                            if (energyXMLData.HourValue < 0)
                            {
                                Log4netHelper.ErrorFormat("tagId:{0}当前值没有缓存中的记录大", tagInfo.TagId);
                                energyXMLData.HourValue = 0f;
                                // This leaves the search with bFound already true, so the record
                                // is still added with HourValue 0 and State 1, and no not-found
                                // error is logged.
                                break;
                            }
                            energyXMLData.HourEquValue = Math.Round(energyXMLData.HourValue * HourEquValueRate,4);
                            energyXMLData.State = 0;
                        }
                        else
                        {
                            // A bad-quality reading keeps the record's defaults: zero values and
                            // State 1.
                            Log4netHelper.WarnFormat("tagId:{0}在当前实时数据质量戳为Error", tagInfo.TagId);
                        }
                        break;
                    }
                }
                //如果没有找到对应点位的实时数据则量化值为0
                if (bFound == false)
                {
                    Log4netHelper.ErrorFormat("tagId:{0}没有在实时数据里面找到", tagInfo.TagId);
                }

                // Records are added whether the reading was good, bad, negative or absent; only
                // uncached tags are left out.
                lstEnergyXMLData.Add(energyXMLData);
            }

            return lstEnergyXMLData;
        }

        /// <summary>
        /// 生成指定建筑物的数据文件
        /// </summary>
        /// <param name="buildingId"></param>
        /// <param name="energyXMLDatas"></param>
        /// <returns></returns>
        private static bool generateXML(string buildingId, List<EnergyXMLData> energyXMLDatas)
        {
            // The whole document is built in memory outside the try, so only errors from the file
            // write are caught and turned into false.
            XmlDocument energyXMLDoc = new XmlDocument();

            // Create the XML Declaration, and append it to XML document

            XmlDeclaration dec = energyXMLDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement rootEnergyXML = energyXMLDoc.CreateElement("root");

            // With no root element yet, DocumentElement is null and InsertBefore appends, so the
            // declaration ends up ahead of the root added next.
            energyXMLDoc.InsertBefore(dec, energyXMLDoc.DocumentElement);

            energyXMLDoc.AppendChild(rootEnergyXML);

            //添加公共的字段
            XmlElement commonEnergyXML = energyXMLDoc.CreateElement("common");
            XmlElement uploadDataCenterIDEnergyXML = energyXMLDoc.CreateElement("UploadDataCenterID");
            uploadDataCenterIDEnergyXML.InnerText = "370100A002";
            commonEnergyXML.AppendChild(uploadDataCenterIDEnergyXML);

            XmlElement createTimeEnergyXML = energyXMLDoc.CreateElement("CreateTime");
            createTimeEnergyXML.InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            commonEnergyXML.AppendChild(createTimeEnergyXML);

            rootEnergyXML.AppendChild(commonEnergyXML);

            //添加实时数据
            XmlElement dataEnergyXML = energyXMLDoc.CreateElement("data");
            XmlElement buildEnergyXML = energyXMLDoc.CreateElement("Build");

            //由输入指定
            buildEnergyXML.SetAttribute("id", buildingId);

            // Each record becomes one EnergyItemHourResult under Build, with its fields written as
            // F_ child elements in a fixed order.
            foreach (EnergyXMLData data in energyXMLDatas)
            {

                XmlNode datasNode = energyXMLDoc.CreateElement("EnergyItemHourResult");

                XmlElement hourResultIDNode = energyXMLDoc.CreateElement("F_HourResultID");
                hourResultIDNode.InnerText = data.HourResultID;
                datasNode.AppendChild(hourResultIDNode);

                XmlElement energyItemCodeNode = energyXMLDoc.CreateElement("F_EnergyItemCode");
                energyItemCodeNode.InnerText = data.EnergyItemCode;
                datasNode.AppendChild(energyItemCodeNode);

                XmlElement startHourNode = energyXMLDoc.CreateElement("F_StartHour");
                startHourNode.InnerText = data.StartHour;
                datasNode.AppendChild(startHourNode);

                XmlElement endHourNode = energyXMLDoc.CreateElement("F_EndHour");
                endHourNode.InnerText = data.EndHour;
                datasNode.AppendChild(endHourNode);

                XmlElement hourValueNode = energyXMLDoc.CreateElement("F_HourValue");
                hourValueNode.InnerText = string.Format("{0:F4}", data.HourValue);//因为下级采集到的数据就是实际值，不需要倍率
                datasNode.AppendChild(hourValueNode);

                XmlElement hourEquValueNode = energyXMLDoc.CreateElement("F_HourEquValue");
                hourEquValueNode.InnerText = string.Format("{0:F4}", data.HourEquValue);
                datasNode.AppendChild(hourEquValueNode);

                XmlElement stateNode = energyXMLDoc.CreateElement("F_State");
                stateNode.InnerText = Convert.ToString(data.State);
                datasNode.AppendChild(stateNode);

                buildEnergyXML.AppendChild(datasNode);
            }

            dataEnergyXML.AppendChild(buildEnergyXML);

            rootEnergyXML.AppendChild(dataEnergyXML);


            try
            {
                // 将文档写入文件
                XmlWriterSettings dataSettings = new XmlWriterSettings();
                dataSettings.Encoding = new UTF8Encoding(true);
                dataSettings.Indent = true;
                // The target file is replaced if it exists and is written as indented UTF-8 with a
                // byte-order mark.
                using (XmlWriter writer = XmlWriter.Create(DataFile.EnergyXMLFilePath(buildingId), dataSettings))
                {
                    energyXMLDoc.Save(writer);
                }
            }
            catch (System.Exception ex)
            {
                Log4netHelper.ErrorFormat("建筑物{0}生成Energy.xml失败:{1}", buildingId,ex.Message);
                //无法完成创建
                return false;
            }

            Log4netHelper.InfoFormat("建筑物{0}生成Energy.xml成功", buildingId);
            return true;
        }
        /// <summary>
        /// 根据实时数据，按要求生成上级程序需要的数据，每次生成数据为前1个小时内的数据
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        private static bool generateDataXML(DeviceInfo deviceInfo, OPCData[] datas)
        {


            //生成XML文件
            List<EnergyXMLData> energyXMLDatas = generateDatas(deviceInfo, datas);
            // An empty list means no tag had a cached baseline, so no report is written.
            if (energyXMLDatas.Count == 0)
            {
                // Both failure paths log, remove the building directory so no partial output is
                // left behind, and return false.
                Log4netHelper.ErrorFormat("建筑物{0}没有有效的上报点位", deviceInfo.BuildingId);

                //这种状态需要删除当前生成的建筑物目录
                FileHelper.DeleteFileFolder(DataFile.BuildingDirectory(deviceInfo.BuildingId));

                return false;
            }

            bool bSuccess = generateXML(deviceInfo.BuildingId, energyXMLDatas);

            if (bSuccess == false)
            {
                Log4netHelper.ErrorFormat("建筑物{0}生成Energy.xml失败", deviceInfo.BuildingId);

                //这种状态需要删除当前生成的建筑物目录
                FileHelper.DeleteFileFolder(DataFile.BuildingDirectory(deviceInfo.BuildingId));
                return false;
            }

            // Compression runs only after a successful write; its result is not checked, and the
            // method returns true either way.
            FileCompression.CompressDirectory(DataFile.BuildingDirectory(deviceInfo.BuildingId), string.Empty, 9,true);

            Log4netHelper.InfoFormat("建筑物{0}生成Energy.xml压缩文件：{1}成功", deviceInfo.BuildingId, DataFile.BuildingDirectory(deviceInfo.BuildingId));


            return true;
        }
        /// <summary>
        /// 生成一个建筑物的XML文件
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public static bool Generate(DeviceInfo deviceInfo)
        {
            //采集点位为0不生成数据 
            if (deviceInfo.TagInfos == null || deviceInfo.TagInfos.Count == 0)
            {
                Log4netHelper.ErrorFormat("建筑物{0}没有配置点位", deviceInfo.BuildingId);
                return false;
            }

            //查询实时数据
            List<string> lstTagInfo = new List<string>();
            foreach (TagInfo tagInfo in deviceInfo.TagInfos)
                lstTagInfo.Add(tagInfo.TagId);
            // Reads every tag of the building in one request; ReadData returns null when the
            // request throws.
            OPCData[] datas = ReadDatas.ReadData(lstTagInfo.ToArray());
            if (datas == null || datas.Length == 0)
            {
                Log4netHelper.ErrorFormat("建筑物{0}查询实时数据没有找到数据", deviceInfo.BuildingId);
                return false;
            }

            //将实时数据存入XML文件
            if (generateDataXML(deviceInfo, datas) == false)
            {
                // A failed report is only logged: the cache update below still runs and the method
                // returns true, so true means readings were obtained, not that a report exists.
                Log4netHelper.ErrorFormat("建筑物{0}生成能耗数据文件失败", deviceInfo.BuildingId);
            }

            #region 缓存实时数据：缓存实时数据 当服务启动时记载实时数据 当前向能耗平台生成数据文件记录实时数据
            //保存实时数据
            Dictionary<string, CacheData> newCacheDatas = new Dictionary<string, CacheData>();
            foreach (OPCData data in datas)
            {
                CacheData cacheData = new CacheData();
                // Only good-quality readings enter the cache, so a bad reading leaves the tag's
                // previous cached value in place.
                if (data.GoodQuality == true)
                {
                    double tagValue;
                    double.TryParse(data.OPCValue, out tagValue);
                    cacheData.TagValue = tagValue;
                    cacheData.TagQuality = data.GoodQuality;
                    cacheData.TimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:00:00");

                    newCacheDatas.Add(data.OPCName, cacheData);
                }
            }
            //如果采集到实时数据进行缓存
            if (newCacheDatas.Count > 0)
            {
                // Merging keeps the larger of the cached and new value for each tag, so a new
                // reading of 1150 against a cached 1200 leaves 1200 in place.
                LastValueFileCache.SaveCacheToFile(newCacheDatas);
            }
            // The serial number is saved on every pass, so the numbers used this run are not given
            // out again after reload.
            SNoFileCache.SaveSNoToFile();

            //保证缓存数据同文件数据相同
            LastValueFileCache.LoadCacheFromFile();
            //初始化SN号
            SNoFileCache.LoadSNoFromFile();
            #endregion
            return true;
        }
    }
}
