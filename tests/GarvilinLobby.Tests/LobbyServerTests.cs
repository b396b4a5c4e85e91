/*
 * Runs a LobbyServer on a free loopback port for each test and connects LobbyClient instances to
 * it. The tests check chat, hosting and connecting, the server's refusals (same name, connecting
 * to a non-host, wrong room password), renames, and room removal when its last member leaves.
 * Client queues the commands of the names it watches so a test can wait for the next one with a
 * timeout, and Dispose shuts the server down.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using com.garvilin.Common.Net;
using com.garvilin.Common.Primitive;
using Xunit;

public class LobbyServerTests : IDisposable
{
	private LobbyServer _server = new LobbyServer();

	public LobbyServerTests()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		// LobbyPort is static and is set before Start, so the server and every Client.Join use the
		// same port.
		LobbyServer.LobbyPort = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		_server.Start();
	}

	public void Dispose()
	{
		_server.Shutdown();
	}

	// Collects every command of the watched names, so a test can wait for the next one.
	private class Client
	{
		public LobbyClient Lobby = new LobbyClient();
		private BlockingCollection<LobbyCommand> _got = new BlockingCollection<LobbyCommand>();

		public Client(params string[] watch)
		{
			foreach (var name in watch) {
				Lobby.AddCallback(name, c => { _got.Add(c); return true; });
			}
		}
		public LobbyCommand Next(string name)
		{
			LobbyCommand c;
			// Each wait lasts up to 5 seconds; commands of other names are taken and dropped while
			// searching, so they cannot be awaited afterwards.
			while (_got.TryTake(out c, 5000)) {
				if (c.Name == name) {
					return c;
				}
			}
			throw new TimeoutException(name);
		}
		public static Client Join(string name, string room, params string[] watch)
		{
			// connected and error are always watched, so any test can wait for a join's result or
			// refusal.
			var client = new Client(watch.Concat(new[] { "connected", "error" }).ToArray());
			// Init is awaited so the connection exists before Join; a null room makes the first
			// Join argument false, and the member lands in DefaultRoom.
			client.Lobby.Init(null, "127.0.0.1", LobbyServer.LobbyPort).Wait();
			// Color(1, 2, 3) is seen by other members as "010203".
			client.Lobby.Join(room != null, "WeatherTyping", room, "1", true, name, "pw", new Color(1, 2, 3), "ready", "lv", "", "", true);
			return client;
		}
	}

	[Fact]
	public void JoinChatHostAndConnect()
	{
		var host = Client.Join("Ann", "Game", "send", "host", "connect");
		host.Next("connected");
		Assert.Equal("Game", host.Lobby.LocalMember.Room);
		Assert.True(host.Lobby.GetRoom("Game").IsCurrent);

		host.Lobby.SendMessage("hello");
		var said = (LobbyCommandSend)host.Next("send");
		Assert.Equal("Ann", said.MemberName);
		Assert.Equal("hello", said.Message);

		host.Lobby.Host();
		Assert.Equal("Ann", ((LobbyCommandHost)host.Next("host")).MemberName);

		var guest = Client.Join("Bob", "Game", "host", "connect");
		guest.Next("connected");
		// After joining, the guest finds Ann flagged as host in the room's member list.
		var ann = guest.Lobby.GetRoom("Game").Members.Single(x => x.Host);
		Assert.Equal("Ann", ann.Name);
		Assert.Equal("010203", ann.Color.ToString());

		guest.Lobby.Connect("Ann");
		var connect = (LobbyCommandConnect)guest.Next("connect");
		Assert.Equal("Bob", connect.MemberFrom);
		// All clients are local, so the address to connect to is 127.0.0.1.
		Assert.Equal("127.0.0.1", connect.AddressTo);
		Assert.Equal("Bob", ((LobbyCommandConnect)host.Next("connect")).MemberFrom);
		// Both sides receive the connect, and the host's record of Bob then points at Ann through
		// ConnectTo.
		Assert.Equal("Ann", host.Lobby.GetMember("Bob").ConnectTo.Name);
	}

	[Fact]
	public void RulesAnswerWithErrors()
	{
		var ann = Client.Join("Ann", null, "destroyroom", "bye");
		ann.Next("connected");
		Assert.Equal(LobbyServer.DefaultRoom, ann.Lobby.LocalMember.Room);

		// A name already online is refused and hung up.
		var twin = Client.Join("ann", null);
		// "ann" differs from "Ann" only in case and is still refused.
		Assert.Equal("Lobby_SameName", ((LobbyCommandError)twin.Next("error")).Message);

		var bob = Client.Join("Bob", null, "createroom");
		bob.Next("connected");
		bob.Lobby.Connect("Ann");
		// Ann has not called Host, and connecting to her is refused.
		Assert.Equal("Lobby_CantConnect", ((LobbyCommandError)bob.Next("error")).Message);

		bob.Lobby.QuitRoom(LobbyServer.DefaultRoom);
		bob.Lobby.CreateRoom("Secret", "key", "hi");
		// The createroom command's first argument is the room name, and that room reports
		// IsPassword.
		Assert.True(bob.Lobby.GetRoom(((LobbyCommand)bob.Next("createroom")).Args[0]).IsPassword);
		bob.Lobby.JoinRoom("Secret", "key");
		ann.Lobby.JoinRoom("Secret", "nope");
		// Ann joins with the wrong password and gets Lobby_RoomPassword.
		Assert.Equal("Lobby_RoomPassword", ((LobbyCommandError)ann.Next("error")).Message);

		// The room goes with its last member, and the leaver's bye reaches the others.
		bob.Lobby.Bye();
		Assert.Equal("Secret", ann.Next("destroyroom").Args[0]);
		Assert.Equal("Bob", ((LobbyCommandBye)ann.Next("bye")).MemberName);
		// After the bye, Ann's client knows neither the room nor Bob.
		Assert.Null(ann.Lobby.GetRoom("Secret"));
		Assert.Null(ann.Lobby.GetMember("Bob"));
	}

	[Fact]
	public void ARenameIsSeenUnderTheNewName()
	{
		var dave = Client.Join("Dave", null);
		dave.Next("connected");
		var carol = Client.Join("Carol", null, "change");
		carol.Next("connected");

		// As ChangeUser sends it: the new name in place of the old one too.
		dave.Lobby.Change("1", "Dave2", "Dave2", "pw", new Color(1, 2, 3), "ready", "lv", "");
		// The change command's first argument is still the old name, while the member can only be
		// found as Dave2.
		Assert.Equal("Dave", carol.Next("change").Args[0]);
		Assert.Equal("ready", carol.Lobby.GetMember("Dave2").Status);
		Assert.Null(carol.Lobby.GetMember("Dave"));

		// Another member's name stays refused.
		dave.Lobby.Change("1", "Carol", "Carol", "pw", new Color(1, 2, 3), "ready", "lv", "");
		Assert.Equal("Lobby_SameName", ((LobbyCommandError)dave.Next("error")).Message);
	}

	[Fact]
	public void AfterAWrongRoomPasswordTheMemberChatsInTheDefaultRoom()
	{
		var carol = Client.Join("Carol", null, "joinroom", "send");
		carol.Next("connected");
		carol.Lobby.CreateRoom("Secret", "key", "hi");
		carol.Lobby.JoinRoom("Secret", "key");
		carol.Next("joinroom");
		var dave = Client.Join("Dave", "Game", "joinroom", "send");
		dave.Next("connected");

		// As SetRoom joins: the current room is quit first, then the join is refused.
		dave.Lobby.QuitRoom("Game");
		dave.Lobby.JoinRoom("Secret", "nope");
		Assert.Equal("Lobby_RoomPassword", ((LobbyCommandError)dave.Next("error")).Message);
		// After the refusal Dave is back in DefaultRoom, and it is his current room.
		Assert.Equal(LobbyServer.DefaultRoom, dave.Lobby.LocalMember.Room);
		Assert.True(dave.Lobby.GetRoom(LobbyServer.DefaultRoom).IsCurrent);

		dave.Lobby.SendMessage("after");
		// Dave gets his own message back, so he is still in a room where chat is delivered.
		Assert.Equal("after", ((LobbyCommandSend)dave.Next("send")).Message);
		carol.Lobby.SendMessage("inside");
		// Carol, inside Secret, still chats on her own.
		Assert.Equal("inside", ((LobbyCommandSend)carol.Next("send")).Message);
	}
}
