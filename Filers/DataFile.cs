/*
 * Builds the paths of a building's data under the program's base directory: the folder
 * Data/<buildingId>, the XML named after the building, and Energy.xml inside it. Only
 * CreateBuildingDirectory touches the disk.
 */
using System;
using System.IO;

namespace Filers
{
    /// <summary>
    /// 建筑物数据目录：程序目录下的Data/建筑物编码
    /// </summary>
    public class DataFile
    {
        public static string BuildingDirectory(string buildingId)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", buildingId);
        }

        public static string CreateBuildingDirectory(string buildingId)
        {
            // CreateDirectory also makes missing parent folders and does nothing when the folder
            // already exists.
            return Directory.CreateDirectory(BuildingDirectory(buildingId)).FullName;
        }

        public static string BuildingXMLFilePath(string buildingId)
        {
            return Path.Combine(BuildingDirectory(buildingId), buildingId + ".xml");
        }

        public static string EnergyXMLFilePath(string buildingId)
        {
            return Path.Combine(BuildingDirectory(buildingId), "Energy.xml");
        }
    }
}
