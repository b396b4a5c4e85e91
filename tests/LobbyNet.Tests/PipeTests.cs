using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Belrevel.Lobby;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Model;
using GalaSoft.MvvmLight.Ioc;
using Lobby.Tests;
using Xunit;

namespace LobbyNet.Tests
{
    /// <summary>
    /// The lobby's NetworkManager on the pipe "Downloader", as LobbyMainWindow starts it, with
    /// stubs/game-client as the game and stubs/lobby-api serving the game setting.
    /// </summary>
    [Collection("SessionData")]
    public class PipeTests
    {
        const int Timeout = 10000;

        public PipeTests()
        {
            LobbyApiFixture.InstallWpfStandIn();
        }

        [Fact]
        public void AGameReceivesItsGameSettingThenSessionInfoAndReportsPoints()
        {
            using (var api = new LobbyApiFixture())
            {
                var account = api.SignIn("alice");
                SimpleIoc.Default.Register<IGameDataService>(() => new GameDataClient(api.BaseUrl));
                SessionData.ListGames = new GameDataClient(api.BaseUrl).GetListOfGames();
                var network = new NetworkManager();
                long points = 0;
                var pointsReceived = new ManualResetEventSlim();
                network.OnReceivedClientPoint += (client, value) => { points = value; pointsReceived.Set(); };
                network.Setup();
                try
                {
                    using (var game = StartGame("dragon"))
                    {
                        Assert.Equal("GameSetting {\"GameCode\": \"dragon\", \"Sound\": true}", ReadLine(game));
                        Assert.Equal("SessionInfo  " + account.SessionOCode + " 127.0.0.1:9933", ReadLine(game));

                        game.StandardInput.WriteLine("points 1234");
                        Assert.True(pointsReceived.Wait(Timeout));
                        Assert.Equal(1234, points);

                        network.pipeServer.SendQuit();
                        Assert.Equal("Quit", ReadLine(game));
                        Assert.True(game.WaitForExit(Timeout));
                    }
                }
                finally
                {
                    network.pipeServer.Dispose();
                }
            }
        }

        static Process StartGame(string mutexName)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(PipeTests).Assembly.Location), "game-client.exe");
            var mono = Type.GetType("Mono.Runtime") != null;
            return Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + mutexName : mutexName)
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
