/*
 * Performs a login handshake over an already-connected TCP client: it sends an encoded login
 * message, collects every byte received during a fixed two-second window, and decodes the
 * collected bytes into a login result. The receive handler runs on the client's event thread, so
 * both sides lock the shared buffer.
 */
using Packagers;
using SuperSimpleTcp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AlbeTo
{
    public class LogInState
    {
        private List<byte> buffer = new List<byte>(4096);

        public bool Run(SimpleTcpClient client, string SignerCert, string nodeId, string buildingId)
        {
            buffer.Clear();
            byte[] login = LogIn.Encode(SignerCert, nodeId, buildingId);
            client.Events.DataReceived += Events_DataReceived;
            try
            {
                client.Send(login);
                // The reply must arrive within this window; bytes that arrive after the handler is
                // removed are not collected.
                Thread.Sleep(2000);
            }
            finally
            {
                // Unsubscribing, also when Send throws, stops repeated calls from stacking handlers
                // on the same client.
                client.Events.DataReceived -= Events_DataReceived;
            }
            lock (buffer)
            {
                if (buffer.Count == 0)
                {
                    throw new Exception("没有收到登录验证消息");
                }
                return LogIn.Decode(buffer.ToArray());
            }
        }

        private void Events_DataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (buffer)
            {
                buffer.AddRange(e.Data);
            }
        }
    }
}
