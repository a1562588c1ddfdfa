/*
 * Exercises building XML generation, gateway reads and energy XML output against a process started
 * from the test output folder. StandIn launches a process and blocks until it prints a line.
 * GatewayFixture points that process at values.txt, and xUnit shares one fixture across all tests
 * of EnergyDataTests, so each test rewrites the file before it reads. Template files under
 * Templates decide whether BuildingXML.Generate succeeds. EnergyXmlOverThreePasses chains
 * BuildingXML, EnergyDataXML and the two file caches across successive passes.
 */
using EnergyData;
using Filers;
using Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts a stand-in from stubs/ beside the tests and waits for its first line.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly Process process;

        /// <summary>
        /// Redirecting standard output needs UseShellExecute false. Reading one line makes the
        /// constructor wait until the child has written its first output line. If the process ends
        /// without output, ReadLine returns null and the constructor returns anyway.
        /// </summary>
        public StandIn(string arguments)
        {
            process = Process.Start(new ProcessStartInfo("mono", arguments) { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // Kill ends the process when xUnit disposes the fixture after the class's tests.
            process.Kill();
        }
    }

    /// <summary>
    /// The OPC XML-DA gateway stand-in at the shipped gw.config URL, with its values file.
    /// </summary>
    public class GatewayFixture : StandIn
    {
        public static readonly string ValuesFile = Path.Combine(Dir, "values.txt");

        /// <summary>
        /// The path is quoted so that a base directory containing spaces stays one argument.
        /// </summary>
        public GatewayFixture() : base($"OpcGateway.exe \"{ValuesFile}\"")
        {
        }
    }

    public class EnergyDataTests : IClassFixture<GatewayFixture>
    {
        private static readonly string Dir = StandIn.Dir;

        /// <summary>
        /// Writes Templates/&lt;buildingId&gt;.xml under the base directory, creating the folder
        /// first; the tests below rely on BuildingXML.Generate finding the template there.
        /// </summary>
        private static void Template(string buildingId, string text)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "Templates"));
            File.WriteAllText(Path.Combine(Dir, "Templates", buildingId + ".xml"), text);
        }

        private const string TemplateXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><common><CreateTime>2000-01-01 00:00:00</CreateTime></common></root>";

        [Fact]
        public void BuildingXMLFromTemplate()
        {
            // With neither a template nor a building folder, Generate must report false and leave
            // no folder behind.
            File.Delete(Path.Combine(Dir, "Templates", "B10.xml"));
            FileHelper.DeleteFileFolder(DataFile.BuildingDirectory("B10"));
            Assert.False(BuildingXML.Generate("B10"));
            Assert.False(Directory.Exists(DataFile.BuildingDirectory("B10")));

            Template("B10", TemplateXml);
            Assert.True(BuildingXML.Generate("B10"));
            XmlDocument written = new XmlDocument();
            written.Load(DataFile.BuildingXMLFilePath("B10"));
            DateTime created = DateTime.Parse(written.SelectSingleNode("root/common/CreateTime").InnerText);
            // The template's year-2000 CreateTime must be replaced by the current time, to within
            // a minute.
            Assert.True((DateTime.Now - created).TotalMinutes < 1);

            Template("B11", "not xml");
            Assert.False(BuildingXML.Generate("B11"));
        }

        [Fact]
        public void ReadDataInRequestOrder()
        {
            // T9 is absent from the values file, so it comes back with GoodQuality false. Results
            // follow the requested order, not the file's, and values keep their text as written.
            File.WriteAllText(GatewayFixture.ValuesFile, "T1=100\nT2=50.5\n");
            OPCData[] datas = ReadDatas.ReadData(new[] { "T2", "T9", "T1" });
            Assert.Equal(new[] { "T2", "T9", "T1" }, Array.ConvertAll(datas, d => d.OPCName));
            Assert.Equal(new[] { true, false, true }, Array.ConvertAll(datas, d => d.GoodQuality));
            Assert.Equal("50.5", datas[0].OPCValue);
            Assert.Equal("100", datas[2].OPCValue);
        }

        [Fact]
        public void EnergyXmlOverThreePasses()
        {
            // Deleting both cache files and the zip makes both caches start empty.
            foreach (string file in new[] { "JNCache.xml", "SNoCache.txt" })
                File.Delete(Path.Combine(Dir, file));
            File.Delete(DataFile.BuildingDirectory("B01") + ".zip");
            Template("B01", TemplateXml);
            DeviceInfo device = new DeviceInfo { BuildingId = "B01", NodeId = "N01" };
            // EnergyItemCode is "0", then the tag's digit, then "000": T1 gives 01000 and T3 gives
            // 03000.
            device.TagInfos = new[] { "T1", "T2", "T3" }.Select(t => new TagInfo { TagId = t, EnergyItemCode = "0" + t[1] + "000" }).ToList();
            LastValueFileCache.LoadCacheFromFile();
            SNoFileCache.LoadSNoFromFile();

            File.WriteAllText(GatewayFixture.ValuesFile, "T1=100\nT2=50\nT3=10\n");
            BuildingXML.Generate("B01");
            EnergyDataXML.Generate(device);
            // After the first pass the building folder no longer exists, and T1's cached last
            // value is 100.
            Assert.False(Directory.Exists(DataFile.BuildingDirectory("B01")));
            Assert.True(LastValueFileCache.SearchTag("T1", out CacheData cached));
            Assert.Equal(100, cached.TagValue);

            File.WriteAllText(GatewayFixture.ValuesFile, "T1=120\nT2=40\n");
            BuildingXML.Generate("B01");
            EnergyDataXML.Generate(device);
            XmlDocument energy = new XmlDocument();
            energy.Load(DataFile.EnergyXMLFilePath("B01"));
            XmlNodeList results = energy.SelectNodes("root/data/Build[@id='B01']/EnergyItemHourResult");
            Assert.Equal(3, results.Count);
            string[] Field(string name) => results.Cast<XmlNode>().Select(r => r[name].InnerText).ToArray();
            string SNo() => File.ReadAllText(Path.Combine(Dir, "SNoCache.txt")).Trim('\uFEFF', '\r', '\n');
            // IDs start at 4, so three numbers were taken before this pass. T1 rose from 100 to
            // 120, giving 20. T2 fell from 50 to 40 and T3 has no reading; both give 0.0000 with
            // state 1. T3's cached value stays 10 because no new reading replaced it.
            Assert.Equal(new[] { "B012000000004", "B012000000005", "B012000000006" }, Field("F_HourResultID"));
            Assert.Equal(new[] { "20.0000", "0.0000", "0.0000" }, Field("F_HourValue"));
            // The equivalent value is the delta of 20 times 0.1229, rounded to four decimal
            // places.
            Assert.Equal(string.Format("{0:F4}", Math.Round(20 * 0.1229, 4)), Field("F_HourEquValue")[0]);
            Assert.Equal(new[] { "0", "1", "1" }, Field("F_State"));
            Assert.True(File.Exists(DataFile.BuildingDirectory("B01") + ".zip"));
            // The serial file holds 7, one past the last ID, 6.
            Assert.Equal("7", SNo());
            Assert.True(LastValueFileCache.SearchTag("T3", out cached));
            Assert.Equal(10, cached.TagValue);

            // A pass with only bad readings still writes results, so their numbers are kept used.
            File.WriteAllText(GatewayFixture.ValuesFile, "");
            BuildingXML.Generate("B01");
            EnergyDataXML.Generate(device);
            // Three more numbers, 7 to 9, are consumed, leaving 10.
            Assert.Equal("10", SNo());
        }
    }
}
