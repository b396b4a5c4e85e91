using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using com.garvilin.Common.Primitive;

namespace com.garvilin.Common.Net
{
	/// <summary>
	/// The lobby wire format shared by LobbyServer and LobbyClient, the one the Windows Forms
	/// lobby client speaks: a command is a line with its name, a line with the argument count N,
	/// then N argument lines. Text is UTF-8 and lines end in LF. An argument cannot hold a line
	/// break, so breaks are sent as spaces.
	///
	/// A member travels as a record of MemberFields lines: app, name, host, connect, start,
	/// colour, status, info, link, room, connect-to, app version (flags are 1 or 0). A room
	/// travels as name, ON when it has a password (else OFF), message. The "member" and "room"
	/// snapshots carry the record length, the record count, then the records.
	/// </summary>
	public abstract class LobbyBase
	{
		public enum PROPERTY
		{
			LOBBY,
		}

		public const int MemberFields = 12;
		public const int RoomFields = 3;
		protected static readonly Encoding WireEncoding = new UTF8Encoding(false);

		protected static StreamWriter CreateWriter(NetworkStream stream)
		{
			return new StreamWriter(stream, WireEncoding) { NewLine = "\n", AutoFlush = false };
		}
		protected static StreamReader CreateReader(NetworkStream stream)
		{
			return new StreamReader(stream, WireEncoding);
		}

		/// <summary>
		/// Writes one whole command; the writer is locked so commands from several threads never
		/// interleave.
		/// </summary>
		protected static void Write(StreamWriter writer, string name, IList<string> args)
		{
			lock (writer) {
				writer.WriteLine(name);
				writer.WriteLine(args.Count);
				foreach (string arg in args) {
					writer.WriteLine((arg ?? "").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '));
				}
				writer.Flush();
			}
		}

		/// <summary>
		/// Reads one command into name and args; false at the end of the stream.
		/// </summary>
		protected static bool Read(StreamReader reader, out string name, out string[] args)
		{
			args = null;
			name = reader.ReadLine();
			string count = name == null ? null : reader.ReadLine();
			int n;
			if (count == null || !int.TryParse(count, out n) || n < 0) {
				return false;
			}
			args = new string[n];
			for (int i = 0; i < n; i++) {
				args[i] = reader.ReadLine();
				if (args[i] == null) {
					return false;
				}
			}
			return true;
		}

		protected static string Flag(bool value)
		{
			return value ? "1" : "0";
		}

		protected static string[] MemberRecord(LobbyMember m)
		{
			return new string[] {
				m.App, m.Name, Flag(m.Host), Flag(m.Connect), Flag(m.Start), (m.Color ?? new Color(0, 0, 0)).ToString(),
				m.Status, m.Info, m.Link, m.Room, m.ConnectTo == null ? "" : m.ConnectTo.Name, m.AppVersion
			};
		}
	}
}
