using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Belrevel.Lobby.Core
{
    /// <summary>
    /// Announces this lobby to the update peers of its network by one UDP datagram per
    /// SendBroadcast. The target comes from the appSettings UpdateBroadcastAddress and
    /// UpdateBroadcastPort; without them it is this machine (127.0.0.1). A socket error raises
    /// OnFailure, which signs the user off in the lobby window.
    /// </summary>
    public class UpdateNetworkManager : IDisposable
    {
        public static string BroadcastAddress { get; set; } = ConfigurationManager.AppSettings["UpdateBroadcastAddress"] ?? IPAddress.Loopback.ToString();

        public static int BroadcastPort { get; set; } = ReadPort(ConfigurationManager.AppSettings["UpdateBroadcastPort"]);

        UdpClient udpClient;

        public event Action<string> OnFailure;

        static int ReadPort(string value)
        {
            int port;
            return int.TryParse(value, out port) ? port : 15300;
        }

        public void Start()
        {
            try
            {
                udpClient = new UdpClient { EnableBroadcast = true };
            }
            catch (SocketException ex)
            {
                OnFailure?.Invoke(ex.Message);
            }
        }

        /// <summary>Datagram: "LOBBY|machine name".</summary>
        public void SendBroadcast()
        {
            var client = udpClient;
            if (client == null)
            {
                return;
            }
            try
            {
                var data = Encoding.UTF8.GetBytes("LOBBY|" + Environment.MachineName);
                client.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(BroadcastAddress), BroadcastPort));
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException ex)
            {
                OnFailure?.Invoke(ex.Message);
            }
        }

        public void Dispose()
        {
            var client = udpClient;
            udpClient = null;
            client?.Close();
        }
    }
}
