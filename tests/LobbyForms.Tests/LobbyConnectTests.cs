/*
 * Drives the WinForms LobbyConnect client against a Python lobby server, with Raw as a second
 * client speaking the line protocol directly. xUnit builds a new class instance per test, so each
 * test gets its own server process, killed in Dispose. Each message on the wire is its name, then
 * the argument count, then one line per argument, and Raw.Expect waits for such a run of lines.
 * LobbyConnect reports through its addMessage and updateMember callbacks from its own thread, so
 * the tests poll with WaitFor instead of asserting at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Lobby;
using Xunit;

namespace LobbyForms.Tests
{
	// Each test starts the stand-in lobby server (stubs/lobby-server) on free ports.
	public class LobbyConnectTests : IDisposable
	{
		private readonly Process server;
		private readonly int port;
		/// <summary>
		/// Filled from the client's thread and read by the test, so both sides lock it.
		/// </summary>
		private readonly List<string> messages = new List<string>();

		public LobbyConnectTests()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs/lobby-server/lobby_server.py")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			server = Process.Start(new ProcessStartInfo("python3", "stubs/lobby-server/lobby_server.py --http 0 --port 0")
				{ WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
			// The fourth word of the first output line is the client port; the --http port is not
			// read.
			port = int.Parse(server.StandardOutput.ReadLine().Split(' ')[3]);
		}

		public void Dispose()
		{
			server.Kill();
		}

		private LobbyConnect Login(string handle)
		{
			LobbyConnect lobby = new LobbyConnect();
			// Set before Login so no callback from the connection finds them unset.
			lobby.addMessage = (type, text) => { lock (messages) messages.Add(text); };
			lobby.updateMember = () => { };
			lobby.Config.Handle = handle;
			lobby.Server = "Lobby[127.0.0.1:" + port + "]";
			lobby.Login();
			return lobby;
		}

		/// <summary>
		/// Polls up to 100 times at 50 ms, about five seconds, checking the condition inside
		/// lock(lobby); Assert.Fail ends the test after the last try.
		/// </summary>
		private static void WaitFor(LobbyConnect lobby, Func<bool> done)
		{
			for (int i = 0; i < 100; i++)
			{
				lock (lobby)
					if (done())
						return;
				Thread.Sleep(50);
			}
			Assert.Fail("timed out");
		}

		[Fact]
		public void LogsInJoinsRoomChatsAndLogsOut()
		{
			Raw bob = new Raw(port, "bob");
			bob.Send("createroom", "R", "", "");
			bob.Send("joinroom", "bob", "R", "");
			// The server's reply is joinroom with 2 arguments, R and bob, so bob is in R before
			// alice logs in.
			bob.Expect("joinroom", "2", "R", "bob");

			LobbyConnect lobby = Login("alice");
			WaitFor(lobby, () => lobby.IsLogin() && lobby.CurrentRoom != null);
			Assert.True(lobby.JoinRoom("R", ""));
			WaitFor(lobby, () => lobby.CurrentRoom.Name == "R");

			bob.Send("send", "hello", "R");
			WaitFor(lobby, () => { lock (messages) return messages.Contains("[bob] hello"); });

			lobby.Logout();
			Assert.False(lobby.IsLogin());
			bob.Expect("bye", "1", "alice");
		}

		[Fact]
		public void RoomAndMemberSnapshotsFillTheLists()
		{
			Raw bob = new Raw(port, "bob");
			bob.Send("createroom", "R", "pw", "");
			bob.Send("joinroom", "bob", "R", "pw");
			bob.Send("host");
			bob.Expect("host", "1", "bob");
			Raw carol = new Raw(port, "carol");
			carol.Send("connect", "bob");
			carol.Expect("connect", "2", "carol", "bob");

			LobbyConnect lobby = Login("alice");
			WaitFor(lobby, () => lobby.IsLogin() && lobby.CurrentRoom != null);
			lock (lobby)
			{
				Room[] rooms = lobby.GetRooms().Cast<Room>().ToArray();
				// Room "" is the lobby room everyone starts in; R is listed with a password
				// because bob created it with "pw".
				Assert.Equal(new[] { "", "R" }, rooms.Select(r => r.Name));
				Assert.Equal(new[] { false, true }, rooms.Select(r => r.Password));
				Assert.Equal(new[] { "alice", "carol" }, rooms[0].GetMembers().Cast<string>());
				Assert.Equal(new[] { "bob" }, rooms[1].GetMembers().Cast<string>());
				// bob hosts with carol connected to him, so his status carries a count of 2 and
				// carol's status names bob.
				Assert.Equal("ホスト（2人）", lobby.CreateStatusString(lobby.GetMember("bob")));
				Assert.Equal("接続中（bob）", lobby.CreateStatusString(lobby.GetMember("carol")));
				// The snapshot lists bob, carol, alice; found only once sorted by Handle.
				Assert.Equal("alice", lobby.GetMember("alice").Handle);
			}
			lobby.Logout();
		}

		[Fact]
		public void ANewRoomIsListedAtOnceAndQuittingReturnsToTheLobbyRoom()
		{
			Raw bob = new Raw(port, "bob");
			LobbyConnect lobby = Login("alice");
			WaitFor(lobby, () => lobby.IsLogin() && lobby.CurrentRoom != null);
			// FormLobby refills its lists on updateMember.
			List<string> listed = new List<string>();
			// Replaced after login so the list is refilled on each later room update; listed is
			// reassigned on the client's thread and read by WaitFor.
			lobby.updateMember = () => { listed = lobby.GetRooms().Cast<Room>().Select(r => r.Name).ToList(); };

			bob.Send("createroom", "A1", "pw", "");
			WaitFor(lobby, () => listed.Contains("A1"));

			Assert.True(lobby.JoinRoom("A1", "pw"));
			WaitFor(lobby, () => lobby.CurrentRoom.Name == "A1");
			lobby.QuitRoom("A1");
			WaitFor(lobby, () => lobby.CurrentRoom.Name == "" && !listed.Contains("A1"));
			// After quitting, this message goes to the lobby room, where bob receives it as send
			// with two arguments.
			lobby.SendMessage("after quit");
			bob.Expect("send", "2", "alice", "after quit");
			lobby.Logout();
		}

		[Fact]
		public void ServerErrorLogsOut()
		{
			// The raw client takes the handle bob first, and the lobby then logs in under the same
			// handle.
			new Raw(port, "bob");
			LobbyConnect lobby = Login("bob");
			// OnError shows a message box on the receive thread; close it as a user would.
			Form box = null;
			for (int i = 0; i < 100 && box == null; i++, Thread.Sleep(50))
				box = Application.OpenForms.Cast<Form>().FirstOrDefault();
			Assert.NotNull(box);
			// Invoke closes the box on the thread that owns it.
			box.Invoke(new MethodInvoker(box.Close));
			WaitFor(lobby, () => !lobby.IsLogin());
		}

		[Fact]
		public void ConfigKeepsThePasswordButNotAsPlainText()
		{
			LobbyConnect lobby = new LobbyConnect();
			lobby.Config.Handle = "alice";
			lobby.Config.UsePassword = true;
			lobby.Config.Password = "secret-word";
			lobby.SaveConfig();
			// SaveConfig writes lobby.xml in the test's base folder; the file must not contain the
			// password as typed.
			Assert.DoesNotContain("secret-word", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lobby.xml")));

			LobbyConnect next = new LobbyConnect();
			// A fresh instance reading the same file gets the password back, so it is stored in a
			// recoverable form.
			next.LoadConfig();
			Assert.Equal("alice", next.Config.Handle);
			Assert.Equal("secret-word", next.Config.Password);
		}

		// A second client written straight to the wire.
		private class Raw
		{
			private readonly StreamWriter writer;
			private readonly StreamReader reader;

			public Raw(int port, string handle)
			{
				TcpClient client = new TcpClient("127.0.0.1", port);
				// Reads fail after five seconds instead of blocking a test indefinitely.
				client.ReceiveTimeout = 5000;
				// ASCII with "\n" line ends and AutoFlush, so each WriteLine reaches the server at
				// once.
				writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
				reader = new StreamReader(client.GetStream(), Encoding.ASCII);
				// The join message carries the handle as its fifth argument; the client is usable
				// once the server answers connected.
				Send("join", "103", "", "Lobby", handle, "", "000000", "", "");
				Expect("connected");
			}

			public void Send(string name, params string[] args)
			{
				writer.WriteLine(name);
				writer.WriteLine(args.Length);
				foreach (string a in args)
					writer.WriteLine(a);
			}

			// Reads until the lines appear in a row.
			public void Expect(params string[] lines)
			{
				List<string> seen = new List<string>();
				// Keeps reading until the last lines.Length lines read equal lines, so
				// Expect("bye", "1", "alice") returns after reading bye, 1, alice in a row. End of
				// stream throws with the lines seen joined by |, and a read timeout throws
				// IOException.
				while (seen.Count < lines.Length || !seen.Skip(seen.Count - lines.Length).SequenceEqual(lines))
					seen.Add(reader.ReadLine() ?? throw new EndOfStreamException(string.Join("|", seen)));
			}
		}
	}
}
