/*
 * Runs the lobby's NetworkManager pipe with the game-client program as the game, and reads what
 * the game prints to check the lines the lobby sends. Each test builds its own LobbyApiFixture, so
 * SimpleIoc is reset and the API server is fresh. It then signs in to fill SessionData before
 * StartNetwork registers the game-data service, loads the game list and calls Setup. A game is a
 * process started with its code as its argument; its standard input and output carry what it
 * reports and receives. The pipe server is disposed in finally blocks whether or not the
 * assertions pass.
 */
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
                var network = StartNetwork(api);
                long points = 0;
                var pointsReceived = new ManualResetEventSlim();
                network.OnReceivedClientPoint += (client, value) => { points = value; pointsReceived.Set(); };
                try
                {
                    using (var game = StartGame("dragon"))
                    {
                        Assert.Equal("GameSetting {\"GameCode\": \"dragon\", \"Sound\": true}", ReadLine(game));
                        // The expected line has an empty word between SessionInfo and the session
                        // code that SignIn stored.
                        Assert.Equal("SessionInfo  " + account.SessionOCode + " 127.0.0.1:9933", ReadLine(game));

                        // The game passes this report over the pipe, raising OnReceivedClientPoint
                        // with 1234.
                        game.StandardInput.WriteLine("points 1234");
                        Assert.True(pointsReceived.Wait(Timeout));
                        Assert.Equal(1234, points);

                        // SendQuit reaches the running game as Quit, after which it exits.
                        network.pipeServer.SendQuit();
                        Assert.Equal("Quit", ReadLine(game));
                        Assert.True(game.WaitForExit(Timeout));
                    }
                    // A game that is not in the session's list is told to quit.
                    using (var unknown = StartGame("nosuchgame"))
                    {
                        Assert.Equal("Quit", ReadLine(unknown));
                    }
                }
                finally
                {
                    network.pipeServer.Dispose();
                }
            }
        }

        [Fact]
        public void ALuckyDrawPausesTheGamesAndGoesToTheLuckyDrawGame()
        {
            using (var api = new LobbyApiFixture())
            using (var messages = new MessageServiceTests.LobbyServer())
            {
                var account = api.SignIn("alice");
                var network = StartNetwork(api);
                var service = new MessageService();
                // As LobbyMainWindow hands the push on, before it starts the additional-group game.
                service.OnLuckyDrawAction += network.HoldLuckyDraw;
                try
                {
                    service.Initialize(messages.Port + ";127.0.0.1;localhost");
                    // The message server echoes the session code SignIn stored, so registration is
                    // done before the push is written.
                    messages.WaitFor("registered " + account.SessionOCode);
                    using (var game = StartGame("dragon"))
                    {
                        // Discards the GameSetting and SessionInfo lines.
                        ReadLine(game);
                        ReadLine(game);
                        // The 50 in this push reappears as the last word of LuckyDrawInfo below.
                        messages.Input.WriteLine("luckydraw 50 http://127.0.0.1/post Draw http://127.0.0.1/image");
                        Assert.Equal("Pause", ReadLine(game));

                        using (var draw = StartGame("LuckyDraw"))
                        {
                            Assert.StartsWith("GameSetting ", ReadLine(draw));
                            Assert.StartsWith("SessionInfo ", ReadLine(draw));
                            Assert.Matches("^LuckyDrawInfo [0-9a-f]{16} 50$", ReadLine(draw));
                        }
                    }
                }
                finally
                {
                    service.DisposeMessageClient();
                    network.pipeServer.Dispose();
                }
            }
        }

        /// <summary>The game list and the setting service as after sign-in, and the pipe as the lobby starts it.</summary>
        static NetworkManager StartNetwork(LobbyApiFixture api)
        {
            // The fixture reset SimpleIoc just before, so this registration does not meet an
            // earlier one.
            SimpleIoc.Default.Register<IGameDataService>(() => new GameDataClient(api.BaseUrl));
            // The loaded list is what the pipe checks game codes against; nosuchgame is absent
            // from it and gets Quit.
            SessionData.ListGames = new GameDataClient(api.BaseUrl).GetListOfGames();
            var network = new NetworkManager();
            network.Setup();
            return network;
        }

        static Process StartGame(string mutexName)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(PipeTests).Assembly.Location), "game-client.exe");
            // Mono.Runtime exists only under Mono, where the exe is run through mono with its path
            // quoted.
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
            // The read is bounded by Timeout so a silent game fails the test instead of hanging
            // it.
            var line = process.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(Timeout), "no output from the game");
            return line.Result;
        }
    }
}
