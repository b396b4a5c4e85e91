namespace Belrevel.Common.Clients {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net.Sockets;
	using System.Threading;
	using Belrevel.Common.IO;
	using Belrevel.Common.Networks;

	/// <summary>
	/// A TCP connection to a service: responses complete the future of the request with the same
	/// id, and pushes (id 0, or an id nobody waits for) go to the module registered for their
	/// module number. When the connection ends, pending futures fail and HandleCleanUp runs.
	/// </summary>
	public class NetworkSessionClient : IDisposable {
		readonly Dictionary<long, Future<NetworkRequest>> pending = new Dictionary<long, Future<NetworkRequest>>();
		NetworkSession session;

		public ServiceRegister ServiceRegister { get; } = new ServiceRegister();

		/// <summary>
		/// serverName is the third part of the message URL ("port;host;name"); the plain TCP
		/// connection made here does not use it.
		/// </summary>
		public Future Connect(string host, int port, string serverName) {
			var future = new Future();
			var tcpClient = new TcpClient();
			tcpClient.ConnectAsync(host, port).ContinueWith(task => {
				if (task.Exception != null) {
					tcpClient.Close();
					future.Complete(task.Exception.GetBaseException());
					return;
				}
				var connected = new NetworkSession(tcpClient);
				lock (pending) {
					session = connected;
				}
				new Thread(() => ReadLoop(connected)) { IsBackground = true, Name = "NetworkSessionClient" }.Start();
				future.Complete(null);
			});
			return future;
		}

		internal Future<NetworkRequest> SendRequest(NetworkRequest request) {
			var future = new Future<NetworkRequest>();
			NetworkSession current;
			lock (pending) {
				current = session;
				if (current != null) {
					pending[request.ID] = future;
				}
			}
			if (current == null) {
				future.Complete(new InvalidOperationException("Not connected"));
				return future;
			}
			try {
				current.Send(request);
			} catch (Exception ex) {
				lock (pending) {
					pending.Remove(request.ID);
				}
				future.Complete(ex);
			}
			return future;
		}

		void ReadLoop(NetworkSession readSession) {
			try {
				byte[] body;
				while ((body = Frames.Read(readSession.Stream)) != null) {
					Dispatch(readSession, NetworkRequest.FromFrame(body));
				}
			} catch (Exception ex) {
				Trace.TraceInformation("Connection ended: {0}", ex.Message);
			}
			HandleCleanUp(readSession);
		}

		void Dispatch(NetworkSession readSession, NetworkRequest message) {
			Future<NetworkRequest> future = null;
			lock (pending) {
				if (message.ID != 0 && pending.TryGetValue(message.ID, out future)) {
					pending.Remove(message.ID);
				}
			}
			if (future != null) {
				future.SetResult(message);
				return;
			}
			var module = ServiceRegister.NetworkModuleRegister.Find(message.Module);
			if (module == null) {
				Trace.TraceWarning("No module {0} for action {1}", message.Module, message.Action);
				return;
			}
			try {
				module.Process(this, message.Action, readSession, message);
			} catch (Exception ex) {
				Trace.TraceError("Module {0} failed on action {1}: {2}", message.Module, message.Action, ex);
			}
		}

		/// <summary>
		/// Runs once when a connection ends: closes it and fails the requests still waiting.
		/// </summary>
		protected virtual void HandleCleanUp(NetworkSession networkSession) {
			List<Future<NetworkRequest>> failed;
			lock (pending) {
				if (session == networkSession) {
					session = null;
				}
				failed = pending.Values.ToList();
				pending.Clear();
			}
			networkSession?.Close();
			var exception = new IOException("Connection closed");
			foreach (var future in failed) {
				future.Complete(exception);
			}
		}

		/// <summary>Closes the connection; its cleanup then runs on the read thread.</summary>
		public void Dispose() {
			NetworkSession current;
			lock (pending) {
				current = session;
			}
			current?.Close();
		}
	}
}
