/*
 * Opens a UDP socket on the port UpdateNetworkManager broadcasts to and keeps one receive pending
 * at a time. Each callback logs the datagram and then starts the next receive. Dispose closes the
 * socket; the pending receive then ends with ObjectDisposedException, which is swallowed, and the
 * loop stops.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Belrevel.Lobby.Core.UDP
{
    /// <summary>
    /// Listens for the update peers' UDP datagrams on the UpdateBroadcastPort, at the appSettings
    /// UpdateListenAddress (127.0.0.1 without it), and logs each peer heard.
    /// </summary>
    public class NetworkDataService : IDisposable
    {
        UdpClient udpClient;

        public void Start()
        {
            var address = IPAddress.Parse(ConfigurationManager.AppSettings["UpdateListenAddress"] ?? IPAddress.Loopback.ToString());
            udpClient = new UdpClient(new IPEndPoint(address, UpdateNetworkManager.BroadcastPort));
            udpClient.BeginReceive(Receive, udpClient);
        }

        void Receive(IAsyncResult result)
        {
            var client = (UdpClient)result.AsyncState;
            try
            {
                // A placeholder that EndReceive replaces with the sender's address and port.
                var peer = new IPEndPoint(IPAddress.Any, 0);
                var data = client.EndReceive(result, ref peer);
                Logger.Debug(string.Format("Update peer {0}: {1}", peer, Encoding.UTF8.GetString(data)));
                // The next receive is started only after a successful one, so a SocketException
                // ends the listening.
                client.BeginReceive(Receive, client);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException ex)
            {
                Logger.Error(ex);
            }
        }

        public void Dispose()
        {
            udpClient?.Close();
        }
    }
}
