/*
 * Keeps one lobby-server connection alive and turns what the server pushes into events for the
 * lobby UI. Initialize parses the address, builds the client, module and controller, connects,
 * subscribes to the module and then registers the session. After registration succeeds, a timer
 * sends an ack every minute. When the connection is cleaned up, HandleCleanUp decides between
 * retrying through a timer that calls Initialize again and raising OnSignOff. The static
 * IsConnected, RetryCounter and IsLogIn flags are shared by every instance, and
 * DisposeMessageClient clears IsLogIn so later cleanups stop retrying.
 */
using GalaSoft.MvvmLight.Messaging;
using Belrevel.Common;
using Belrevel.Common.Clients;
using Belrevel.Common.Controllers;
using Belrevel.Common.Models;
using Belrevel.Common.Modules;
using Belrevel.Common.Networks;
using Belrevel.LobbyService;
using Belrevel.LobbyService.Controllers;
using Belrevel.LobbyService.Models;
using Belrevel.LobbyService.Modules;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

namespace Belrevel.Lobby
{
    public class MessageService : IDisposable
    {
        /// <summary>
        /// Static, so all instances share it: it is set true only after registration succeeds and
        /// false at the start of every cleanup.
        /// </summary>
        public static bool IsConnected;
        /// <summary>
        /// Static count of retries in a row. HandleCleanUp raises it and a successful registration
        /// resets it to 0.
        /// </summary>
        public static int RetryCounter;
        const string DefaultRetryMessage = "Retry connection";
        const int MaxRetry = 10;
        const int DefaultRetryTime = 5000;
        const int DefaultAckTime = 60000;
        /// <summary>
        /// Set by Initialize and cleared by DisposeMessageClient. HandleCleanUp only retries while
        /// it is true.
        /// </summary>
        static bool IsLogIn;
        LobbyClient client;
        LobbyClientModule clientModule;
        LobbyClientController clientController;
        /// <summary>
        /// Kept so that each retry calls Initialize with the same address string.
        /// </summary>
        string connectionURL;
        Timer serverPing;
        Timer retryConnection;

        public MessageService()
        {

        }

        /// <summary>
        /// The due time of 0 sends the first ack at once, then one every 60000 ms. If the
        /// controller is gone, the timer stops itself.
        /// </summary>
        void StartServerPing()
        {
            serverPing = new Timer((o) =>
            {
                if (clientController != null)
                {
                    clientController.SendAck();
                }
                else
                {
                    StopSeverPing();
                }
            }, null, 0, DefaultAckTime);
        }

        void StopSeverPing()
        {
            if (serverPing != null)
            {
                serverPing.Dispose();
            }
        }

        /// <summary>
        /// Periodic rather than one-shot: Initialize runs every 5000 ms until StopRetryConnection
        /// is called by a successful registration or by the next cleanup.
        /// </summary>
        void StartRetryConnection()
        {
            retryConnection = new Timer((o) =>
            {
                Initialize(connectionURL);
            }, null, DefaultRetryTime, DefaultRetryTime);
        }

        void StopRetryConnection()
        {
            if (retryConnection != null)
            {
                retryConnection.Dispose();
            }
        }

        public event Action<MessageData> OnAnnouncementAction;
        public event Action<LuckyDrawData> OnLuckyDrawAction;
        public event Action<PrizeData> OnPrizeAction;
        public event Action<PointData, long> OnPointAction;
        public event Action<float, long> OnJackpotAction;
        public event Action<string[], int[], long[]> OnInGameJackpotAction;
        public event Action<string> OnSignOff;
        public event Action<SyncTimeMessage> OnSyncTimeMessageReceive;

        /// <summary>
        /// IsLogIn is set and the address stored before the empty check, so an empty address
        /// returns without creating a client but still leaves retries enabled.
        /// </summary>
        public void Initialize(string serverDomain)
        {
            IsLogIn = true;
            connectionURL = serverDomain;
            if (string.IsNullOrEmpty(serverDomain))
            {
                return;
            }

            // Expects at least three ';'-separated parts: part 0 is the port, part 1 the domain,
            // and part 2 is passed on to Connect. For example, "8080;host;x" gives port 8080 and
            // domain "host". A non-numeric port makes int.Parse throw.
            string[] info = serverDomain.Trim().Split(';');

            client = new LobbyClient();
            clientModule = new LobbyClientModule(client.ServiceRegister);
            clientController = new LobbyClientController(client);

            client.ServiceRegister.SessionInfo = new SessionInfo
            {
                SessionHash = Model.SessionData.AccountModel.SessionHash,
                Token = Model.SessionData.AccountModel.SessionOCode,
                Domain = info[1],
                Port = int.Parse(info[0]),
                GameAssetKey = string.Empty
            };

            Logger.Debug($"Client Version {LobbyClientParameter.Version}");
            client.ServiceRegister.GameCode = LobbyClientParameter.LobbyServiceCode;
            client.ServiceRegister.GameHash = LobbyClientParameter.GameHash;
            // Any cleanup of the client goes through HandleCleanUp, which drives the retry logic.
            client.OnClientCleanUp = HandleCleanUp;
            client.ServiceRegister.NetworkModuleRegister.RegisterModule(clientModule);

            // A failed connect goes into the same HandleCleanUp path as a dropped connection, so
            // it is retried too.
            client.Connect(info[1], int.Parse(info[0]), info[2]).OnDone((f) =>
            {
                Exception exception = f.GetException();

                if (exception != null)
                {
                    Logger.Error(exception);
                    HandleCleanUp(null);
                    return;
                }

                // Handlers are attached only after the connect succeeds, on the module created in
                // this call.
                clientModule.OnAnnouncementAction += ClientModule_OnAnnouncementAction;
                clientModule.OnCommandAction += ClientModule_OnCommandAction;
                clientModule.OnJackpotAction += ClientModule_OnJackpotAction;
                clientModule.OnLuckyDrawAction += ClientModule_OnLuckyDrawAction;
                clientModule.OnGameJackpotAction += ClientModule_OnGameJackpotAction;
                clientModule.OnMessageAction += ClientModule_OnMessageAction;
                clientModule.OnPointAction += ClientModule_OnPointAction;
                clientModule.OnQuitAction += ClientModule_OnQuitAction;
                clientModule.OnRefreshAction += ClientModule_OnRefreshAction;
                clientModule.OnSessionEventAction += ClientModule_OnSessionEventAction;
                clientModule.OnPrizeAction += ClientModule_OnPrizeAction;
                clientModule.OnCompetitionAction += ClientModule_OnCompetitionAction;
                clientModule.OnCompetitionWinnerAction += ClientModule_OnCompetitionWinnerAction;

                // Registers using the session token and the session info built above. Only a
                // successful result counts as connected.
                clientController.Register(client.ServiceRegister.SessionInfo.Token, LobbyClientParameter.Version, client.ServiceRegister.GameCode, client.ServiceRegister.SessionInfo).OnDone((func) =>
                {


                    Exception regException = func.GetException();
                    if (regException != null)
                    {
                        Logger.Error(regException);
                        // A registration error signs off with an empty message and does not retry.
                        if (OnSignOff != null)
                        {
                            OnSignOff(string.Empty);
                        }
                    }
                    else
                    {
                        // The ping is stopped before it is started so that only one ack timer
                        // runs. The retry timer is stopped so it no longer calls Initialize.
                        RetryCounter = 0;
                        StopSeverPing();
                        StopRetryConnection();
                        StartServerPing();
                        IsConnected = true;
                    }

                });
            });
        }

        private void ClientModule_OnGameJackpotAction(GameJackpotData obj)
        {
        }

        void ClientModule_OnPrizeAction(PrizeData obj)
        {
            Logger.Info($"ClientModule_OnPrizeAction {obj.Type} - Value : {obj.Value}");
            OnPrizeAction?.Invoke(obj);
        }

        private void ClientModule_OnCompetitionAction(Belrevel.LobbyService.Models.CompetitionData obj)
        {
            Logger.Info($"ClientModule_OnCompetitionAction {obj.Name}");
        }

        private void ClientModule_OnCompetitionWinnerAction(Belrevel.LobbyService.Models.CompetitionWinnerData obj)
        {
            Logger.Info($"ClientModule_OnCompetitionWinnerAction {obj.PrizeName}");
        }

        private void ClientModule_OnRefreshAction(Belrevel.Common.Models.RefreshData data)
        {
            Logger.Info($"ClientModule_OnRefreshAction {data.CurrentPoints}");
        }

        private void ClientModule_OnQuitAction(Belrevel.Common.Models.QuitRequestData obj)
        {
            Logger.Info($"ClientModule_OnQuitAction {obj.Reason}");
        }

        private void ClientModule_OnMessageAction(Belrevel.Common.Models.MessageData obj)
        {
            Logger.Info($"ClientModule_OnMessageAction {obj.Message}");
        }

        private void ClientModule_OnLuckyDrawAction(Belrevel.LobbyService.Models.LuckyDrawData obj)
        {
            Logger.Info($"ClientModule_OnLuckyDrawAction {obj.PostLink}");
            OnLuckyDrawAction?.Invoke(obj);
        }

        /// <summary>
        /// Besides the jackpot values, this message also carries server time.
        /// </summary>
        private void ClientModule_OnJackpotAction(Belrevel.LobbyService.Models.JackpotData obj)
        {
            Logger.Info($"ClientModule_OnJackpotAction");

            var data = obj.GetPointData();
            // Pairs the server time with local ticks taken on arrival, stores the pair in session
            // data, and raises it to subscribers.
            var timeSync = new SyncTimeMessage
            {
                SeverTime = obj.CurrentTime,
                MarkedTime = DateTime.Now.Ticks
            };
            Model.SessionData.SyncTime = timeSync;

            var onSyncTimeMessageReceive = this.OnSyncTimeMessageReceive;
            onSyncTimeMessageReceive?.Invoke(timeSync);

            if (OnJackpotAction != null)
            {
                try
                {
                    // ToDictionary throws on duplicate keys. That is caught below, so the lobby
                    // jackpot event is skipped. The lookup here uses the dictionary's default,
                    // case-sensitive matching.
                    var dataList = data.ToDictionary(x => x.Key, x => x.Value);
                    long currentJackpot;
                    if (dataList.TryGetValue(LobbyClientParameter.LobbyServiceCode, out currentJackpot))
                    {
                        OnJackpotAction(obj.Timeout, currentJackpot);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message.ToString());
                }
            }
            if (OnInGameJackpotAction != null)
            {
                // Every entry whose key is not the lobby code, compared without regard to case,
                // counts as an in-game jackpot. Each one gets the message's single Timeout value.
                // For example, entries {lobby code: 500, G1: 100, G2: 200} with Timeout 30 give
                // OnJackpotAction(30, 500) and OnInGameJackpotAction(["G1","G2"], [30,30],
                // [100,200]).
                string[] gameJackpotCodes = data.Where(x => string.Compare(x.Key, LobbyClientParameter.LobbyServiceCode, true) != 0).Select(a => a.Key).ToArray();
                long[] gameJackpotValues = data.Where(x => string.Compare(x.Key, LobbyClientParameter.LobbyServiceCode, true) != 0).Select(a => a.Value).ToArray();
                int[] gameJackpotTimeout = new int[gameJackpotValues.Length];
                for (int i = 0; i < gameJackpotTimeout.Length; i++)
                {
                    gameJackpotTimeout[i] = obj.Timeout;
                }
                OnInGameJackpotAction(gameJackpotCodes, gameJackpotTimeout, gameJackpotValues);
            }
        }

        private void ClientModule_OnCommandAction(Belrevel.LobbyService.Models.CommandData obj)
        {
            Logger.Info($"ClientModule_OnCommandAction {obj.CommandText}");
        }

        private void ClientModule_OnAnnouncementAction(Belrevel.Common.Models.MessageData data)
        {
            Logger.Info($"ClientModule_OnAnnouncementAction {data.Message}");
            OnAnnouncementAction?.Invoke(data);
        }

        /// <summary>
        /// Maps each sign-off type to a message for the user. Types not listed keep "Default
        /// message".
        /// </summary>
        private void ClientModule_OnSessionEventAction(Belrevel.LobbyService.Models.SessionEventData obj)
        {
            string errorMessage = "Default message";
            switch (obj.SessionEventType)
            {
                case SessionEventType.Five_MinutesLogOff_Manual:
                    errorMessage = "Your account have been signed off";
                    break;
                case SessionEventType.Five_MinutesLogOff_Timeout:
                    errorMessage = "Session Time Out";
                    break;
                case SessionEventType.Five_MinutesLogOff_NewLogIn:
                    errorMessage = "Your account has been signed in from different machine";
                    break;
                case SessionEventType.Five_MinutesLogOff_Shutdown:
                    errorMessage = "Your account have been signed off";
                    break;
                case SessionEventType.Five_MinutesLogOff_Suspended:
                    errorMessage = "Your account have been suspended";
                    break;
                case SessionEventType.Five_MinutesLogOff_AccountDisable:
                    errorMessage = "Your account have been disabled";
                    break;
                default:
                    break;
            }

            // A non-empty Reason from the server replaces whichever message was chosen above.
            if (!string.IsNullOrEmpty(obj.Reason))
                errorMessage = obj.Reason;

            if (OnSignOff != null)
            {
                OnSignOff(errorMessage);
            }
        }

        private void ClientModule_OnPointAction(Belrevel.LobbyService.Models.PointData data)
        {
            Logger.Info($"ClientModule_OnPointAction {data.CurrentPoint}");
            // The second argument is a fresh ID from the service register for each point update.
            OnPointAction?.Invoke(data, client.ServiceRegister.GenerateID());
        }

        #region RequestRefresh
        /// <summary>
        /// Uses the controller created by Initialize, so it needs a prior Initialize with a
        /// non-empty address. On error it only logs, and the callback is never called.
        /// </summary>
        public void RequestRefresh(Action<long> onRefreshCallback)
        {
            clientController.Refresh().OnDone(func =>
            {
                Exception exception = func.GetException();

                if (exception != null)
                {
                    Logger.Error(string.Format("Refresh Point::RequestResult ::: {0}", exception));
                    return;
                }

                RefreshData result = func.GetResult();
                onRefreshCallback.Invoke(result.CurrentPoints);
            });
        }
        #endregion
        /// <summary>
        /// Stops both timers and clears IsLogIn first, so any cleanup that happens after this call
        /// does not start a retry.
        /// </summary>
        public void DisposeMessageClient()
        {
            StopSeverPing();
            StopRetryConnection();
            IsLogIn = false;
            // A client that is still retrying is disposed as well.
            if (!IsConnected && client == null)
            {
                // With no connection and no client, it returns here before the events are cleared.
                return;
            }
            if (clientController != null)
            {
                clientController = null;
            }
            if (client != null)
            {
                client.Dispose();
                client = null;
            }

            // Clears the subscribers of the outward events after the client is released.
            Dispose();
        }

        /// <summary>
        /// Runs after a failed connect and when the client cleans up. It stops both timers and then
        /// either signs off or schedules a retry.
        /// </summary>
        protected void HandleCleanUp(NetworkSession networkSession)
        {
            try
            {
                IsConnected = false;

                StopSeverPing();

                StopRetryConnection();

                // At least one non-loopback interface that is up counts as an available network.
                // Without one, the user is signed off with a message and no retry happens.
                bool networkAvailable = false;
                foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up)
                    {
                        networkAvailable = true;
                    }
                }

                if (!networkAvailable)
                {
                    if (OnSignOff != null)
                    {
                        OnSignOff("There are no network connection available, Please try again later!");
                    }
                    return;
                }

                if (IsLogIn)
                {
                    // Counting from 0, ten cleanups each start a retry timer. The eleventh cleanup
                    // without a successful registration in between resets the count and signs off
                    // with an empty message.
                    if (RetryCounter >= MaxRetry)
                    {
                        Logger.Error("Retry too many log out");
                        RetryCounter = 0;

                        OnSignOff?.Invoke(string.Empty);
                    }
                    else
                    {
                        RetryCounter++;
                        Logger.Debug("Retry connection : " + RetryCounter);
                        StartRetryConnection();
                    }
                }


            }
            catch (Exception ex)
            {
                Logger.Error($"Exception in hancle cleanup: {ex}");
            }
        }

        /// <summary>
        /// Sets the outward events listed to null so their subscribers are released. Handlers
        /// attached to the client module are left in place.
        /// </summary>
        public void Dispose()
        {
            OnSyncTimeMessageReceive = null;
            OnAnnouncementAction = null;
            OnLuckyDrawAction = null;
            OnPointAction = null;
            OnJackpotAction = null;
            OnInGameJackpotAction = null;
            OnSignOff = null;
        }
    }
}
