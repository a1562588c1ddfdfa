/*
 * Copies a building's XML template into that building's data file and stamps the current time into
 * root/common/CreateTime on the way. It logs and returns false when the template is missing or
 * cannot be loaded, edited or written, and returns true once the file is saved.
 */
using System;
using System.Text;
using System.Xml;

using LogsLibrary;
using Filers;

namespace EnergyData
{
    /// <summary>
    /// 生成指定建筑物的XML数据文件
    /// </summary>
    public class BuildingXML
    {
        /// <summary>
        /// 生成指定建筑物的XML数据文件
        /// </summary>
        /// <param name="buildingId">建筑物编码</param>
        public static bool Generate(string buildingId)
        {

            string templateXMLPath;
            // The out path is filled even when the template is missing, so the error message can
            // name it.
            bool bExistTemplateXML = TemplatesFile.BuildingTemplateXMLExist(buildingId, out templateXMLPath);
            if (bExistTemplateXML == false)
            {
                Log4netHelper.ErrorFormat("建筑物编码[{0}]的模板文件[{1}]不存在", buildingId, templateXMLPath);
                Console.WriteLine("建筑物编码[{0}]的模板文件[{1}]不存在", buildingId, templateXMLPath);
                return false;
            }
            Console.WriteLine(templateXMLPath);
            // The building directory is created before the data file is written.
            string buildingDirectory = DataFile.CreateBuildingDirectory(buildingId);

            XmlDocument buildingXMLDoc = new XmlDocument();
            try
            {
                
                buildingXMLDoc.Load(templateXMLPath);
                string curdate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // A template without root/common/CreateTime makes this line throw, and the catch
                // below turns that into a false result.
                buildingXMLDoc.SelectSingleNode("root/common/CreateTime").InnerText = curdate;

                //更改实时数据XML文件

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = new UTF8Encoding(true);
                settings.Indent = true;   
               
                using (XmlWriter writer = XmlWriter.Create(DataFile.BuildingXMLFilePath(buildingId), settings))
                {
                    buildingXMLDoc.Save(writer);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("模板文件[{0}]不是有效的XML", templateXMLPath);
                Log4netHelper.ErrorFormat("模板文件[{0}]不是有效的XML{1}", templateXMLPath, ex.Message);
                return false;
            }

            return true;

        }
    }
}
