/*
 * Points UpdateNetworkManager's static broadcast address and port at a loopback UDP receiver, then
 * checks that one SendBroadcast arrives with a LOBBY| prefix and raises no OnFailure.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Belrevel.Lobby.Core;
using Xunit;

namespace LobbyNet.Tests
{
    /// <summary>UpdateNetworkManager on loopback only.</summary>
    public class UpdateNetworkTests
    {
        [Fact]
        public void ABroadcastIsSentAndReceivedOnLoopback()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndPoint.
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

        static UpdateNetworkManager Start(int port)
        {
            // Both settings are static, so they must be set before the manager is built and stay
            // set afterwards.
            UpdateNetworkManager.BroadcastAddress = IPAddress.Loopback.ToString();
            UpdateNetworkManager.BroadcastPort = port;
            var manager = new UpdateNetworkManager();
            manager.Start();
            return manager;
        }
    }
}
