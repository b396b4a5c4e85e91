/*
 * Keeps a TCP connection to the lobby server and a local copy of its members and rooms. Init
 * connects and starts a background receive thread. Each send method writes one command through
 * Send, while the thread reads commands. For each command, Apply updates the member dictionary and
 * room list under lock(this), then Dispatch hands the command to the callbacks outside that lock.
 * RoomsUI mirrors the room list for binding and is changed only through UIDispatcher.UIDispatch.
 * LobbyClientProxy also hangs up after an error command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using com.garvilin.Common.Log;
using com.garvilin.Common.Primitive;
using com.garvilin.Common.UI;

namespace com.garvilin.Common.Net
{
	/// <summary>
	/// A connection to a LobbyServer. Received commands update the rooms and members kept here,
	/// then go to every callback registered for their name, in order, on the receive thread.
	/// A connection lost without "disconnected" or Destroy raises OnError with Lobby_ConnectError.
	/// </summary>
	public class LobbyClient : LobbyBase
	{
		public event Action<string> OnError;

		private TcpClient _tcp;
		private StreamWriter _writer;
		/// <summary>
		/// Set by Destroy or when the receive loop ends; it decides whether losing the connection
		/// raises OnError.
		/// </summary>
		private bool _closed;
		/// <summary>
		/// Name from the last Join or Change, set before the server confirms it. JoinRoom sends it,
		/// and joinroom and quitroom use it to recognise the local player.
		/// </summary>
		private string _name;
		/// <summary>
		/// Callbacks kept per command name, in registration order; their bool results are ignored.
		/// </summary>
		private Dictionary<string, List<Func<LobbyCommand, bool>>> _callbacks = new Dictionary<string, List<Func<LobbyCommand, bool>>>();
		/// <summary>
		/// Names ignore case, so "Bob" and "bob" are the same member.
		/// </summary>
		private Dictionary<string, LobbyMember> _members = new Dictionary<string, LobbyMember>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Null until the first "room" command, which lets GetRooms tell "no list yet" from "no
		/// rooms".
		/// </summary>
		private List<LobbyRoom> _rooms;

		public ObservableCollection<LobbyRoom> RoomsUI { get; private set; }
		public LobbyMember LocalMember { get; private set; }

		public LobbyClient()
		{
			RoomsUI = new ObservableCollection<LobbyRoom>();
		}

		public async Task Init(HTTP http, string host, int port)
		{
			_tcp = new TcpClient();
			await _tcp.ConnectAsync(host, port);
			var stream = _tcp.GetStream();
			_writer = CreateWriter(stream);
			var reader = CreateReader(stream);
			// A background thread, so it does not keep the process alive. It starts only after
			// _writer is set, so callbacks can already send.
			new Thread(() => Receive(reader)) { IsBackground = true, Name = "LobbyClient" }.Start();
		}

		public void AddCallback(string command, Func<LobbyCommand, bool> callback)
		{
			// Locked because Dispatch reads this dictionary on the receive thread.
			lock (_callbacks) {
				if (!_callbacks.ContainsKey(command)) {
					_callbacks[command] = new List<Func<LobbyCommand, bool>>();
				}
				_callbacks[command].Add(callback);
			}
		}

		public void Join(bool createApp, string app, string room, string appVersion, bool createUser, string name, string password, Color color, string status, string info, string link, string hostName, bool canHost)
		{
			_name = name;
			// A null colour is sent as black; the argument order is the wire order of "join".
			Send("join", Flag(createApp), app, room, appVersion, Flag(createUser), name, password, (color ?? new Color(0, 0, 0)).ToString(), status, info, link, hostName, Flag(canHost));
		}
		public void Change(string version, string oldName, string newName, string password, Color color, string status, string info, string link)
		{
			_name = newName;
			Send("change", version, oldName, newName, password, (color ?? new Color(0, 0, 0)).ToString(), status, info, link);
		}
		public void SendMessage(string message)
		{
			// Before the local member is known, the room is sent as an empty string.
			Send("send", message, LocalMember == null ? "" : LocalMember.Room);
		}
		public void CreateRoom(string room, string password, string message)
		{
			Send("createroom", room, password, message);
		}
		public void JoinRoom(string room, string password)
		{
			Send("joinroom", _name, room, password);
		}
		public void QuitRoom(string room)
		{
			Send("quitroom", room);
		}
		public void Host()
		{
			Send("host");
		}
		public void Connect(string memberName)
		{
			Send("connect", memberName);
		}
		public void Cancel()
		{
			Send("cancel");
		}
		public void Bye()
		{
			Send("bye");
		}

		/// <summary>
		/// Closes the connection without a word to the server; no error follows.
		/// </summary>
		public void Destroy()
		{
			// Set before closing, so the receive loop's resulting exception ends without raising
			// OnError.
			_closed = true;
			if (_tcp != null) {
				_tcp.Close();
			}
		}

		/// <summary>
		/// Null until the server has sent its room list.
		/// </summary>
		public List<LobbyRoom> GetRooms()
		{
			lock (this) {
				// Returns a copy, so callers can iterate while the receive thread changes the
				// list; the LobbyRoom objects themselves are shared.
				return _rooms == null ? null : _rooms.ToList();
			}
		}
		public LobbyRoom GetRoom(string name)
		{
			lock (this) {
				// lock(this) is re-entrant, so Apply can call this while already holding it.
				return _rooms == null ? null : _rooms.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
			}
		}
		public LobbyMember GetMember(string name)
		{
			LobbyMember member;
			lock (this) {
				// A null name returns null instead of reaching TryGetValue, which would throw on a
				// null key.
				return name != null && _members.TryGetValue(name, out member) ? member : null;
			}
		}

		protected void Send(string command, params string[] args)
		{
			// Sending before Init has connected throws.
			if (_writer == null) {
				throw new InvalidOperationException("LobbyClient: not connected");
			}
			Write(_writer, command, args);
		}

		private void Receive(StreamReader reader)
		{
			try {
				string name;
				string[] args;
				// Read also fails on a bad count or a truncated command, and that ends the loop
				// like a lost connection.
				while (Read(reader, out name, out args)) {
					LobbyCommand command;
					lock (this) {
						// State changes under the lock, and the callbacks run after it is
						// released, so they already see the update.
						command = Apply(name, args);
					}
					Dispatch(command);
					// Runs after the callbacks, and marks the close as expected, so no OnError
					// follows.
					if (name == "disconnected") {
						Destroy();
					}
				}
			} catch (IOException) {
			} catch (ObjectDisposedException) {
			} catch (SocketException) {
			}
			if (!_closed) {
				_closed = true;
				LogWriter.Instance.Out("LobbyClient: connection lost", LogWriter.LogLevel.ERROR);
				OnError?.Invoke("Lobby_ConnectError");
			}
		}

		protected virtual void Dispatch(LobbyCommand command)
		{
			Func<LobbyCommand, bool>[] callbacks;
			lock (_callbacks) {
				List<Func<LobbyCommand, bool>> list;
				if (!_callbacks.TryGetValue(command.Name, out list)) {
					return;
				}
				// A copy, so callbacks may register more callbacks while these run.
				callbacks = list.ToArray();
			}
			foreach (var callback in callbacks) {
				// A failing callback is logged and the rest still run, so the receive thread
				// survives.
				try {
					callback(command);
				} catch (Exception e) {
					LogWriter.Instance.Out("LobbyClient: callback " + command.Name + " failed: " + e.Message, LogWriter.LogLevel.ERROR);
					LogWriter.Instance.StackTrace(e);
				}
			}
		}

		/// <summary>
		/// Updates the kept state for one command and builds the command object for the callbacks.
		/// </summary>
		private LobbyCommand Apply(string name, string[] a)
		{
			LobbyMember member;
			LobbyRoom room;
			switch (name) {
				case "member":
					// The "member" snapshot holds the record length in a[0], the count in a[1],
					// then records from index 2. With 26 arguments, records start at 2 and 14, and
					// a short trailing record is skipped.
					_members.Clear();
					for (int i = 2; i + MemberFields <= a.Length; i += MemberFields) {
						ReadMember(a, i);
					}
					// A second pass, so a connect-to field can name a member whose record comes
					// later.
					for (int i = 2; i + MemberFields <= a.Length; i += MemberFields) {
						GetMember(a[i + 1]).ConnectTo = GetMember(a[i + 10]);
					}
					break;
				case "room":
					// Rooms take members by exact, case-sensitive match on Room. A "member"
					// snapshot must arrive before "room" for the rooms to be filled.
					_rooms = new List<LobbyRoom>();
					for (int i = 2; i + RoomFields <= a.Length; i += RoomFields) {
						room = new LobbyRoom() { Name = a[i], IsPassword = a[i + 1] == "ON", Message = a[i + 2] };
						foreach (var m in _members.Values.Where(x => x.Room == room.Name)) {
							room.AddMember(m);
						}
						_rooms.Add(room);
					}
					// Copied because the dispatched action runs later, when _rooms may already
					// have changed.
					var rooms = _rooms.ToList();
					UIDispatcher.UIDispatch(() => {
						RoomsUI.Clear();
						foreach (var r in rooms) {
							RoomsUI.Add(r);
						}
					});
					break;
				case "connected":
					// The name from Join is looked up, so the member snapshot must already hold
					// the local player.
					LocalMember = GetMember(_name);
					if (LocalMember != null) {
						LocalMember.Local = true;
					}
					break;
				case "join":
					// A single member record starting at index 0; a known name updates the
					// existing object.
					member = ReadMember(a, 0);
					return new LobbyCommandJoin() { Name = name, Args = a, MemberName = member.Name };
				case "change":
					member = GetMember(a[0]);
					if (member != null) {
						// The entry is removed under the old name and re-added under the new one,
						// so the dictionary key follows the rename.
						_members.Remove(a[0]);
						member.Name = a[2];
						member.Color = Color.Parse(a[6]);
						member.Status = a[7];
						member.Info = a[8];
						member.Link = a[9];
						member.AppVersion = a[12];
						_members[member.Name] = member;
					}
					break;
				case "bye":
					member = GetMember(a[0]);
					if (member != null) {
						// The room is looked up before the member is dropped, while member.Room
						// still names it.
						room = GetRoom(member.Room);
						if (room != null) {
							room.RemoveMember(member);
						}
						_members.Remove(a[0]);
					}
					// Returned even for an unknown member, so the callbacks still see the
					// departure.
					return new LobbyCommandBye() { Name = name, Args = a, MemberName = a[0] };
				case "createroom":
					// Ignored before the room list arrives, or when a room of that name already
					// exists, ignoring case.
					if (_rooms != null && GetRoom(a[0]) == null) {
						room = new LobbyRoom() { Name = a[0], IsPassword = a[1] == "ON", Message = a[2] };
						_rooms.Add(room);
						UIDispatcher.UIDispatch(() => RoomsUI.Add(room));
					}
					break;
				case "destroyroom":
					room = GetRoom(a[0]);
					if (room != null) {
						_rooms.Remove(room);
						UIDispatcher.UIDispatch(() => RoomsUI.Remove(room));
					}
					break;
				case "joinroom":
					room = GetRoom(a[0]);
					member = GetMember(a[1]);
					if (room != null && member != null) {
						member.Room = room.Name;
						room.AddMember(member);
						// Name comparison covers the time before "connected" sets LocalMember.
						// Only the local player's own join moves the current mark, and every other
						// room is cleared.
						if (member == LocalMember || string.Equals(member.Name, _name, StringComparison.OrdinalIgnoreCase)) {
							foreach (var r in _rooms) {
								r.IsCurrent = r == room;
							}
						}
					}
					break;
				case "quitroom":
					room = GetRoom(a[0]);
					member = GetMember(a[1]);
					if (room != null && member != null) {
						room.RemoveMember(member);
						member.Room = null;
						// Only the local player's own quit clears the current mark.
						if (string.Equals(member.Name, _name, StringComparison.OrdinalIgnoreCase)) {
							room.IsCurrent = false;
						}
					}
					break;
				case "host":
					member = GetMember(a[0]);
					if (member != null) {
						member.Host = true;
					}
					return new LobbyCommandHost() { Name = name, Args = a, MemberName = a[0] };
				case "connect":
					member = GetMember(a[0]);
					if (member != null) {
						member.Connect = true;
						member.ConnectTo = GetMember(a[1]);
					}
					return new LobbyCommandConnect() { Name = name, Args = a, MemberFrom = a[0], MemberTo = a[1], AddressTo = a[2] };
				case "cancel":
					member = GetMember(a[0]);
					if (member != null) {
						member.Cancel();
					}
					return new LobbyCommandCancel() { Name = name, Args = a, MemberName = a[0] };
				case "send":
					return new LobbyCommandSend() { Name = name, Args = a, MemberName = a[0], Message = a[1] };
				case "system":
					// Arguments cannot hold line breaks, so a multi-line system message arrives as
					// several arguments and is rejoined here.
					return new LobbyCommandSystem() { Name = name, Args = a, Message = string.Join(Environment.NewLine, a) };
				case "error":
					// An error with no arguments gets an empty message.
					return new LobbyCommandError() { Name = name, Args = a, Message = a.Length > 0 ? a[0] : "" };
			}
			// Commands that only change state, and unknown names, reach the callbacks as a plain
			// LobbyCommand.
			return new LobbyCommand() { Name = name, Args = a };
		}

		private LobbyMember ReadMember(string[] a, int i)
		{
			// An existing object is reused, so rooms and other holders of the member see the
			// update.
			var member = GetMember(a[i + 1]) ?? new LobbyMember();
			member.App = a[i];
			member.Name = a[i + 1];
			member.Host = a[i + 2] == "1";
			member.Connect = a[i + 3] == "1";
			member.Start = a[i + 4] == "1";
			member.Color = Color.Parse(a[i + 5]);
			member.Status = a[i + 6];
			member.Info = a[i + 7];
			member.Link = a[i + 8];
			// An empty room field means the member is in no room. The connect-to field is left to
			// the "member" case.
			member.Room = a[i + 9] == "" ? null : a[i + 9];
			member.AppVersion = a[i + 11];
			_members[member.Name] = member;
			return member;
		}
	}

	/// <summary>
	/// A LobbyClient that also hangs up when the server reports an error, unless
	/// IsDisconnectOnError is turned off (the lobby-only mode keeps the connection).
	/// </summary>
	public class LobbyClientProxy : LobbyClient
	{
		/// <summary>
		/// On by default.
		/// </summary>
		public bool IsDisconnectOnError { get; set; } = true;

		protected override void Dispatch(LobbyCommand command)
		{
			// Error callbacks run before the hang-up, and Destroy marks the close as expected, so
			// no OnError follows.
			base.Dispatch(command);
			if (command is LobbyCommandError && IsDisconnectOnError) {
				Destroy();
			}
		}
	}
}
