/*
 * One TCP connection: sends requests as frames on its stream and closes the client.
 */
namespace Belrevel.Common.Networks {
	using System.IO;
	using System.Net.Sockets;
	using Belrevel.Common.IO;

	/// <summary>
	/// One TCP connection of a NetworkSessionClient.
	/// </summary>
	public class NetworkSession {
		readonly TcpClient tcpClient;

		internal NetworkSession(TcpClient tcpClient) {
			this.tcpClient = tcpClient;
			// GetStream throws unless the TcpClient is already connected, so only a connected
			// client can make a session.
			Stream = tcpClient.GetStream();
		}

		internal Stream Stream { get; }

		internal void Send(NetworkRequest request) {
			Frames.Write(Stream, request.ToFrame());
		}

		internal void Close() {
			tcpClient.Close();
		}
	}
}
