/*
 * Runs the lobby's MessageService against a Python message server that the nested LobbyServer
 * starts per test and feeds push commands through its standard input. A test calls Start, which
 * resets MessageService's static IsConnected and RetryCounter and sets SessionData's account. It
 * then waits for the server to print its registered line, writes a command and waits on the
 * matching event. The SessionData collection keeps these tests from running alongside PipeTests,
 * which share that static state and reuse LobbyServer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Belrevel.Lobby;
using Belrevel.Lobby.Model;
using Belrevel.LobbyService.Models;
using Lobby.Tests;
using Xunit;

namespace LobbyNet.Tests
{
    /// <summary>The lobby's MessageService against stubs/message-server/lobby_server.py.</summary>
    [Collection("SessionData")]
    public class MessageServiceTests
    {
        const int Timeout = 10000;

        /// <summary>Before any method that names a lobby type is compiled.</summary>
        public MessageServiceTests()
        {
            LobbyApiFixture.InstallWpfStandIn();
        }

        [Fact]
        public void RegistersAndPointAndPrizePushesReachTheirEvents()
        {
            using (var server = new LobbyServer())
            {
                var service = Start(server);
                PointData received = null;
                long ackID = 0;
                var pushed = new ManualResetEventSlim();
                service.OnPointAction += (data, id) => { received = data; ackID = id; pushed.Set(); };
                server.WaitFor("registered token-1");

                // The three fields come back as CurrentPoint 1500, Change -20 and NotifyUser true
                // from 1.
                server.Input.WriteLine("point 1500 -20 1");

                Assert.True(pushed.Wait(Timeout));
                Assert.Equal(1500, received.CurrentPoint);
                Assert.Equal(-20, received.Change);
                Assert.True(received.NotifyUser);
                Assert.NotEqual(0, ackID);

                // A prize push names its competition, the code the lobby fetches the prize by.
                string competition = null;
                service.OnPrizeAction += prize => { competition = prize.OCode; pushed.Set(); };
                // The same event object is reused, so it is reset before the second push.
                pushed.Reset();
                server.Input.WriteLine("prize completed-1 Competition 250");
                Assert.True(pushed.Wait(Timeout));
                Assert.Equal("completed-1", competition);
                service.DisposeMessageClient();
            }
        }

        [Fact]
        public void ALostServerIsRetriedThenTheUserIsSignedOff()
        {
            string signOff = null;
            var signedOff = new ManualResetEventSlim();
            using (var server = new LobbyServer())
            {
                var service = Start(server);
                service.OnSignOff += message => { signOff = message; signedOff.Set(); };
                server.WaitFor("registered token-1");
                WaitUntilConnected();
                // The server dies when the using block ends; starting the count at 9 gives the
                // lost connection one retry, seen below as the count reaching 10 before any
                // sign-off.
                MessageService.RetryCounter = 9;
            }

            // No sign-off within the first second shows a retry came first; the sign-off with an
            // empty message follows within the timeout, and IsConnected is cleared.
            Assert.False(signedOff.Wait(1000), "signed off without a retry");
            Assert.Equal(10, MessageService.RetryCounter);
            Assert.True(signedOff.Wait(Timeout));
            Assert.Equal(string.Empty, signOff);
            Assert.False(MessageService.IsConnected);
        }

        static MessageService Start(LobbyServer server)
        {
            // These statics survive from earlier tests and must start cleared.
            MessageService.IsConnected = false;
            MessageService.RetryCounter = 0;
            // token-1 is the session code the server echoes in its registered line.
            SessionData.AccountModel = new AccountModel { SessionOCode = "token-1", SessionHash = "hash" };
            var service = new MessageService();
            service.Initialize(server.Port + ";127.0.0.1;localhost");
            return service;
        }

        static void WaitUntilConnected()
        {
            var watch = Stopwatch.StartNew();
            // Polls every 20 ms and fails once Timeout has passed.
            while (!MessageService.IsConnected)
            {
                Assert.True(watch.ElapsedMilliseconds < Timeout, "not registered");
                Thread.Sleep(20);
            }
        }

        /// <summary>Runs lobby_server.py on a free port; Dispose kills it, which drops its connections.</summary>
        internal sealed class LobbyServer : IDisposable
        {
            readonly Process process;

            public LobbyServer()
            {
                // Climbs from the assembly folder to the first ancestor holding the script; Parent
                // is null past the root, so if no ancestor holds it the loop ends in
                // NullReferenceException.
                var dir = new DirectoryInfo(Path.GetDirectoryName(typeof(LobbyServer).Assembly.Location));
                while (!File.Exists(Path.Combine(dir.FullName, "stubs", "message-server", "lobby_server.py")))
                {
                    dir = dir.Parent;
                }
                process = Process.Start(new ProcessStartInfo("python3", "stubs/message-server/lobby_server.py --port 0")
                {
                    WorkingDirectory = dir.FullName,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                });
                // The third word of the first output line is the port.
                Port = int.Parse(process.StandardOutput.ReadLine().Split(' ')[2]);
                Input = process.StandardInput;
                // AutoFlush makes each command line reach the script as soon as it is written.
                Input.AutoFlush = true;
            }

            public int Port { get; }

            public StreamWriter Input { get; }

            public void WaitFor(string line)
            {
                // Reads output on a task until the exact line, dropping the lines before it; end
                // of output yields false, and a read still blocked past Timeout fails the assert.
                var found = System.Threading.Tasks.Task.Run(() =>
                {
                    string read;
                    while ((read = process.StandardOutput.ReadLine()) != null && read != line)
                    {
                    }
                    return read != null;
                });
                Assert.True(found.Wait(Timeout) && found.Result, "no line " + line);
            }

            public void Dispose()
            {
                // Killing drops every connection the script holds, which the retry test relies on;
                // WaitForExit makes that finish before the test goes on.
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
        }
    }
}
