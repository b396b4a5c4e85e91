using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.garvilin.Common.Log;
using com.garvilin.Common.Primitive;

namespace com.garvilin.Common.Net
{
	/// <summary>
	/// The lobby this program hosts itself, on LobbyPort of every local address. It keeps the
	/// members and rooms and relays chat, hosting and connecting between its clients (the
	/// commands are in LobbyBase and LobbyClient). A member that joins without a room goes to
	/// DefaultRoom, which is never removed, and so does one who quits another room; any other
	/// room goes when its last member leaves.
	/// Errors are answered with "error" and a Lobby_* id; a refused join also hangs up.
	/// </summary>
	public class LobbyServer : LobbyBase
	{
		public static int LobbyPort = 56729;
		public const string DefaultRoom = "Lobby";

		public event Action<string> OnError;

		private class Session
		{
			public TcpClient Tcp;
			public StreamWriter Writer;
			public LobbyMember Member;
		}

		private TcpListener _listener;
		private bool _shutdown;
		private List<Session> _sessions = new List<Session>();
		private Dictionary<string, LobbyRoom> _rooms = new Dictionary<string, LobbyRoom>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// The password each name first joined with, kept while the server runs.
		/// </summary>
		private Dictionary<string, string> _passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void Start()
		{
			_shutdown = false;
			_rooms[DefaultRoom] = new LobbyRoom() { Name = DefaultRoom, IsEternal = true };
			_listener = new TcpListener(IPAddress.Any, LobbyPort);
			_listener.Start();
			new Thread(Accept) { IsBackground = true, Name = "LobbyServer" }.Start();
		}

		public void Shutdown()
		{
			_shutdown = true;
			if (_listener != null) {
				_listener.Stop();
			}
			lock (this) {
				foreach (var session in _sessions) {
					session.Tcp.Close();
				}
				_sessions.Clear();
			}
		}

		private void Accept()
		{
			try {
				while (true) {
					var tcp = _listener.AcceptTcpClient();
					var session = new Session() { Tcp = tcp, Writer = CreateWriter(tcp.GetStream()) };
					new Thread(() => Serve(session)) { IsBackground = true, Name = "LobbySession" }.Start();
				}
			} catch (SocketException e) {
				if (!_shutdown) {
					LogWriter.Instance.Out("LobbyServer: " + e.Message, LogWriter.LogLevel.ERROR);
					OnError?.Invoke("Lobby_ConnectError");
				}
			} catch (ObjectDisposedException) {
			}
		}

		private void Serve(Session session)
		{
			try {
				var reader = CreateReader(session.Tcp.GetStream());
				string name;
				string[] args;
				while (Read(reader, out name, out args)) {
					lock (this) {
						if (!Handle(session, name, args)) {
							break;
						}
					}
				}
			} catch (IOException) {
			} catch (ObjectDisposedException) {
			} catch (InvalidOperationException) {
			}
			lock (this) {
				Leave(session);
			}
			session.Tcp.Close();
		}

		/// <summary>
		/// Runs one command under the server lock; false ends the session.
		/// </summary>
		private bool Handle(Session s, string name, string[] a)
		{
			var m = s.Member;
			if (m == null && name != "join") {
				return name == "p";
			}
			switch (name) {
				case "join": {
					if (a.Length < 13 || m != null) {
						return Error(s, "Lobby_ProtocolError");
					}
					string member = a[5], password = a[6];
					string stored;
					if (member == "") {
						return Error(s, "Lobby_WrongUserNamePassword") && false;
					}
					if (Find(member) != null) {
						return Error(s, "Lobby_SameName") && false;
					}
					if (_passwords.TryGetValue(member, out stored) && stored != password) {
						return Error(s, "Lobby_WrongUserPassword") && false;
					}
					_passwords[member] = password;
					m = new LobbyMember() {
						App = a[1], Name = member, AppVersion = a[3], Color = Color.Parse(a[7]), Status = a[8], Info = a[9], Link = a[10],
						Address = a[11] != "" ? a[11] : ((IPEndPoint)s.Tcp.Client.RemoteEndPoint).Address.ToString(), CanHost = a[12] == "1"
					};
					Send(s, "member", Snapshot(_sessions.Select(x => x.Member), MemberFields, MemberRecord));
					Send(s, "room", Snapshot(_rooms.Values, RoomFields, RoomRecord));
					s.Member = m;
					_sessions.Add(s);
					Broadcast(null, "join", MemberRecord(m));
					JoinRoom(m, a[2] == "" ? DefaultRoom : a[2]);
					Send(s, "connected");
					return true;
				}
				case "change": {
					// The session's member is renamed; the old name it sends is not relied on.
					var oldName = m.Name;
					if (!string.Equals(oldName, a[2], StringComparison.OrdinalIgnoreCase) && Find(a[2]) != null) {
						return Error(s, "Lobby_SameName");
					}
					_passwords.Remove(m.Name);
					_passwords[a[2]] = a[3];
					m.AppVersion = a[0];
					m.Name = a[2];
					m.Color = Color.Parse(a[4]);
					m.Status = a[5];
					m.Info = a[6];
					m.Link = a[7];
					Broadcast(null, "change", new string[] { oldName }.Concat(MemberRecord(m)).ToArray());
					return true;
				}
				case "send":
					Broadcast(m.Room, "send", m.Name, a[0]);
					return true;
				case "createroom":
					if (a[0] == "" || _rooms.ContainsKey(a[0])) {
						return Error(s, "Lobby_RoomFound");
					}
					var room = new LobbyRoom() { Name = a[0], Password = a[1], IsPassword = a[1] != "", Message = a[2] };
					_rooms[room.Name] = room;
					Broadcast(null, "createroom", RoomRecord(room));
					return true;
				case "joinroom": {
					LobbyRoom target;
					if (!_rooms.TryGetValue(a[1], out target)) {
						return Error(s, "Lobby_RoomNotFound");
					}
					if (target.IsPassword && target.Password != a[2]) {
						return Error(s, "Lobby_RoomPassword");
					}
					JoinRoom(m, target.Name);
					return true;
				}
				case "quitroom":
					// A member who quits a room goes back to the default room, as at login; the default room itself is kept.
					if (m.Room != null && string.Equals(m.Room, a[0], StringComparison.OrdinalIgnoreCase)
						&& !string.Equals(m.Room, DefaultRoom, StringComparison.OrdinalIgnoreCase)) {
						JoinRoom(m, DefaultRoom);
					}
					return true;
				case "host":
					if (!m.CanHost || m.Host || m.Connect) {
						return Error(s, "Lobby_CantHost");
					}
					m.Host = true;
					Broadcast(null, "host", m.Name);
					return true;
				case "connect": {
					var host = Find(a[0]);
					if (host == null || !host.Member.Host || m.Host || m.Connect) {
						return Error(s, "Lobby_CantConnect");
					}
					string address = host.Member.Address;
					IPAddress ip;
					// A host on this machine is reached at the address the connecting member reached
					// this server at.
					if (IPAddress.TryParse(address, out ip) && IPAddress.IsLoopback(ip)) {
						address = ((IPEndPoint)s.Tcp.Client.LocalEndPoint).Address.ToString();
					}
					m.Connect = true;
					m.ConnectTo = host.Member;
					Broadcast(null, "connect", m.Name, host.Member.Name, address);
					return true;
				}
				case "cancel":
					m.Cancel();
					Broadcast(null, "cancel", m.Name);
					return true;
				case "bye":
					Send(s, "disconnected");
					return false;
			}
			return true;
		}

		private bool Error(Session s, string id)
		{
			Send(s, "error", id);
			return true;
		}

		private Session Find(string member)
		{
			return _sessions.FirstOrDefault(x => string.Equals(x.Member.Name, member, StringComparison.OrdinalIgnoreCase));
		}

		private void JoinRoom(LobbyMember m, string name)
		{
			LobbyRoom room;
			if (!_rooms.TryGetValue(name, out room)) {
				room = new LobbyRoom() { Name = name };
				_rooms[name] = room;
				Broadcast(null, "createroom", RoomRecord(room));
			}
			if (m.Room != null) {
				QuitRoom(m);
			}
			room.Members.Add(m);
			m.Room = room.Name;
			Broadcast(null, "joinroom", room.Name, m.Name);
		}

		private void QuitRoom(LobbyMember m)
		{
			LobbyRoom room;
			if (!_rooms.TryGetValue(m.Room, out room)) {
				return;
			}
			Broadcast(null, "quitroom", room.Name, m.Name);
			room.Members.Remove(m);
			m.Room = null;
			if (room.Members.Count == 0 && !room.IsEternal) {
				_rooms.Remove(room.Name);
				Broadcast(null, "destroyroom", room.Name);
			}
		}

		private void Leave(Session s)
		{
			if (!_sessions.Remove(s)) {
				return;
			}
			if (s.Member.Room != null) {
				QuitRoom(s.Member);
			}
			Broadcast(null, "bye", s.Member.Name);
		}

		private static string[] RoomRecord(LobbyRoom room)
		{
			return new string[] { room.Name, room.IsPassword ? "ON" : "OFF", room.Message };
		}

		private static string[] Snapshot<T>(IEnumerable<T> items, int fields, Func<T, string[]> record)
		{
			var list = items.ToList();
			return new string[] { fields.ToString(), list.Count.ToString() }.Concat(list.SelectMany(record)).ToArray();
		}

		private void Send(Session s, string name, params string[] args)
		{
			try {
				Write(s.Writer, name, args);
			} catch (IOException) {
			} catch (ObjectDisposedException) {
			}
		}

		/// <summary>
		/// To every member, or only to those in room when it is not null.
		/// </summary>
		private void Broadcast(string room, string name, params string[] args)
		{
			foreach (var s in _sessions) {
				if (room == null || string.Equals(s.Member.Room, room, StringComparison.OrdinalIgnoreCase)) {
					Send(s, name, args);
				}
			}
		}
	}
}
