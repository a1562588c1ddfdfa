/*
 * Exercises DBConfigureHelper.QueryConfigure and RWGwConfig against real files in the test output
 * directory. Each database test rebuilds jnEnergy.db from jnEnergy.sql, inserts link, device and
 * point rows, and checks how the link, its devices and their tag lists come back. The gateway test
 * edits gw.config in place and restores the shipped text in finally, so a failing assertion does
 * not leave the file changed.
 */
using AlbeTo;
using DBConfigure;
using Models;
using System;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace Tests
{
    public class ConfigurationTests
    {
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// A fresh jnEnergy.db from the shipped schema, then each row as SQL with @p0.. parameters.
        /// </summary>
        private static void MakeDatabase(params object[][] rows)
        {
            // Clearing the pools releases pooled connections to the old database file before it is
            // deleted; File.Delete does nothing when the file is absent.
            SQLiteConnection.ClearAllPools();
            File.Delete(Path.Combine(Dir, "jnEnergy.db"));
            using (SQLiteConnection connection = new SQLiteConnection($"data source={Path.Combine(Dir, "jnEnergy.db")};version=3;"))
            {
                connection.Open();
                new SQLiteCommand(File.ReadAllText(Path.Combine(Dir, "jnEnergy.sql")), connection).ExecuteNonQuery();
                foreach (object[] row in rows)
                {
                    SQLiteCommand command = new SQLiteCommand((string)row[0], connection);
                    // Element 0 of a row is the SQL and the rest bind in order, so row[1] becomes
                    // @p0 and row[2] @p1; { Link, 1, ... } binds id = 1.
                    for (int i = 1; i < row.Length; i++)
                        command.Parameters.AddWithValue("@p" + (i - 1), row[i]);
                    command.ExecuteNonQuery();
                }
            }
        }

        private const string Link = "INSERT INTO JNlink(id, CertThumbprint, IP, Port) VALUES (@p0, @p1, @p2, @p3)";
        private const string Device = "INSERT INTO JNDevice(id, linkid, buildingId, nodeId) VALUES (@p0, @p1, @p2, @p3)";
        private const string Point = "INSERT INTO JNPoint(deviceid, tagId, energyItemCode) VALUES (@p0, @p1, @p2)";

        private static bool Query(out LinkInfo link)
        {
            using (DBConfigureHelper helper = new DBConfigureHelper())
                return helper.QueryConfigure(out link);
        }

        [Fact]
        public void QueryConfigureReadsTheWholeLink()
        {
            MakeDatabase(new object[] { Link, 1, CryptoTests.Client, "127.0.0.1", 9000 },
                new object[] { Device, 1, 1, "B01", "N01" }, new object[] { Device, 2, 1, "B02", "N02" },
                new object[] { Point, 1, "T1", "01000" }, new object[] { Point, 1, "T2", "02000" },
                new object[] { Point, 2, "T3", "01000" });
            Assert.True(Query(out LinkInfo link));
            Assert.Equal(new object[] { 1, CryptoTests.Client, "127.0.0.1", 9000 }, new object[] { link.Id, link.CertThumbprint, link.IP, link.Port });
            Assert.Equal(new[] { "B01", "B02" }, link.DeviceInfos.ConvertAll(d => d.BuildingId));
            Assert.Equal("N02", link.DeviceInfos[1].NodeId);
            // Only device 1's points, T1 and T2, belong to B01; T3 belongs to device 2, which is
            // why that device has a single tag.
            Assert.Equal(new[] { "T1:01000", "T2:02000" }, link.DeviceInfos[0].TagInfos.ConvertAll(t => t.TagId + ":" + t.EnergyItemCode));
            Assert.Single(link.DeviceInfos[1].TagInfos);
        }

        [Fact]
        public void QueryConfigureFailures()
        {
            // With two links the test expects link 2, which is the later row and the only one a
            // device points to.
            MakeDatabase(new object[] { Link, 1, "AA", "127.0.0.1", 9000 }, new object[] { Link, 2, "BB", "127.0.0.2", 9001 }, new object[] { Device, 1, 2, "B01", "N01" });
            Assert.True(Query(out LinkInfo link));
            Assert.Equal(2, link.Id);
            Assert.Equal("127.0.0.2:9001", link.IP + ":" + link.Port);

            // An empty database gives false.
            MakeDatabase();
            Assert.False(Query(out link));

            // A link with no devices gives false, yet the asserts below show its fields are still
            // filled.
            MakeDatabase(new object[] { Link, 3, "CC", "127.0.0.1", 9002 });
            Assert.False(Query(out link));
            Assert.Equal(3, link.Id);
            Assert.Equal("CC", link.CertThumbprint);
        }

        [Fact]
        public void GatewayUrlInGwConfig()
        {
            string path = Path.Combine(Dir, "gw.config");
            string shipped = File.ReadAllText(path);
            try
            {
                // SetGwDAXmlUrl writes to the file that readGwDAXmlUrl reads. Once gw.config is
                // gone, the existence check gives false and the read gives null rather than
                // throwing.
                Assert.True(RWGwConfig.DAXMLExist());
                Assert.Equal("http://127.0.0.1:8080/soap", RWGwConfig.readGwDAXmlUrl());
                Assert.True(RWGwConfig.SetGwDAXmlUrl("http://127.0.0.1:8081/soap"));
                Assert.Equal("http://127.0.0.1:8081/soap", RWGwConfig.readGwDAXmlUrl());
                File.Delete(path);
                Assert.False(RWGwConfig.DAXMLExist());
                Assert.Null(RWGwConfig.readGwDAXmlUrl());
            }
            finally
            {
                File.WriteAllText(path, shipped);
            }
        }
    }
}
