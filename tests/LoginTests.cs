/*
 * Tests LogInState.Run against a platform process on port 9001 and against in-test listeners that
 * control the reply's timing. PlatformFixture starts the platform through StandIn with
 * CryptoTests.Platform as its argument. OverOwnListener hands each test a connected client and the
 * accepted server stream.
 */
using AlbeTo;
using SuperSimpleTcp;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class PlatformFixture : StandIn
    {
        public const int Port = 9001;

        public PlatformFixture() : base($"Platform.exe {Port} {CryptoTests.Platform}")
        {
        }
    }

    public class LoginTests : IClassFixture<PlatformFixture>
    {
        [Fact]
        public void LogInStateAgainstThePlatform()
        {
            SimpleTcpClient client = new SimpleTcpClient("127.0.0.1", PlatformFixture.Port);
            client.Connect();
            Assert.True(new LogInState().Run(client, CryptoTests.Client, "N01", "B01"));
        }

        /// <summary>
        /// Runs a test with a client connected to a listener of its own, and the listener's end.
        /// </summary>
        private static void OverOwnListener(Action<SimpleTcpClient, NetworkStream> test)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            // Connect completes into the listener's backlog before AcceptTcpClient runs, and
            // finally stops the listener even when the test throws.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                SimpleTcpClient client = new SimpleTcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                client.Connect();
                test(client, listener.AcceptTcpClient().GetStream());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void LogInStateJoinsAReplyInTwoParts()
        {
            byte[] reply = CryptoTests.Sign(CryptoTests.Platform, "<root><id_validate><result>pass</result></id_validate></root>");
            OverOwnListener((client, stream) =>
            {
                Task.Run(() =>
                {
                    // The server reads the login request, then sends the reply from
                    // CryptoTests.Sign in two writes 300 ms apart, so Run must join data from more
                    // than one receive.
                    stream.Read(new byte[8192], 0, 8192);
                    stream.Write(reply, 0, 100);
                    Thread.Sleep(300);
                    stream.Write(reply, 100, reply.Length - 100);
                });
                Assert.True(new LogInState().Run(client, CryptoTests.Client, "N01", "B01"));
            });
        }

        [Fact]
        public void LogInStateWithoutReplyThrows()
        {
            // The listener never writes. Assert.Throws requires Run to throw exactly Exception,
            // not a subclass.
            OverOwnListener((client, silent) => Assert.Throws<Exception>(() => new LogInState().Run(client, CryptoTests.Client, "N01", "B01")));
        }
    }
}
