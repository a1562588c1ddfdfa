/*
 * Loads a link configuration from the SQLite file jnEnergy.db in the application's base directory,
 * through one connection that the constructor opens and Dispose closes. QueryConfigure reads the
 * link first, then the devices bound to that link's id, then the tags of each device, and builds
 * one LinkInfo tree from them. The individual query methods can also be called on their own while
 * the connection is open.
 */
using LogsLibrary;
using Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace DBConfigure
{
    public class DBConfigureHelper : IDisposable
    {
        private static string dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jnEnergy.db");

        private SQLiteConnection m_dbConnection;
        private string connstr = $"data source={dbPath};version=3;";

        /// <summary>
        /// Opens the connection at once, so creating this object fails if the database cannot be
        /// opened. Every query reuses this connection, so callers should dispose the helper when
        /// they are done.
        /// </summary>
        public DBConfigureHelper()
        {
            Log4netHelper.InfoFormat("配置数据库:{0}",connstr);
            m_dbConnection = new SQLiteConnection(connstr);
            m_dbConnection.Open();
        }

        public void Dispose()
        {
            m_dbConnection.Close();
        }

        /// <summary>
        /// Returns false when there is no link row or when the link has no devices. In either case
        /// the caller may still receive a partly filled LinkInfo.
        /// </summary>
        public bool QueryConfigure(out LinkInfo linkInfo)
        {
            linkInfo = new LinkInfo();
            bool linkQuery = QueryLink(out LinkInfo outLink);
            if (!linkQuery) return false;
            // linkInfo and outLink are the same object, so the DeviceInfos and tags assigned below
            // still reach the caller.
            linkInfo = outLink;
            outLink.DeviceInfos = QueryDevice(outLink.Id);
            if (outLink.DeviceInfos.Count == 0) return false;
            foreach (var device in outLink.DeviceInfos)
            {
                device.TagInfos = QueryTag(device.Id);
            }
            return true;
        }

        public List<TagInfo> QueryTag(int deviceId)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd.Connection = m_dbConnection;
            // The device id is passed as a bound parameter rather than spliced into the SQL text.
            sqlCmd.CommandText = "SELECT tagId,energyItemCode FROM JNPoint WHERE deviceid = @deviceId;";
            sqlCmd.Parameters.AddWithValue("@deviceId", deviceId);
            List<TagInfo> tagList = new List<TagInfo>();
            SQLiteDataReader reader = sqlCmd.ExecuteReader();
            while (reader.Read())
            {
                TagInfo tag = new TagInfo();
                tag.TagId = reader.GetString(0);
                tag.EnergyItemCode = reader.GetString(1);
                tagList.Add(tag);
            }
            reader.Close();
            return tagList;
        }

        public List<DeviceInfo> QueryDevice(int linkId)
        {
            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd.Connection = m_dbConnection;
            sqlCmd.CommandText = "SELECT id,buildingId,nodeId FROM JNDevice WHERE linkid = @linkId;";
            sqlCmd.Parameters.AddWithValue("@linkId", linkId);
            List<DeviceInfo> deviceList = new List<DeviceInfo>();
            SQLiteDataReader reader = sqlCmd.ExecuteReader();
            while (reader.Read())
            {
                DeviceInfo device = new DeviceInfo();
                device.Id = reader.GetInt32(0);
                device.BuildingId = reader.GetString(1);
                device.NodeId = reader.GetString(2);
                deviceList.Add(device);
            }
            reader.Close();
            return deviceList;
        }

        public bool QueryLink(out LinkInfo link)
        {
            link = new LinkInfo();
            SQLiteCommand sqlCmd = new SQLiteCommand();
            sqlCmd.Connection = m_dbConnection;
            bool bFlag = false;
            sqlCmd.CommandText = "SELECT id,CertThumbprint,IP,Port FROM JNlink";
            SQLiteDataReader reader = sqlCmd.ExecuteReader();
            // Each row overwrites the same LinkInfo, so with several JNlink rows the last one read
            // wins. bFlag becomes true only if at least one row exists.
            while (reader.Read())
            {
                link.Id = reader.GetInt32(0);
                link.CertThumbprint = reader.GetString(1);
                link.IP = reader.GetString(2);
                link.Port = reader.GetInt32(3);
                bFlag = true;
            }
            reader.Close();
            return bFlag;
        }
    }
}
