/*
 * Runs a named pipe server that game processes connect to, and answers their requests from the
 * lobby's session data. Setup wires the handlers and starts the server. A request for session info
 * is checked against the logged-in account and the game list, and the reply is sent from a
 * background task. Points received from a game are raised through OnReceivedClientPoint, and
 * window-state changes go to WindowStateManager. HoldLuckyDraw stores draw info that is later sent
 * only to the lucky-draw game.
 */
using Belrevel.Common;
using Belrevel.Common.Native.Windows;
using Belrevel.Lobby.Manager;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Belrevel.Lobby
{
    public class NetworkManager
    {
        const string PIPE_SERVER_NAME = "Downloader";

        /// <summary>
        /// Null until Setup runs, and HoldLuckyDraw uses it, so Setup must come first.
        /// </summary>
        public PipeServer pipeServer;
        /// <summary>
        /// Set only by HoldLuckyDraw and sent to each later lucky-draw client until it is replaced.
        /// </summary>
        Common.Models.LuckyDrawInfo luckyDrawInfo;


        public event Action<PipeClient, long> OnReceivedClientPoint;
        public static Model.GameListModel GameListModel { get; set; }
        /// <summary>
        /// All handlers are attached before Start so that events raised as the server starts are
        /// not lost.
        /// </summary>
        public void Setup()
        {
            pipeServer = new PipeServer(PIPE_SERVER_NAME);
            pipeServer.OnFailure += HandlePipeServerFailure;
            pipeServer.OnStarted += HandlePipeServerStarted;
            pipeServer.OnConnected += HandleClientConnect;
            pipeServer.OnClientStopped += HandleOnClientFailure;

            pipeServer.OnClientPointsReceived += HandleReceiveClientPoints;
            pipeServer.OnClientRequestSessionInfoReceived += HandleClientRequestSessionInfoReceived;
            pipeServer.OnCreditAckReceive += HandleOnCreditAckReceive;
            pipeServer.OnSpecialEventMessageReceived += HandleSpecialEventMessageReceived;
            pipeServer.OnWindowStateReceived += PipeServer_OnWindowStateReceived;
            pipeServer.Start();
        }

        private void PipeServer_OnWindowStateReceived(PipeClient client, Common.Models.WindowStateMessage state)
        {
            Logger.Info($"Receive window state change {state.WindowPointer} {state.State}");
            WindowStateManager.HandleWindowStateChange(state.WindowPointer, state.State);
        }

        /// <summary>
        /// Resolved from the service locator on every access rather than cached.
        /// </summary>
        Core.Store.IGameDataService gameDataService
        {
            get
            {
                return CommonServiceLocator.ServiceLocator.Current.GetInstance<Core.Store.IGameDataService>();
            }
        }
        private void HandleSpecialEventMessageReceived(PipeClient arg1, string arg2)
        {
            Logger.Info("Event message received");
        }

        private void HandleOnCreditAckReceive(PipeClient arg1, long arg2)
        {
            Logger.Info("Credit ack received");
        }

        /// <summary>
        /// A game that asks while no session code is set, or whose code is not in the game list, is
        /// told to quit instead of getting session info.
        /// </summary>
        private void HandleClientRequestSessionInfoReceived(PipeClient client, string gameCode)
        {
            if (string.IsNullOrEmpty(Model.SessionData.AccountModel.SessionOCode))
            {
                client.SendQuit();
                return;
            }


            // Matches the code exactly, so the comparison is case-sensitive.
            Model.GameInfo gameInfo = Model.SessionData.ListOfGames.Game.FirstOrDefault(x => x.Code.Equals(gameCode));
            if (gameInfo == null)
            {
                client.SendQuit();
                return;
            }

            // Domain and port are chosen independently. SmartFox games always use the game's own
            // values, while other games use the custom domain or port when set. For example, a
            // non-SmartFox game with GamePort "443" and CustomPort "9000" gets port 9000.
            Common.Models.SessionInfo info = new Common.Models.SessionInfo
            {
                SessionHash = Model.SessionData.AccountModel.SessionHash,
                Token = Model.SessionData.AccountModel.SessionOCode,
                Domain = gameInfo.IsSmartFox ? gameInfo.GameDomain :
                    string.IsNullOrEmpty(Setting.CustomDomain) ? gameInfo.GameDomain : Setting.CustomDomain,
                GameAssetKey = gameInfo.GameAssetKey,
                Port = gameInfo.IsSmartFox ? int.Parse(gameInfo.GamePort) : string.IsNullOrEmpty(Setting.CustomPort) ? int.Parse(gameInfo.GamePort) : int.Parse(Setting.CustomPort),
                Currency = Model.SessionData.AccountModel.Currency,
                PointRate = Model.SessionData.AccountModel.PointRate,
                RollbarGameToken = Model.SessionData.AccountModel.RollbarGameToken,
                RollbarGameEnvironment = Model.SessionData.AccountModel.RollbarEnvironment,
                IsNew = Model.SessionData.AccountModel.IsNew,
                IsShowCurrencyByDefault = Model.SessionData.AccountModel.IsShowCurrencyByDefault,
                Version = gameInfo.BundleVersion
            };
            try
            {
                // The reply runs on a background task. The outer catch only covers failures to
                // start the task.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        try
                        {
                            string saved = gameDataService.GetGameSetting(Model.SessionData.AccountModel.SessionOCode, gameInfo.Code.ToLower());
                            // The stored setting is decrypted with a key made from the lowercased
                            // username and the session code, together with the session hash.
                            string key = $"{Model.SessionData.AccountModel.Username.ToLower()}:{Model.SessionData.AccountModel.SessionOCode}";
                            string decrypted = System.Text.Encoding.UTF8.GetString(extractor.EncryptionUtilities.Decrypt(key, Model.SessionData.AccountModel.SessionHash, saved));
                            pipeServer.SendGameSetting(client, decrypted);
                        }
                        catch (Exception ex)
                        {
                            // Without a saved setting the game still gets its session.
                            Logger.Error(ex);
                        }
                        // Session info is sent after any saved game setting, so the game receives
                        // its setting first.
                        pipeServer.SendSessionInfo(client, info, gameInfo.GameHash);
                        // Only a client whose code is exactly "LuckyDraw" gets the held draw, and
                        // only if HoldLuckyDraw has already run.
                        if (gameCode == "LuckyDraw" && luckyDrawInfo != null)
                        {
                            pipeServer.SendLuckyDrawInfo(client, luckyDrawInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                });

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>Keeps the draw for the lucky-draw game and pauses the running games.</summary>
        public void HoldLuckyDraw(Common.Models.LuckyDrawInfo info)
        {
            // The draw is stored before the pause is sent, so a lucky-draw game that asks later
            // receives it.
            luckyDrawInfo = info;
            pipeServer.SendPause();
        }

        private void HandleReceiveClientPoints(PipeClient client, long point)
        {

            // Forwards the sending client and the value unchanged, with no validation.
            OnReceivedClientPoint?.Invoke(client, point);
        }
        private void HandleOnClientFailure(PipeClient obj)
        {
            Logger.Info(obj.ID);
        }

        private void HandleClientConnect(PipeClient obj)
        {
            Logger.Info("On Client Connected " + obj.ID.ToString());
        }

        private void HandlePipeServerStarted()
        {
            Logger.Info("Pipe server started");
        }

        private void HandlePipeServerFailure(string errorMessage)
        {
            Logger.Info("Error pipe: " + errorMessage);
        }
    }
}
