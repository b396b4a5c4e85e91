/*
 * Tests the messaging client library's NetworkSessionClient and MessagingClientController against
 * a Python message server that StandIn starts per test. One more test uses a bare TcpListener that
 * drops the connection. Connect, Register and SendAck return Futures; Wait blocks until one is
 * done and returns its exception, with null meaning success. Point pushes reach the test only
 * through a MessagingClientModule registered with the client's module register.
 */
namespace Messaging.Tests {
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using Belrevel.Common;
	using Belrevel.Common.Clients;
	using Belrevel.Messaging;
	using Belrevel.Messaging.Controllers;
	using Belrevel.Messaging.Models;
	using Belrevel.Messaging.Modules;
	using Xunit;

	public class MessagingTests {
		const int Timeout = 10000;

		[Fact]
		public void RegisteredClientReceivesPointPush() {
			using (var server = new StandIn())
			using (var client = new NetworkSessionClient()) {
				var module = new MessagingClientModule(client.ServiceRegister);
				client.ServiceRegister.NetworkModuleRegister.RegisterModule(module);
				var controller = new MessagingClientController(client);
				PointUpdateData received = null;
				var pushed = new ManualResetEventSlim();
				module.PointUpdated += data => { received = data; pushed.Set(); };

				Assert.Null(Wait(client.Connect("127.0.0.1", server.Port, "localhost")));
				Assert.Null(Wait(controller.Register("token-1", MessagingClientParameter.Version, "test")));
				server.Input.WriteLine("point 1500 -20 1");

				Assert.True(pushed.Wait(Timeout));
				// The push's Token reads back as the token registered above.
				Assert.Equal("token-1", received.Token);
				Assert.Equal(1500, received.Points);
				Assert.Equal(-20, received.Additional);
				Assert.True(received.PopUp);
			}
		}

		[Fact]
		public void FailedRegisterStatusFailsTheFuture() {
			using (var server = new StandIn())
			using (var client = new NetworkSessionClient()) {
				var controller = new MessagingClientController(client);
				Assert.Null(Wait(client.Connect("127.0.0.1", server.Port, "localhost")));

				// An empty token gets a failing status from the server, which the future reports
				// as InvalidOperationException.
				Assert.IsType<InvalidOperationException>(Wait(controller.Register("", MessagingClientParameter.Version)));
			}
		}

		[Fact]
		public void SerializerRefusesValueOutOfRange() {
			var data = new PointUpdateData { Token = "t", Points = -1 };

			// Serialize checks the range itself, so a negative Points fails before anything is
			// sent.
			Assert.Throws<ArgumentOutOfRangeException>(() => data.Serialize());
		}

		[Fact]
		public void DroppedConnectionFailsPendingRequest() {
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try {
				using (var client = new NetworkSessionClient()) {
					var controller = new MessagingClientController(client);
					Assert.Null(Wait(client.Connect("127.0.0.1", ((IPEndPoint) listener.LocalEndpoint).Port, "localhost")));
					// The accepted socket is the server end, which never replies.
					using (var socket = listener.AcceptSocket()) {
						var ack = controller.SendAck();
						// Receive blocks until the ack's first bytes arrive, so the socket is
						// closed while the request is pending.
						socket.Receive(new byte[4]);
						socket.Close();

						Assert.IsType<IOException>(Wait(ack));
					}
				}
			} finally {
				listener.Stop();
			}
		}

		/// <summary>
		/// OnDone sets the event when the future finishes; GetException then gives null on success
		/// or the failure.
		/// </summary>
		static Exception Wait(Future future) {
			var done = new ManualResetEventSlim();
			future.OnDone(f => done.Set());
			Assert.True(done.Wait(Timeout), "future not done");
			return future.GetException();
		}

		/// <summary>Runs stubs/message-server/message_server.py on a free port; closing its input stops it.</summary>
		sealed class StandIn : IDisposable {
			readonly Process process;

			public StandIn() {
				var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
				while (!File.Exists(Path.Combine(dir.FullName, "stubs", "message-server", "message_server.py"))) {
					dir = dir.Parent;
				}
				process = Process.Start(new ProcessStartInfo("python3", "stubs/message-server/message_server.py --port 0") {
					WorkingDirectory = dir.FullName,
					UseShellExecute = false,
					RedirectStandardInput = true,
					RedirectStandardOutput = true
				});
				// The third word of the first output line is the port.
				Port = int.Parse(process.StandardOutput.ReadLine().Split(' ')[2]);
				Input = process.StandardInput;
				Input.AutoFlush = true;
			}

			public int Port { get; }

			public StreamWriter Input { get; }

			public void Dispose() {
				Input.Close();
				// The script gets five seconds to exit after its input closes before it is killed.
				if (!process.WaitForExit(5000)) {
					process.Kill();
				}
				process.Dispose();
			}
		}
	}
}
