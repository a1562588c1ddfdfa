using AlbeTo;
using SuperSimpleTcp;
using System;
using System.Net;
using System.Net.Sockets;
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

        [Fact]
        public void LogInStateWithoutReplyThrows()
        {
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                SimpleTcpClient client = new SimpleTcpClient("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port);
                client.Connect();
                silent.AcceptTcpClient();
                Assert.Throws<Exception>(() => new LogInState().Run(client, CryptoTests.Client, "N01", "B01"));
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
