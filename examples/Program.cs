/*
 * Reads the link from the database and stops if that fails, then loads two file caches before
 * connecting, so the generators in the loop run after both loads. One TCP client serves every
 * device in turn, and each reply is read through Exchange, so a reply is whatever bytes arrive
 * during its one-second wait. For each device the zip upload is a fixed sequence: announce the
 * file, send the enveloped zip with no reply awaited, then send the finish frame carrying the md5
 * that Encode returned.
 */
using AlbeTo;
using DBConfigure;
using EnergyData;
using Filers;
using Models;
using Packagers;
using SuperSimpleTcp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Example
{
    /// <summary>
    /// One pass of the collector: configuration, login, building and energy files, upload, heartbeat.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Sends a frame and collects the reply bytes that arrive within a second, as LogInState does.
        /// </summary>
        private static byte[] Exchange(SimpleTcpClient client, byte[] frame)
        {
            List<byte> reply = new List<byte>();
            // The handler is added only for this exchange and removed after the wait, so any reply
            // bytes that arrive later than one second are not collected here.
            EventHandler<DataReceivedEventArgs> received = (sender, e) => reply.AddRange(e.Data);
            client.Events.DataReceived += received;
            client.Send(frame);
            Thread.Sleep(1000);
            client.Events.DataReceived -= received;
            return reply.ToArray();
        }

        public static void Main()
        {
            LinkInfo link;
            using (DBConfigureHelper helper = new DBConfigureHelper())
            {
                bool configured = helper.QueryConfigure(out link);
                Console.WriteLine("QueryConfigure: {0}", configured);
                if (!configured)
                    return;
            }
            LastValueFileCache.LoadCacheFromFile();
            SNoFileCache.LoadSNoFromFile();

            SimpleTcpClient client = new SimpleTcpClient(link.IP, link.Port);
            client.Connect();
            Console.WriteLine("Connected to {0}:{1}", link.IP, link.Port);
            // Holds the last device of the loop, whose ids the final notify uses.
            DeviceInfo device = null;
            foreach (DeviceInfo each in link.DeviceInfos)
            {
                device = each;
                Console.WriteLine("[{0}] LogIn: {1}", device.BuildingId, new LogInState().Run(client, link.CertThumbprint, device.NodeId, device.BuildingId) ? "pass" : "fail");
                Console.WriteLine("[{0}] BuildingXML.Generate: {1}", device.BuildingId, BuildingXML.Generate(device.BuildingId));
                Console.WriteLine("[{0}] EnergyDataXML.Generate: {1}", device.BuildingId, EnergyDataXML.Generate(device));
                // The zip is looked for beside the building folder, as Data/<buildingId>.zip, the
                // same name that FileCompression.CompressDirectory picks for an empty zip path.
                string zipPath = DataFile.BuildingDirectory(device.BuildingId) + ".zip";
                if (!File.Exists(zipPath))
                {
                    Console.WriteLine("[{0}] no zip to upload (the first run records the baseline)", device.BuildingId);
                    continue;
                }
                // Announces the zip's file name and its size in bytes before the zip itself is
                // sent.
                byte[] reply = Exchange(client, DataRequest.Encode(device.NodeId, device.BuildingId, Path.GetFileName(zipPath), new FileInfo(zipPath).Length));
                Console.WriteLine("[{0}] DataRequest: {1}", device.BuildingId, DataRequest.Decode(reply));
                string md5 = null;
                // Encode fills md5 through ref; the tests show it is the MD5 of the enveloped body
                // as sent, not of the zip file, and that value goes into the finish frame.
                client.Send(Packagers.EnergyData.Encode(zipPath, ref md5));
                Console.WriteLine("[{0}] EnergyData sent, md5 {1}", device.BuildingId, md5);
                reply = Exchange(client, DataFinish.Encode(device.NodeId, device.BuildingId, md5));
                Console.WriteLine("[{0}] DataFinish: {1} {2}", device.BuildingId, DataFinish.Decode(reply), System.Text.Encoding.UTF8.GetString(reply));
            }
            byte[] notifyReply = Exchange(client, Notify.Encode(device.NodeId, device.BuildingId));
            Console.WriteLine("Notify: {0}", Notify.Decode(notifyReply));
        }
    }
}
