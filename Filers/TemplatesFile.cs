/*
 * Reports whether Templates/<buildingId>.xml exists under the program directory, handing back that
 * path through the out parameter whether or not it does.
 */
using System;
using System.IO;

namespace Filers
{
    /// <summary>
    /// 建筑物模板文件：程序目录下的Templates/建筑物编码.xml
    /// </summary>
    public class TemplatesFile
    {
        public static bool BuildingTemplateXMLExist(string buildingId, out string templateXMLPath)
        {
            templateXMLPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", buildingId + ".xml");
            return File.Exists(templateXMLPath);
        }
    }
}
