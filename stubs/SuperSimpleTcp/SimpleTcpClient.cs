// Stand-in for the SuperSimpleTcp package, which NuGet does not serve here: only the members
// that AlbeTo.LogInState and the example call, over System.Net.Sockets.
using System;
using System.Net.Sockets;
using System.Threading;

namespace SuperSimpleTcp
{
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(ArraySegment<byte> data)
        {
            Data = data;
        }

        /// <summary>
        /// The bytes of one receive: a segment of the client's receive buffer, valid during the event.
        /// </summary>
        public ArraySegment<byte> Data { get; }
    }

    public class SimpleTcpClientEvents
    {
        public event EventHandler<DataReceivedEventArgs> DataReceived;

        internal void HandleDataReceived(object sender, DataReceivedEventArgs args)
        {
            DataReceived?.Invoke(sender, args);
        }
    }

    public class SimpleTcpClient
    {
        private readonly string _ip;
        private readonly int _port;
        private TcpClient _client;

        public SimpleTcpClient(string ip, int port)
        {
            _ip = ip;
            _port = port;
        }

        public SimpleTcpClientEvents Events { get; } = new SimpleTcpClientEvents();

        public void Connect()
        {
            _client = new TcpClient();
            _client.Connect(_ip, _port);
            new Thread(ReceiveLoop) { IsBackground = true }.Start();
        }

        public void Send(byte[] data)
        {
            _client.GetStream().Write(data, 0, data.Length);
        }

        private void ReceiveLoop()
        {
            byte[] buffer = new byte[65536];
            try
            {
                int read;
                while ((read = _client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                {
                    Events.HandleDataReceived(this, new DataReceivedEventArgs(new ArraySegment<byte>(buffer, 0, read)));
                }
            }
            catch (Exception)
            {
                // The connection closed; nothing more arrives.
            }
        }
    }
}
