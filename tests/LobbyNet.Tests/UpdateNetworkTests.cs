using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Belrevel.Lobby.Core;
using Xunit;

namespace LobbyNet.Tests
{
    /// <summary>UpdateNetworkManager on loopback only.</summary>
    public class UpdateNetworkTests
    {
        public UpdateNetworkTests()
        {
            WpfStandIn.Install();
        }

        [Fact]
        public void ABroadcastIsSentAndReceivedOnLoopback()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var manager = Start(((IPEndPoint)receiver.Client.LocalEndPoint).Port))
            {
                string failure = null;
                manager.OnFailure += message => failure = message;
                var received = receiver.ReceiveAsync();

                manager.SendBroadcast();

                Assert.True(received.Wait(5000));
                Assert.StartsWith("LOBBY|", Encoding.UTF8.GetString(received.Result.Buffer));
                Assert.Null(failure);
            }
        }

        /// <summary>A failure signs the user off, so no listener on the port is no failure.</summary>
        [Fact]
        public void NoListenerIsNoFailure()
        {
            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            using (var manager = Start(port))
            {
                string failure = null;
                manager.OnFailure += message => failure = message;

                manager.SendBroadcast();
                Task.Delay(200).Wait();
                manager.SendBroadcast();

                Assert.Null(failure);
            }
        }

        static UpdateNetworkManager Start(int port)
        {
            UpdateNetworkManager.BroadcastAddress = IPAddress.Loopback.ToString();
            UpdateNetworkManager.BroadcastPort = port;
            var manager = new UpdateNetworkManager();
            manager.Start();
            return manager;
        }
    }
}
