using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Belrevel.Common;
using Belrevel.Common.Models;
using Xunit;

namespace LobbyNet.Tests
{
    /// <summary>The lobby's pipe server with stubs/game-client as the game.</summary>
    public class PipeTests
    {
        const int Timeout = 10000;

        [Fact]
        public void AGameReceivesSessionInfoSyncTimeAndGameSettingInOrderAndReportsPoints()
        {
            var pipeName = "LobbyNetTests" + Guid.NewGuid().ToString("N");
            using (var pipeServer = new PipeServer(pipeName))
            {
                string requested = null;
                long points = 0;
                var pointsReceived = new ManualResetEventSlim();
                // As the lobby window answers a game's session request.
                pipeServer.OnClientRequestSessionInfoReceived += (client, mutexName) =>
                {
                    requested = mutexName;
                    pipeServer.SendSessionInfo(client, new SessionInfo { Token = "token-1", Domain = "127.0.0.1", Port = 7000 }, "game-hash");
                    pipeServer.SendSyncTime(client, new SyncTimeMessage { SeverTime = 20, MarkedTime = 10 });
                    pipeServer.SendGameSetting(client, "{\"sound\":1}");
                };
                pipeServer.OnClientPointsReceived += (client, value) => { points = value; pointsReceived.Set(); };
                pipeServer.Start();

                using (var game = StartGame("Slot1", pipeName))
                {
                    Assert.Equal("SessionInfo game-hash token-1 127.0.0.1:7000", ReadLine(game));
                    Assert.Equal("SyncTime 20 10", ReadLine(game));
                    Assert.Equal("GameSetting {\"sound\":1}", ReadLine(game));
                    Assert.Equal("Slot1", requested);

                    game.StandardInput.WriteLine("points 1234");
                    Assert.True(pointsReceived.Wait(Timeout));
                    Assert.Equal(1234, points);

                    pipeServer.SendQuit();
                    Assert.Equal("Quit", ReadLine(game));
                    Assert.True(game.WaitForExit(Timeout));
                }
            }
        }

        static Process StartGame(string mutexName, string pipeName)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(PipeTests).Assembly.Location), "game-client.exe");
            var mono = Type.GetType("Mono.Runtime") != null;
            var args = string.Format("{0} {1}", mutexName, pipeName);
            return Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
        }

        static string ReadLine(Process process)
        {
            var line = process.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(Timeout), "no output from the game");
            return line.Result;
        }
    }
}
