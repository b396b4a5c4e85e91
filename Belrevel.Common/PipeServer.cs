/*
 * Runs a named-pipe server on a background thread. Each accepted connection becomes a PipeClient
 * with its own read thread, which turns incoming frames into events until the pipe ends; that
 * thread then drops the client and raises OnClientStopped. The accept, read and send threads share
 * the clients list, and it is only touched under its lock. Outgoing messages are one frame of a
 * type byte plus payload, sent either to one client or to every connected one. Dispose stops
 * accepting and closes each client.
 */
namespace Belrevel.Common {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Pipes;
	using System.Threading;
	using Belrevel.Common.IO;
	using Belrevel.Common.Models;
	using Belrevel.Common.Networks;

	/// <summary>
	/// Named-pipe server through which the lobby talks to the games it starts. Every message is
	/// one frame (see Frames) whose first byte is its PipeMessageType and whose rest is the payload:
	/// a long as int64, a string as in Frames, a model as NetworkDataStruct.Serialize.
	/// </summary>
	public class PipeServer : IDisposable {
		readonly string pipeName;
		readonly List<PipeClient> clients = new List<PipeClient>();
		/// <summary>
		/// Latest instance made by the accept loop; Dispose disposes it along with the clients.
		/// </summary>
		NamedPipeServerStream listening;
		int lastClientID;
		/// <summary>
		/// Volatile because Dispose sets it on one thread while the accept and read threads check
		/// it; failures seen after disposing are not reported.
		/// </summary>
		volatile bool disposed;

		public PipeServer(string pipeName) {
			this.pipeName = pipeName;
		}

		/// <summary>
		/// Every event is raised on the accept thread or on a client's read thread, never on the
		/// thread that called Start.
		/// </summary>
		public event Action<string> OnFailure;
		public event Action OnStarted;
		public event Action<PipeClient> OnConnected;
		public event Action<PipeClient> OnClientStopped;
		public event Action<PipeClient, long> OnClientPointsReceived;
		public event Action<PipeClient, long> OnCreditAckReceive;
		/// <summary>The argument is the game's mutex name.</summary>
		public event Action<PipeClient, string> OnClientRequestSessionInfoReceived;
		public event Action<PipeClient, string> OnSpecialEventMessageReceived;
		public event Action<PipeClient, WindowStateMessage> OnWindowStateReceived;

		public void Start() {
			new Thread(AcceptLoop) { IsBackground = true, Name = "PipeServer " + pipeName }.Start();
		}

		void AcceptLoop() {
			OnStarted?.Invoke();
			while (!disposed) {
				PipeClient client;
				try {
					// MaxAllowedServerInstances lets a new instance wait for the next game while
					// earlier clients stay connected.
					listening = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
					listening.WaitForConnection();
					client = new PipeClient(Interlocked.Increment(ref lastClientID), listening);
				} catch (Exception ex) {
					if (!disposed) {
						OnFailure?.Invoke(ex.Message);
					}
					// Any accept failure ends the loop for good; no more connections are taken,
					// though existing clients keep running.
					return;
				}
				lock (clients) {
					clients.Add(client);
				}
				OnConnected?.Invoke(client);
				new Thread(() => ReadLoop(client)) { IsBackground = true }.Start();
			}
		}

		void ReadLoop(PipeClient client) {
			try {
				byte[] frame;
				// A null frame ends the loop, as does an exception; either way the client is
				// removed, closed and reported stopped.
				while ((frame = Frames.Read(client.Stream)) != null) {
					Dispatch(client, frame);
				}
			} catch (Exception ex) {
				if (!disposed) {
					OnFailure?.Invoke(ex.Message);
				}
			}
			lock (clients) {
				clients.Remove(client);
			}
			client.Close();
			OnClientStopped?.Invoke(client);
		}

		void Dispatch(PipeClient client, byte[] frame) {
			// The reader starts after the type byte, so for a 9-byte Points frame it holds exactly
			// the 8 bytes of one int64.
			using (var reader = new BinaryReader(new MemoryStream(frame, 1, frame.Length - 1))) {
				switch ((PipeMessageType) frame[0]) {
					case PipeMessageType.Points:
						OnClientPointsReceived?.Invoke(client, reader.ReadInt64());
						break;
					case PipeMessageType.CreditAck:
						OnCreditAckReceive?.Invoke(client, reader.ReadInt64());
						break;
					case PipeMessageType.RequestSessionInfo:
						OnClientRequestSessionInfoReceived?.Invoke(client, Frames.ReadString(reader));
						break;
					case PipeMessageType.SpecialEvent:
						OnSpecialEventMessageReceived?.Invoke(client, Frames.ReadString(reader));
						break;
					case PipeMessageType.WindowState:
						// frame.Length - 1 is all the rest of the frame, so the model gets the
						// whole payload.
						OnWindowStateReceived?.Invoke(client, NetworkDataStruct.Deserialize<WindowStateMessage>(reader.ReadBytes(frame.Length - 1)));
						break;
					default:
						// An unknown type is reported but does not close the client; reading goes
						// on with the next frame.
						OnFailure?.Invoke("Unknown pipe message " + frame[0]);
						break;
				}
			}
		}

		void SendToAll(PipeMessageType type, Action<BinaryWriter> write) {
			PipeClient[] all;
			lock (clients) {
				// Sending from a copy keeps the lock free during pipe writes and lets read threads
				// remove clients meanwhile.
				all = clients.ToArray();
			}
			foreach (var client in all) {
				client.Send(type, write);
			}
		}

		public void SendQuit() {
			SendToAll(PipeMessageType.Quit, w => { });
		}

		public void SendPause() {
			SendToAll(PipeMessageType.Pause, w => { });
		}

		public void SendPoints(long points) {
			SendToAll(PipeMessageType.Points, w => w.Write(points));
		}

		public void SendAnnouncement(string message) {
			SendToAll(PipeMessageType.Announcement, w => Frames.WriteString(w, message));
		}

		public void SendCreditAckMessage(long id) {
			SendToAll(PipeMessageType.CreditAck, w => w.Write(id));
		}

		public void SendPopUpMessage(PopUpMessage message) {
			// Models go as their serialized bytes with no length in front, so a model must be the
			// last thing in its frame.
			SendToAll(PipeMessageType.PopUp, w => w.Write(message.Serialize()));
		}

		public void SendSyncTimeToAllClient(SyncTimeMessage message) {
			SendToAll(PipeMessageType.SyncTime, w => w.Write(message.Serialize()));
		}

		public void SendSyncTime(PipeClient client, SyncTimeMessage message) {
			client.Send(PipeMessageType.SyncTime, w => w.Write(message.Serialize()));
		}

		public void SendGameSetting(PipeClient client, string json) {
			client.Send(PipeMessageType.GameSetting, w => Frames.WriteString(w, json));
		}

		/// <summary>Payload: the game hash as a string, then the session info.</summary>
		public void SendSessionInfo(PipeClient client, SessionInfo sessionInfo, string gameHash) {
			client.Send(PipeMessageType.SessionInfo, w => {
				Frames.WriteString(w, gameHash);
				w.Write(sessionInfo.Serialize());
			});
		}

		public void SendLuckyDrawInfo(PipeClient client, LuckyDrawInfo luckyDrawInfo) {
			client.Send(PipeMessageType.LuckyDrawInfo, w => w.Write(luckyDrawInfo.Serialize()));
		}

		public void Dispose() {
			disposed = true;
			listening?.Dispose();
			PipeClient[] all;
			lock (clients) {
				all = clients.ToArray();
			}
			foreach (var client in all) {
				client.Close();
			}
		}
	}

	/// <summary>One connected game.</summary>
	public class PipeClient {
		internal PipeClient(int id, Stream stream) {
			ID = id;
			Stream = stream;
		}

		public int ID { get; }

		internal Stream Stream { get; }

		public void SendQuit() {
			Send(PipeMessageType.Quit, w => { });
		}

		/// <summary>A client whose pipe is gone is skipped; its read loop reports it stopped.</summary>
		internal void Send(PipeMessageType type, Action<BinaryWriter> write) {
			using (var memory = new MemoryStream())
			using (var writer = new BinaryWriter(memory)) {
				// The frame is built whole in memory: the type byte first, then whatever the
				// callback writes.
				writer.Write((byte) type);
				write(writer);
				writer.Flush();
				// Only IOException and ObjectDisposedException are swallowed, so a broadcast goes
				// on to the remaining clients.
				try {
					Frames.Write(Stream, memory.ToArray());
				} catch (IOException) {
				} catch (ObjectDisposedException) {
				}
			}
		}

		internal void Close() {
			Stream.Dispose();
		}
	}

	/// <summary>Lobby to game: Quit..LuckyDrawInfo; game to lobby: Points, CreditAck and 11..13.</summary>
	internal enum PipeMessageType : byte {
		Quit = 1,
		Pause = 2,
		Points = 3,
		Announcement = 4,
		CreditAck = 5,
		PopUp = 6,
		SyncTime = 7,
		GameSetting = 8,
		SessionInfo = 9,
		LuckyDrawInfo = 10,
		/// <summary>
		/// These values are the first byte of each frame, so changing one breaks reading on the
		/// other side.
		/// </summary>
		RequestSessionInfo = 11,
		SpecialEvent = 12,
		WindowState = 13
	}
}
