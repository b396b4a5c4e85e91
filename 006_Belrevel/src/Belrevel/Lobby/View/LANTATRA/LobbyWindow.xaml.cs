/*
 * Hosts the lobby window: it shows the player's balance, the jackpots and the games of the
 * selected group, downloads and launches games, and talks to running game clients over a named
 * pipe server while a message service pushes balance, announcement, jackpot, lucky-draw and
 * sign-off events. Pipe and message-service events arrive off the UI thread, so they go through
 * the Dispatcher before they touch controls or the view model. One 50 ms timer drives the jackpot
 * countdowns, the network broadcast, the balance push and the balance poll. That timer is created
 * on the first in-game jackpot message. Balance changes flow through UpdateBalance or SetBalance
 * into SessionData and the view model, and lastBudget, guarded by lockBudget, carries the newest
 * value to the budget push. Logout tears things down in order: trackers, timer, pipe and message
 * service first, then server sign-out on a task, then process cleanup and closing the window on
 * the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Web;
using Encryptions = extractor.EncryptionUtilities;
using Daltetec.Contract.Models;
using Belrevel.Common;
using Belrevel.Common.Models;
using Belrevel.Common.Native.Windows;
using Belrevel.LobbyService.Models;
using Belrevel.Lobby.Core;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Downloader;
using Belrevel.Lobby.Manager;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.ViewModel;
using CommonServiceLocator;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows.Markup;
using GalaSoft.MvvmLight.Messaging;
using RestSharp;
using System.Management;
using System.Runtime.InteropServices;

namespace Belrevel.Lobby.View.LANTATRA
{
    /// <summary>
    /// Interaction logic for LobbyWindow.xaml
    /// </summary>
    public partial class LobbyWindow : Window, IComponentConnector, IStyleConnector
    {
        #region User32 methods

        /// <summary>
        /// Win32 lookup of a top-level window; passing null as the class name makes the match
        /// depend on the window title alone, and IntPtr.Zero comes back when nothing matches.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Win32 SendMessage, which blocks until the target window has processed the message.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", SetLastError = true)]
        static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        #endregion
        /// <summary>
        /// Holds every token source created for a game download, a lucky-draw download or a client
        /// tracker, so that CancelAllProcesses can cancel them all at logout.
        /// </summary>
        private List<CancellationTokenSource> cancelTokenSources = new List<CancellationTokenSource>();
        /// <summary>
        /// The screen-mode buttons; SetUpScreen hides the one for the current mode and shows the
        /// rest.
        /// </summary>
        List<Button> lstButton;
        /// <summary>
        /// Pointer position, relative to the drag button, when the left button went down;
        /// MoveWindow measures the drag distance from it.
        /// </summary>
        Point startPoint;
        /// <summary>
        /// The thresholds below are in milliseconds and are counted up by the main timer in
        /// MainTimerStep increments: 30000 / 50 is 600 ticks, 500 / 50 is 10 ticks and 600000 / 50
        /// is 12000 ticks.
        /// </summary>
        const int NetworkUpdateThreshold = 30000; // 30 second
        const int BudgetUpdateThreshold = 500; // 0.5 second
        const int CheckingBalanceThreshold = 600000; // 10 minutes
        const int MainTimerStep = 50; // 50 ms
        /// <summary>
        /// Name under which the pipe server for game clients is created.
        /// </summary>
        const string PIPE_SERVER_NAME = "Downloader";
        /// <summary>
        /// Overscroll bounce storyboard, looked up once in the constructor and retargeted at lvGame
        /// each time it runs.
        /// </summary>
        Storyboard sbBounce;
        const string Welcome = "Welcome {0}";

        /// <summary>
        /// True shows raw points and false shows currency amounts. The balance click toggles it
        /// unless the currency is locked, and every jackpot and balance formatter reads it.
        /// </summary>
        bool showPoint;

        /// <summary>
        /// Drives the main jackpot counter; its callback updates tbJackpotMain.
        /// </summary>
        LOBJackpotManager jackpotManager;
        /// <summary>
        /// Created on the first in-game jackpot message and disposed at logout; until it exists,
        /// none of the periodic work runs.
        /// </summary>
        Timer mainTimer;
        /// <summary>
        /// Drives the per-game jackpot counters; its callback updates the matching game tile.
        /// </summary>
        LOBInGameJackpot inGameJackpotManager;
        PipeServer pipeServer;
        MessageService messageService;
        /// <summary>
        /// Guards lastBudget between UpdateBalance, which writes it, and the budget push task,
        /// which sends it and clears it.
        /// </summary>
        object lockBudget = new object();
        object obj = new object();
        object objLock = new object();
        /// <summary>
        /// Last lucky-draw payload, handed to a client that identifies itself as "LuckyDraw" when
        /// it asks for session info.
        /// </summary>
        LuckyDrawInfo luckyDrawInfoData;
        NotificationManager notificationManager;
        /// <summary>
        /// The open message box that still waits for a credit acknowledgement, or null when none is
        /// pending.
        /// </summary>
        JJ88MessageBox messageBoxTrack;
        private UpdateNetworkManager updateNetworkManager;
        /// <summary>
        /// Millisecond counters advanced by the main timer callback; each resets to 0 when it
        /// reaches its threshold.
        /// </summary>
        int networkUpdateCounter, budgetUpdateCounter, checkBalanceCounter;
        /// <summary>
        /// Newest balance in currency units that has not been pushed yet; null means nothing is
        /// pending.
        /// </summary>
        double? lastBudget;

        /// <summary>
        /// Everything in the constructor runs on the UI thread. The view model, the settings and
        /// SessionData.AccountModel must already be filled in, because the formatting and list
        /// setup read them straight away.
        /// </summary>
        public LobbyWindow()
        {
            this.InitializeComponent();
            // Clears the flag that Logout sets, so a new lobby session starts as signed in.
            SessionData.IsSignOut = false;
            // Shows points by default unless the account prefers currency.
            showPoint = !SessionData.AccountModel.IsShowCurrencyByDefault;


            // Every pipe handler is attached before Start, so no event raised after the server
            // starts goes unhandled.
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

            messageService = new MessageService();
            string domain = string.Empty;
            // With both a custom port and a custom domain set, the message service gets
            // "port;domain;localhost", for example "9000;host;localhost". Otherwise it gets the
            // account's message URL.
            if (!string.IsNullOrEmpty(Setting.CustomDomain) && !string.IsNullOrEmpty(Setting.CustomPort))
            {
                domain = string.Format("{0};{1};localhost", Setting.CustomPort, Setting.CustomDomain);
            }
            else
            {
                domain = SessionData.AccountModel.MessageURL;
            }
            messageService.Initialize(domain);
            messageService.OnPointAction += MessageService_OnPointUpdated;
            messageService.OnSignOff += MessageService_OnSignOff;
            messageService.OnAnnouncementAction += MessageService_OnAnnouncementUpdated;
            messageService.OnSyncTimeMessageReceive += MessageService_OnSyncTimeMessageReceive; 
            messageService.OnLuckyDrawAction += MessageService_OnLuckyDraw;
            messageService.OnJackpotAction += MessageService_OnJackpotAction;
            messageService.OnInGameJackpotAction += MessageService_OnInGameJackpotAction;

            sbBounce = FindResource("sbBounce") as Storyboard;
            // The list must exist before SetUpScreen runs, because SetUpScreen changes visibility
            // through it.
            lstButton = new List<Button> { btnMaximize, btnFullScreen, btnSmall, btnMedium, btnMaximizeRight };

            // Display or preference changes in the system lay the window out again for the current
            // screen mode.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;

            FormatListView();
            tbWelcome.Text = string.Format(Welcome, SessionData.AccountModel.Username);
            // The constructor formats the account's point balance straight away, so the header is
            // filled in before any server update arrives.
            SetBalance((decimal)SessionData.AccountModel.Point);
            ChangeBackgroundVolume(true, SettingConfigurations.MusicVolume);
            ChangeBackgroundVolume(false, SettingConfigurations.SoundVolume);

            jackpotManager = new LOBJackpotManager();
            jackpotManager.OnMainJackpotCallback += JackpotManager_OnMainJackpotCallback;

            inGameJackpotManager = new LOBInGameJackpot();
            inGameJackpotManager.OnGameJackpotCallBack += InGameJackpotManager_OnGameJackpotCallBack;

            // Picks the second menu entry when there is more than one and the favourites menu
            // setting is on; otherwise it picks the first.
            if (lbMenu.Items.Count > 1 && Setting.IsFavoriteMenuDisplay)
            {
                lbMenu.SelectedIndex = 1;
            }
            else
            {
                lbMenu.SelectedIndex = 0;
            }

            SetUpScreen();
            // The notification manager rotates announcements across the five text blocks inside
            // grdAnnouncement.
            notificationManager = new NotificationManager(this);
            notificationManager.AddTextBlock(tbAnnouncement1);
            notificationManager.AddTextBlock(tbAnnouncement2);
            notificationManager.AddTextBlock(tbAnnouncement3);
            notificationManager.AddTextBlock(tbAnnouncement4);
            notificationManager.AddTextBlock(tbAnnouncement5);
            notificationManager.InitNotification(grdAnnouncement);
            updateNetworkManager = new UpdateNetworkManager();
            // A failure in the network manager is handled as a forced sign-off with a fixed
            // message.
            updateNetworkManager.OnFailure += UpdateNetworkManager_OnFailure;
            updateNetworkManager.Start();
            LoadSoundSetting();
        }

        /// <summary>
        /// Forwards server time sync messages to every connected game client.
        /// </summary>
        private void MessageService_OnSyncTimeMessageReceive(SyncTimeMessage obj)
        {
            if (pipeServer != null)
            {
                pipeServer.SendSyncTimeToAllClient(obj);
            }
        }

        private void PipeServer_OnWindowStateReceived(PipeClient arg1, WindowStateMessage arg2)
        {
            Logger.Debug(string.Format("OnWindowStateReceived {0}", arg2.State));
        }

        /// <summary>
        /// Reuses the sign-off path, so the user sees the message and is logged out back to the
        /// main window.
        /// </summary>
        private void UpdateNetworkManager_OnFailure(string obj)
        {
            MessageService_OnSignOff("Connection issue encountered. Please try again later");
        }

        /// <summary>
        /// Detaches the pipe handlers during Logout, after the server has been told to quit and has
        /// been disposed.
        /// </summary>
        private void UnHookPipeSever()
        {
            if (pipeServer != null)
            {
                pipeServer.OnFailure -= HandlePipeServerFailure;
                pipeServer.OnStarted -= HandlePipeServerStarted;
                pipeServer.OnConnected -= HandleClientConnect;
                pipeServer.OnClientStopped -= HandleOnClientFailure;
                pipeServer.OnClientPointsReceived -= HandleReceiveClientPoints;
                pipeServer.OnClientRequestSessionInfoReceived -= HandleClientRequestSessionInfoReceived;
                pipeServer.OnCreditAckReceive -= HandleOnCreditAckReceive;
                pipeServer.OnSpecialEventMessageReceived -= HandleSpecialEventMessageReceived;
            }
        }

        /// <summary>
        /// Hands the server's main jackpot value and delay to the jackpot manager; the timer ticks
        /// it afterwards.
        /// </summary>
        private void MessageService_OnJackpotAction(float delay, long currentJackpotValue)
        {
            jackpotManager.InitMainJackpot(delay, currentJackpotValue);
        }

        /// <summary>
        /// Besides feeding the per-game jackpots, this is where the shared 50 ms timer starts. It
        /// starts at once (due time 0) and runs on a thread-pool thread, so its callback touches UI
        /// state only through the handlers it calls.
        /// </summary>
        private void MessageService_OnInGameJackpotAction(string[] jackpotCode, int[] delay, long[] point)
        {
            if (mainTimer == null)
            {
                // Every 50 ms the callback advances both jackpot managers. After 600 ticks (30 s)
                // it broadcasts through the network manager, after 10 ticks (0.5 s) it pushes the
                // pending balance, and after 12000 ticks (10 min) it polls the server balance.
                mainTimer = new Timer(o =>
                {
                    inGameJackpotManager.CheckTimer(MainTimerStep);
                    jackpotManager.CheckTimer(MainTimerStep);
                    networkUpdateCounter += MainTimerStep;
                    if (networkUpdateCounter >= NetworkUpdateThreshold)
                    {
                        networkUpdateCounter = 0;
                        if (updateNetworkManager != null)
                        {
                            updateNetworkManager.SendBroadcast();
                        }
                    }
                    budgetUpdateCounter += MainTimerStep;
                    if (budgetUpdateCounter >= BudgetUpdateThreshold)
                    {
                        budgetUpdateCounter = 0;
                        SyncBudgetWithKiosk();
                    }
                    checkBalanceCounter += MainTimerStep;
                    if (checkBalanceCounter >= CheckingBalanceThreshold)
                    {
                        checkBalanceCounter = 0;
                        CheckCurrentBalance();
                    }
                }, null, 0, MainTimerStep);
            }
            inGameJackpotManager.InitGamesJackpot(jackpotCode, delay, point);
        }

        /// <summary>
        /// Pushes the newest pending balance when a custom API base URL is set. It runs on a task,
        /// so the timer thread does not wait for the network.
        /// </summary>
        private void SyncBudgetWithKiosk()
        {
            Task.Factory.StartNew(() =>
            {
                // Because UpdateBalance takes the same lock to write lastBudget, a balance that
                // arrives during the send waits and is set after the null assignment below, so it
                // is not lost.
                lock (lockBudget)
                {
                    if (!string.IsNullOrEmpty(Setting.CustomAPIBaseURL) && lastBudget != null)
                    {
                        try
                        {
                            gameDataService.SendPointUpdate(SessionData.AccountModel.Username, lastBudget.Value);
                            // Cleared only after a successful send; after a failure the value
                            // stays pending and the next 0.5 s tick retries it.
                            lastBudget = null;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(string.Format("Send Point Update Fail {0}", ex));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Stores the jackpot value and renders it on the UI thread. For example, 250000 points at
        /// a point rate of 0.01 shows as 2500 in the balance format, after a leading space left by
        /// the empty currency argument.
        /// </summary>
        void JackpotManager_OnMainJackpotCallback(long value)
        {
            tbJackpotMain.Dispatcher.Invoke(new Action(() =>
            {
                this.mainJackpot = value;
                if (showPoint)
                {
                    this.tbJackpotMain.Text = string.Format("{0}", mainJackpot);
                }
                else
                {
                    decimal di = (decimal)mainJackpot * SessionData.AccountModel.PointRate;
                    var format = "{0} {1:" + (string.IsNullOrEmpty(SessionData.BalanceFormat) ? Setting.DefaultBalanceFormat : SessionData.BalanceFormat) + "}";
                    this.tbJackpotMain.Text = string.Format(CultureInfo.InvariantCulture, format, "", di);
                }
            }));
        }

        /// <summary>
        /// Updates the jackpot of the matching game tile, matched by code without regard to case.
        /// Only games in the list of the current group are searched, so other games are not
        /// updated.
        /// </summary>
        void InGameJackpotManager_OnGameJackpotCallBack(string gameCode, long point)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                var gameInfo = this.ViewModel.Games.Game.FirstOrDefault(x => x.Code.Equals(gameCode, StringComparison.InvariantCultureIgnoreCase));
                if (gameInfo != null)
                {
                    gameInfo.Point = point;
                    if (showPoint)
                    {
                        gameInfo.JackpotValue = string.Format("{0}", point);
                    }
                    else
                    {
                        decimal di = (decimal)point * SessionData.AccountModel.PointRate;
                        var format = "{0} {1:" + (string.IsNullOrEmpty(SessionData.BalanceFormat) ? Setting.DefaultBalanceFormat : SessionData.BalanceFormat) + "}";
                        gameInfo.JackpotValue = string.Format(CultureInfo.InvariantCulture, format, "", di);
                    }
                }
            }));
        }

        /// <summary>
        /// Each effect rewinds to the start before playing, so a quick repeat click replays the
        /// sound from the beginning instead of resuming where it stopped.
        /// </summary>
        public void PlaySound(VolumeType type)
        {
            switch (type)
            {
                case VolumeType.SelectGame:
                    meSelectGameClick.Position = TimeSpan.Zero;
                    meSelectGameClick.Play();
                    break;

                case VolumeType.SelectMenu:
                    meSelectSectionClick.Position = TimeSpan.Zero;
                    meSelectSectionClick.Play();
                    break;

                case VolumeType.Login:
                    meLoginClick.Position = TimeSpan.Zero;
                    meLoginClick.Play();
                    break;

                case VolumeType.ButtonClick:
                    meDefaultButtonClick.Position = TimeSpan.Zero;
                    meDefaultButtonClick.Play();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the point balance and its currency value in SessionData and formats the header.
        /// It runs through Dispatcher.Invoke, so callers on any thread may use it.
        /// </summary>
        private void SetBalance(decimal point)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Currency value is points times the account's point rate; for example, 1500
                // points at 0.01 gives 15.
                decimal di = point * SessionData.AccountModel.PointRate;
                // The cast drops any fractional part of the point value.
                SessionData.AccountModel.Point = (long)point;
                SessionData.Balance = di;
                if (showPoint)
                {
                    // Point mode uses SessionData.PointFormat, or the default when it is empty.
                    // Currency mode prefixes the currency code to the amount in the balance
                    // format.
                    var pointFormat = "{0:" + (string.IsNullOrEmpty(SessionData.PointFormat) ? Setting.DefaultPointFormat : SessionData.PointFormat) + "}";
                    this.ViewModel.Balance = string.Format(CultureInfo.InvariantCulture, pointFormat, point);
                }
                else
                {
                    var format = "{0} {1:" + (string.IsNullOrEmpty(SessionData.BalanceFormat) ? Setting.DefaultBalanceFormat : SessionData.BalanceFormat) + "}";
                    this.ViewModel.Balance = string.Format(CultureInfo.InvariantCulture, format, SessionData.AccountModel.Currency, di);
                }
            }));
        }

        /// <summary>
        /// Resolved from the service locator on every access, not cached.
        /// </summary>
        IAuthenticationService authenticationService
        {
            get { return ServiceLocator.Current.GetInstance<IAuthenticationService>(); }
        }

        IGameDataService gameDataService
        {
            get { return ServiceLocator.Current.GetInstance<IGameDataService>(); }
        }

        IGameAccessService gameAccessService
        {
            get { return ServiceLocator.Current.GetInstance<IGameAccessService>(); }
        }

        private void HandleSpecialEventMessageReceived(PipeClient arg1, string arg2)
        {
        }

        /// <summary>
        /// A running game client acknowledged credit message id. It runs on the UI thread because
        /// it closes a window and changes hit testing.
        /// </summary>
        private void HandleOnCreditAckReceive(PipeClient client, long id)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // The ack is forwarded only when a tracked acknowledge box is still open.
                    // The tracker is cleared before the box closes, so neither its close nor a
                    // second ack for the same box sends anything. Hit testing is restored in every
                    // case, including when this path throws.
                    if (messageBoxTrack != null)
                    {
                        var trackedBox = messageBoxTrack;
                        messageBoxTrack = null;
                        trackedBox.Close();
                        SendCreditAck(id);
                    }
                }
                catch(Exception ex)
                {
                    Logger.Debug("HandleOnCreditAckReceive failed");
                    Logger.Error(ex);
                }
                this.IsHitTestVisible = true;
            }), null);
        }

        /// <summary>
        /// Passes the acknowledgement for credit message id on to the pipe server; it does nothing
        /// when there is no server.
        /// </summary>
        private void SendCreditAck(long id)
        {
            if (pipeServer != null)
            {
                pipeServer.SendCreditAckMessage(id);
            }
        }

        /// <summary>
        /// A game client asks for its session. The work runs on a task, so the pipe's event thread
        /// is not held while the game settings are fetched over the network.
        /// </summary>
        private void HandleClientRequestSessionInfoReceived(PipeClient client, string gameCode)
        {
            Task.Factory.StartNew(() =>
            {
                // Without a session token the client is told to quit instead of being given a
                // session.
                if (string.IsNullOrEmpty(SessionData.AccountModel.SessionOCode))
                {
                    client.SendQuit();
                    return;
                }
                // The client identifies itself by its mutex name, compared without regard to case.
                var gameInfo = SessionData.ListOfGames.Game.FirstOrDefault(x => x.MutexName.Equals(gameCode, StringComparison.InvariantCultureIgnoreCase));
                try
                {
                    if (gameInfo != null)
                    {
                        // SmartFox games always use their own domain and port; other games use the
                        // custom domain or port when one is set. A port that is not a number makes
                        // int.Parse throw, and the outer catch logs it.
                        var sessionInfo = new SessionInfo
                        {
                            SessionHash = SessionData.AccountModel.SessionHash,
                            Token = SessionData.AccountModel.SessionOCode,
                            Domain = gameInfo.IsSmartFox ? gameInfo.GameDomain : (string.IsNullOrEmpty(Setting.CustomDomain) ? gameInfo.GameDomain : Setting.CustomDomain),
                            GameAssetKey = gameInfo.GameAssetKey,
                            Port = gameInfo.IsSmartFox ? int.Parse(gameInfo.GamePort) : (string.IsNullOrEmpty(Setting.CustomPort) ? int.Parse(gameInfo.GamePort) : int.Parse(Setting.CustomPort)),
                            Currency = SessionData.AccountModel.Currency,
                            PointRate = SessionData.AccountModel.PointRate,
                            RollbarGameToken = SessionData.AccountModel.RollbarGameToken,
                            RollbarGameEnvironment = SessionData.AccountModel.RollbarEnvironment,
                            IsNew = SessionData.AccountModel.IsNew,
                            IsShowCurrencyByDefault = SessionData.AccountModel.IsShowCurrencyByDefault,
                            Version = gameInfo.BundleVersion
                        };
                        try
                        {
                            // The session info goes first, then the time sync, then the decrypted
                            // game settings, so the client has its session before any settings
                            // arrive.
                            pipeServer.SendSessionInfo(client, sessionInfo, gameInfo.GameHash);
                            pipeServer.SendSyncTime(client, SessionData.SyncTime);
                            var strSetting = gameDataService.GetGameSetting(SessionData.AccountModel.SessionOCode, gameInfo.Code.ToLower());
                            if (!string.IsNullOrEmpty(strSetting))
                            {
                                // The decryption key is the lowercased username and the session
                                // token joined by a colon; the session hash is passed with it.
                                var hash = string.Format("{0}:{1}", SessionData.AccountModel.Username.ToLower(), SessionData.AccountModel.SessionOCode);
                                Logger.Info(string.Format("SessionHash {0}", string.IsNullOrEmpty(SessionData.AccountModel.SessionHash) ? "missing" : "present"));
                                var data = Encryptions.Decrypt(hash, SessionData.AccountModel.SessionHash, strSetting);
                                var strData = Encoding.UTF8.GetString(data);
                                pipeServer.SendGameSetting(client, strData);
                            }
                            // The lucky-draw client only receives the cached draw, and only when
                            // one has arrived. Every other client, including a lucky-draw client
                            // when no draw is cached, is registered with a ClientTracking keyed by
                            // its game info.
                            if (gameCode == "LuckyDraw" && luckyDrawInfoData != null)
                            {
                                pipeServer.SendLuckyDrawInfo(client, luckyDrawInfoData);
                            }
                            else
                            {
                                var trackClient = new ClientTracking(client, gameInfo);
                                // On init failure the tracker's token source and its
                                // TrackingClient entry are both removed, so CancelAllProcesses
                                // no longer reaches it.
                                trackClient.OnCLientInitFailure += (gi) =>
                                {
                                    cancelTokenSources.Remove(trackClient.CancelTokenSource);
                                    ProcessManager.TrackingClient.Remove(gi);
                                };
                                ProcessManager.TrackingClient.Add(gameInfo, trackClient);
                                cancelTokenSources.Add(trackClient.CancelTokenSource);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }
                    else
                    {
                        Logger.Error(string.Format("{0} does not have gameInfo", gameCode));
                        ShowMessageBox(false, "Error has occurred. Game can not be started!", null, true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Error {0}", ex.StackTrace));
                }
            });
        }

        /// <summary>
        /// A client reporting its points ends the tracking of that client: its entries have their
        /// restart counter reset and their tracker disposed.
        /// </summary>
        private void HandleReceiveClientPoints(PipeClient client, long point)
        {
            var markGameInfo = new List<GameInfo>();
            foreach (var kvp in ProcessManager.TrackingClient)
            {
                if (kvp.Value.client == client)
                {
                    markGameInfo.Add(kvp.Key);
                    kvp.Key.RestartCounter = 0;
                    kvp.Value.Dispose();
                }
            }
            // Entries are removed after the loop, so the collection is not changed while foreach
            // enumerates it.
            foreach (var gameInfo in markGameInfo)
            {
                ProcessManager.TrackingClient.Remove(gameInfo);
            }
            // The reported points become the balance, and the flag marks the balance as changed.
            UpdateBalance(point);
            SessionData.BalanceModify = true;
        }

        /// <summary>
        /// Called every 10 minutes from the main timer; the server call runs on a task, and a
        /// failure is only logged, so the next poll tries again.
        /// </summary>
        private void CheckCurrentBalance()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var point = gameAccessService.GetCurrentBalance(SessionData.AccountModel.SessionOCode);
                    UpdateBalance(point);
                }
                catch(Exception ex)
                {
                    Logger.Error(string.Format("Check balance Fail {0}", ex));
                }
            });
        }

        /// <summary>
        /// Sets the point balance, refreshes the display and queues the currency value for the next
        /// budget push.
        /// </summary>
        private void UpdateBalance(long point)
        {
            // Converted to double for the push; for example, 2000 points at a rate of 0.5 queues
            // 1000.0.
            var di = (double)((decimal)point * SessionData.AccountModel.PointRate);
            SessionData.AccountModel.Point = point;
            SetBalance((decimal)SessionData.AccountModel.Point);
            lock (lockBudget)
            {
                lastBudget = di;
            }
        }

        private void HandleOnClientFailure(PipeClient obj)
        {
        }

        private void HandleClientConnect(PipeClient obj)
        {

        }

        private void HandlePipeServerStarted()
        {
        }

        private void HandlePipeServerFailure(string errorMessage)
        {
        }

        /// <summary>
        /// Handles a server balance change. When the user should be told, the popup goes both to
        /// the game clients and to a local box, and either one can send the credit ack for id.
        /// </summary>
        void MessageService_OnPointUpdated(PointData data, long id)
        {
            try
            {
                if (data.NotifyUser)
                {
                    string changeType = "";
                    // A positive change is a deposit; zero or a negative change is shown as a cash
                    // out.
                    if (data.Change > 0)
                    {
                        changeType = "Deposit";
                    }
                    else
                    {
                        changeType = "Cash Out";
                    }
                    // The amounts shown are the absolute change and the new balance times the
                    // point rate. For example, a change of -200 at rate 0.5 with currency "USD"
                    // and 1000 points reads "Cash Out: USD 100" and "Balance: USD 500".
                    var message = string.Format("{0}: {1} {2:#,##0.##}\nBalance: {1} {3:#,##0.##}\n{4}", changeType, SessionData.AccountModel.Currency, Math.Abs(data.Change) * SessionData.AccountModel.PointRate, data.CurrentPoint * SessionData.AccountModel.PointRate, DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
                    var popMessage = new PopUpMessage
                    {
                        Message = message,
                        ID = id
                    };
                    pipeServer.SendPopUpMessage(popMessage);
                    ShowMessageBox(true, message, (isAcknowledge) =>
                        {
                            SendCreditAck(id);
                        }, true);
                }
                // After any popup, the new point total goes to the game clients and to the header
                // on the UI thread.
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (pipeServer != null)
                        {
                            pipeServer.SendPoints(data.CurrentPoint);
                        }
                        SetBalance((decimal)(data.CurrentPoint));
                    }));
            }
            catch (Exception ex)
            {
                Logger.Debug("MessageService_OnPointUpdated failed");
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Shows a non-modal message box on the UI thread unless a logout has started. With
        /// OnAcknowledge, the box becomes the tracked credit box and the window ignores input until
        /// it is acknowledged.
        /// </summary>
        private void ShowMessageBox(bool isConfirm, string message, Action<bool> OnAcknowledge = null, bool isKeepShowing = false)
        {
            if (!IsLogOut)
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Marks a lobby popup as open, so deactivating the window keeps the
                        // background music playing.
                        isPopupOpen = true;
                        // Only one tracked box is kept; a tracked box still open is closed before
                        // the new one is shown.
                        if (messageBoxTrack != null)
                        {
                            messageBoxTrack.Close();
                        }
                        var messageBox = new JJ88MessageBox(false, message);
                        if (OnAcknowledge != null)
                        {
                            messageBox.IsKeepShowing = true;
                            messageBoxTrack = messageBox;
                            this.IsHitTestVisible = false;
                        }
                        messageBox.IsKeepShowing = isKeepShowing;
                        // The tracked box acknowledges once, whether OK, its close or the game's
                        // ack comes first.
                        RoutedEventHandler acknowledge = (o, arg) =>
                        {
                            if (OnAcknowledge != null && messageBoxTrack == messageBox)
                            {
                                messageBoxTrack = null;
                                OnAcknowledge.Invoke(true);
                                this.IsHitTestVisible = true;
                            }
                        };
                        messageBox.CloseWindow += acknowledge;
                        messageBox.OKClick += acknowledge;
                        // Setting Owner throws when this window is already closing; the box is
                        // then still shown, without an owner.
                        try
                        {
                            messageBox.Owner = this;
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Main window is disposing");
                            Logger.Error(ex);
                        }
                        messageBox.Show();
                    }));
            }
        }

        /// <summary>
        /// A lucky draw pauses the running games, then downloads and starts the first game whose
        /// desktop group contains the additional-game group name.
        /// </summary>
        private void MessageService_OnLuckyDraw(LuckyDrawData obj)
        {
            luckyDrawInfoData = new LuckyDrawInfo
                {
                    Display = obj.Display,
                    ImageLink = obj.ImageLink,
                    OCode = obj.OCode,
                    PostLink = obj.PostLink,
                    SessionOCode = obj.SessionOCode,
                    Value = obj.Value
                };
            if (pipeServer != null)
            {
                pipeServer.SendPause();
            }
            // With no such game the draw info is still cached for a later client request, but
            // nothing is launched.
            var additionalGames = SessionData.ListOfGames.Game.FirstOrDefault(x => x.DesktopGroup.Contains(StaticData.AdditionalGameGroupName));
            if (additionalGames != null)
            {
                var cancelTokenSource = new CancellationTokenSource();
                // Registered so that a logout cancels this download.
                cancelTokenSources.Add(cancelTokenSource);
                var downloadManager = new DownloadManager(cancelTokenSource);
                var downloadTask = downloadManager.ProcessGame(additionalGames, true, null);
                // The continuation is attached before downloadTask.Start, so it runs exactly once
                // when the download task finishes, whatever the outcome.
                var continueTask = downloadTask.ContinueWith(t =>
                {
                    // Result is read only when the task neither faulted nor was cancelled; a
                    // failure or a cancellation goes to the log branch.
                    if (t.Exception == null && t.Status != TaskStatus.Canceled)
                    {
                        LuckyDrawData data = obj;
                        lock(data)
                        {
                            if (File.Exists(t.Result.ExtPath))
                            {
                                foreach (var gameProcess in ProcessManager.gameProcesses)
                                {
                                    try
                                    {
                                        // Running games are found by a window title equal to their
                                        // game code. Each one found is sent WM_COMMAND with wParam
                                        // 419, the same value as MIN_ALL, and a game whose window
                                        // is not found is only logged.
                                        IntPtr hWnd = FindWindow(null,
                                            gameProcess.GameCode);
                                        if (hWnd == IntPtr.Zero)
                                        {
                                            Logger.Debug(
                                                String.Format("Can not find client : {0}", gameProcess.GameCode)
                                                );
                                        }
                                        else
                                        {
                                            SendMessage(hWnd, WM_COMMAND, (IntPtr)419, IntPtr.Zero);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Debug(
                                            String.Format("Minimize game client {0} failed",
                                                gameProcess.GameCode));
                                        Logger.Error(ex);
                                    }
                                }
                                // The started process is added to the process list, so later
                                // checks and KillAllProcess at logout see it.
                                var luckyDrawGameProcess = Process.Start(t.Result.ExtPath);
                                ProcessManager.gameProcesses.Add(new GameProcess
                                {
                                    DataPath = t.Result.DataPath,
                                    ExtPath = t.Result.ExtPath,
                                    GameCode = t.Result.GameCode,
                                    Process = luckyDrawGameProcess
                                });
                            }
                        }
                    }
                    else
                    {
                        Logger.Debug(string.Format("Start additional game {0} failed", additionalGames.Code));
                        Logger.Error(t.Exception);
                    }
                    // The download manager is disposed on every path, and a disposal error is only
                    // logged.
                    try
                    {
                        downloadManager.Dispose();
                    }
                    catch(Exception ex)
                    {
                        Logger.Debug(string.Format("Dispose downloader of lucky draw game {0} failed", additionalGames.Code));
                        Logger.Error(ex);
                    }
                });
                // ProcessGame hands back a task that is not started, so it has to be started here.
                downloadTask.Start();
            }
        }

        /// <summary>
        /// Shows the announcement in the lobby ticker and forwards it to the game clients; both are
        /// skipped before the notification manager exists.
        /// </summary>
        private void MessageService_OnAnnouncementUpdated(MessageData obj)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (notificationManager != null)
                {
                    notificationManager.HandleReceiveNotification(obj.Message);
                    if (pipeServer != null)
                    {
                        pipeServer.SendAnnouncement(obj.Message);
                    }
                }
            }));
        }

        /// <summary>
        /// A forced sign-off, from the server or from a network failure. A non-empty message shows
        /// as a top-most box that stays up and is passed to Logout, so the next window can keep it;
        /// an empty message logs out silently.
        /// </summary>
        private void MessageService_OnSignOff(string message)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                JJ88MessageBox popUpMessage = null;
                if (!string.IsNullOrEmpty(message))
                {
                    isPopupOpen = true;
                    popUpMessage = new JJ88MessageBox(false, message);
                    popUpMessage.IsKeepShowing = true;
                    popUpMessage.Topmost = true;
                    popUpMessage.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    popUpMessage.Show();
                }
                this.IsHitTestVisible = false;
                Logout(popUpMessage);
            }));
        }

        /// <summary>
        /// Detaches the message-service handlers during Logout, so no late server event reaches a
        /// window that is closing.
        /// </summary>
        private void UnhookMessageService()
        {
            messageService.OnPointAction -= MessageService_OnPointUpdated;
            messageService.OnSyncTimeMessageReceive -= MessageService_OnSyncTimeMessageReceive;
            messageService.OnSignOff -= MessageService_OnSignOff;
            messageService.OnAnnouncementAction -= MessageService_OnAnnouncementUpdated;
            messageService.OnLuckyDrawAction -= MessageService_OnLuckyDraw;
            messageService.OnJackpotAction -= MessageService_OnJackpotAction;
            messageService.OnInGameJackpotAction -= MessageService_OnInGameJackpotAction;
        }
        /// <summary>
        /// WM_COMMAND is the Win32 command message id.
        /// </summary>
        const int WM_COMMAND = 0x111; const int MIN_ALL = 419; const int MIN_ALL_UNDO = 416;
        long mainJackpot;
        /// <summary>
        /// Set at the start of Logout and never cleared; it blocks new message boxes, the settings
        /// popup and game launch continuations.
        /// </summary>
        bool IsLogOut;
        /// <summary>
        /// Last pointer position seen by the drag-scroll handler, used to tell which way the
        /// pointer moved.
        /// </summary>
        Point movePoint;

        /// <summary>
        /// With quit false it returns to the main login window, and with quit true the lobby just
        /// closes. showloading shows the loading overlay while the server sign-out runs.
        /// </summary>
        public void Logout(JJ88MessageBox messagebox = null, bool quit = false, bool showloading = false)
        {
            IsLogOut = true;
            // Local teardown runs first. Any exception stops the rest of this block but is only
            // logged, and the sign-out below still runs.
            try
            {
                foreach (var kvp in ProcessManager.TrackingClient)
                {
                    kvp.Value.Dispose();
                }
                ProcessManager.TrackingClient.Clear();
                inGameJackpotManager.StopAll();
                if (mainTimer != null)
                {
                    mainTimer.Dispose();
                    mainTimer = null;
                }
                if (pipeServer != null)
                {
                    // The clients are told to quit before the server is disposed, so the message
                    // can still be sent.
                    pipeServer.SendQuit();
                    pipeServer.Dispose();
                }
                if (messageService != null)
                {
                    messageService.DisposeMessageClient();
                }
                UnHookPipeSever();
                UnhookMessageService();
            }
            catch(Exception ex)
            {
                Logger.Debug("Try to dispose object failed");
                Logger.Error(ex);
            }
            // The sign-out runs on a task, so the UI thread stays free to animate the overlay.
            EnabledLoading = showloading;
            var task = new Task(() =>
            {
                try
                {
                    authenticationService.SignOut(SessionData.AccountModel.SessionOCode);

                    // The authentication status is only reported when a custom API base URL is
                    // set, and a failure there does not undo the sign-out.
                    if (!string.IsNullOrEmpty(Setting.CustomAPIBaseURL))
                    {
                        try
                        {
                            authenticationService.SendAuthenticationStatus(SessionData.AccountModel.Username, "off");
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug(string.Format("Send authentication status failed. User: {0} - Status: on",
                                SessionData.AccountModel.Username));
                            Logger.Error(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("Log out failed");
                    Logger.Error(ex);
                }
                // Process cleanup and closing the window run on the UI thread whether or not the
                // server sign-out succeeded.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    SessionData.IsSignOut = true;
                    ProcessManager.StopProcessManagerTimer();
                    ProcessManager.KillAllProcess();
                    // Cancels every download and tracker token collected during the session.
                    CancelAllProcesses();
                    messageService = null;
                    GC.Collect();
                    // Only the path back to login disposes the network manager and opens the main
                    // window, passing along any sign-off message box.
                    if (!quit)
                    {
                        updateNetworkManager.OnFailure -= UpdateNetworkManager_OnFailure;
                        updateNetworkManager.Dispose();
                        var jj88MainWindow = new JJ88MainWindow(messagebox);
                        jj88MainWindow.Show();
                    }
                    EnabledLoading = false;
                    this.Close();
                }), null);
            });
            task.Start();
        }

        /// <summary>
        /// Write-only switch for the loading overlay: true starts the spinner storyboard on
        /// imgLogOutLoading and shows grdLoading, and false stops it and collapses the grid.
        /// </summary>
        bool EnabledLoading
        {
            set
            {
                if (value)
                {
                    var animation = FindResource("sbImageLoading") as Storyboard;
                    Storyboard.SetTarget(animation, imgLogOutLoading);
                    animation.Begin();
                    grdLoading.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    var animation = FindResource("sbImageLoading") as Storyboard;
                    animation.Stop();
                    grdLoading.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Cancels each collected token that is not yet cancelled, then disposes every download
        /// manager known to ProcessManager. Each disposal has its own try, so one failure does not
        /// skip the rest.
        /// </summary>
        private void CancelAllProcesses()
        {
            foreach (var cancelTokenSource in cancelTokenSources)
            {
                if (!cancelTokenSource.IsCancellationRequested)
                {
                    cancelTokenSource.Cancel();
                }
            }
            foreach (var downLoadManager in ProcessManager.DownloadManager)
            {
                try
                {
                    downLoadManager.Dispose();
                }
                catch(Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            SetUpScreen();
        }

        /// <summary>
        /// On first access, fills DataContext with the view model from the service locator. It
        /// returns null if DataContext holds something that is not a GameViewModel.
        /// </summary>
        public GameViewModel ViewModel
        {
            get
            {
                if (this.DataContext == null)
                {
                    this.DataContext = ServiceLocator.Current.GetInstance<GameViewModel>();
                }
                return this.DataContext as GameViewModel;
            }
        }

        /// <summary>
        /// Raises a copy of the wheel event on the list's parent element, with the list as its
        /// source.
        /// </summary>
        private void lvGame_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            var parent = ((Control)sender).Parent as UIElement;
            parent.RaiseEvent(eventArg);
        }

        /// <summary>
        /// A game counts as running when a started process or a live game window has its code,
        /// compared without regard to case.
        /// </summary>
        private bool GameIsRunning(GameInfo gi)
        {
            return (ProcessManager.gameProcesses.Any(x => x.GameCode.Equals(gi.Code, StringComparison.OrdinalIgnoreCase)) || ProcessManager.liveGameWindow.Any(x => x.Key.Equals(gi.Code, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Pointer position when a game image was pressed; on release it tells a click from a drag.
        /// </summary>
        Point trackPoint;
        /// <summary>
        /// True while a lobby popup is open, which keeps the music playing when the window loses
        /// focus; DismissPopup clears it.
        /// </summary>
        public bool isPopupOpen;

        private void imgFav_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Drops any overscroll offset when the pointer leaves the list.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            translateListView.Y = 0;
        }

        /// <summary>
        /// Bounces the list when the wheel turns at either end: 0 to -100 at the bottom and 0 to
        /// 100 at the top. A list that cannot scroll has both offsets at 0, so it takes the bottom
        /// branch.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scroll = (Control)sender as ScrollViewer;
            if (scroll != null)
            {
                if (scroll.VerticalOffset == scroll.ScrollableHeight)
                {
                    foreach (Timeline timeline in sbBounce.Children)
                    {
                        DoubleAnimation dblAnimation = timeline as DoubleAnimation;
                        if (dblAnimation != null)
                        {
                            dblAnimation.From = 0;
                            dblAnimation.To = -100;
                        }
                    }
                    Storyboard.SetTarget(sbBounce, lvGame);
                    sbBounce.Begin();
                }
                else if (scroll.VerticalOffset == 0)
                {
                    foreach (Timeline timeline in sbBounce.Children)
                    {
                        DoubleAnimation dblAnimation = timeline as DoubleAnimation;
                        if (dblAnimation != null)
                        {
                            dblAnimation.From = 0;
                            dblAnimation.To = 100;
                        }
                    }
                    Storyboard.SetTarget(sbBounce, lvGame);
                    sbBounce.Begin();
                }
            }
        }

        private void lvGame_MouseUp(object sender, MouseButtonEventArgs e)
        {
            translateListView.Y = 0;
        }

        /// <summary>
        /// Drag-to-scroll for the list, which expects a ScrollViewer as sender. Dragging down at
        /// the top, or up at the bottom, moves the list by 3.3 units per move event; elsewhere each
        /// move event scrolls by 20.
        /// </summary>
        private void lvGame_MouseMove(object sender, MouseEventArgs e)
        {
            var scroll = (Control)sender as ScrollViewer;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                lvGame.Focus();
                // A running bounce is stopped, so it does not fight the manual offset.
                sbBounce.Stop();
                if (e.GetPosition(this).Y > movePoint.Y)
                {
                    if (scroll.VerticalOffset == 0)
                    {
                        translateListView.Y += 3.3;
                    }
                    else
                    {
                        scroll.ScrollToVerticalOffset(scroll.VerticalOffset - 20);
                    }
                }
                else if (e.GetPosition(this).Y != movePoint.Y)
                {
                    if (scroll.VerticalOffset == scroll.ScrollableHeight)
                    {
                        translateListView.Y -= 3.3;
                    }
                    else
                    {
                        scroll.ScrollToVerticalOffset(scroll.VerticalOffset + 20);
                    }
                }
                else
                {
                    // An unchanged Y at the bottom still pulls the list up, so a held drag at the
                    // end keeps stretching.
                    if (scroll.VerticalOffset == scroll.ScrollableHeight)
                    {
                        translateListView.Y -= 3.3;
                    }
                }
                // Stored after each move event, so the next event compares against this position.
                movePoint = e.GetPosition(this);
            }
        }

        /// <summary>
        /// The menu item's text, lowercased, is the group filter; an empty text leaves the list as
        /// it is.
        /// </summary>
        private void lbMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PlaySound(VolumeType.SelectMenu);
            var strGroup = (sender as ListBox).SelectedItem.ToString();
            if (!string.IsNullOrEmpty(strGroup))
            {
                GetGamesByGroup(strGroup.ToLower(), string.Empty);
                FormatListView();
            }
        }

        private void Image_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        private void btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            SessionData.ScreenMode = ScreenMode.FullScreen;
            SetUpScreen();
        }

        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            SessionData.ScreenMode = ScreenMode.Maximize;
            SetUpScreen();
        }

        private void btnMedium_Click(object sender, RoutedEventArgs e)
        {
            SessionData.ScreenMode = ScreenMode.Medium;
            SetUpScreen();
        }

        private void btnSmall_Click(object sender, RoutedEventArgs e)
        {
            SessionData.ScreenMode = ScreenMode.Small;
            SetUpScreen();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void btnDragDrop_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            MoveWindow(this.btnDragDrop, e);
        }

        private void btnDragDrop_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(this.btnDragDrop);
        }

        /// <summary>
        /// Starts a window drag only while the button has the mouse captured and the pointer has
        /// moved past the system's minimum drag distance on either axis. The capture is released
        /// first, so DragMove can take over the mouse.
        /// </summary>
        private void MoveWindow(Button btn, MouseEventArgs e)
        {
            var currentPoint = e.GetPosition(btn);
            if (e.LeftButton == MouseButtonState.Pressed && btn.IsMouseCaptured)
            {
                if (Math.Abs(currentPoint.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentPoint.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    btn.ReleaseMouseCapture();
                    this.DragMove();
                }
            }
        }

        /// <summary>
        /// Restores the window from maximized to the given size and centres it on the primary
        /// screen. For example, a 1024x768 window on a 1920x1080 screen goes to Left 448, Top 156.
        /// </summary>
        private void ChangeSizeWindow(double width, double height)
        {
            this.btnDragDrop.IsEnabled = true;
            this.btnDragDrop.Opacity = 1;
            this.WindowState = System.Windows.WindowState.Normal;
            this.Height = height;
            this.Width = width;
            this.Left = SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
            this.Top = SystemParameters.PrimaryScreenHeight / 2 - this.Height / 2;
            // The game list is rebuilt only once an account is loaded, because image sizes depend
            // on the new window size.
            if (SessionData.AccountModel != null)
            {
                GetGamesByGroup(this.ViewModel.SelectedGroup, string.Empty);
                FormatListView();
            }
        }

        /// <summary>
        /// After the top menu's show animation, the menu hides again unless the pointer is over it.
        /// </summary>
        private void ThicknessAnimation_Completed(object sender, EventArgs e)
        {
            if (!this.flyout.IsMouseOver)
            {
                var hideTopMenu = flyout.FindName("sbHideTopMenu") as Storyboard;
                if (hideTopMenu != null)
                {
                    hideTopMenu.Begin();
                }
            }
        }

        /// <summary>
        /// Asks modally before quitting; Yes logs out with quit true, so the lobby closes without
        /// returning to login.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            isPopupOpen = true;
            var messageBox = new JJ88MessageBox(true, "CONFIRM QUIT?");
            messageBox.YesClick += (o, arg) =>
            {
                Logout(null, true);
            };
            messageBox.Owner = this; ;
            messageBox.ShowDialog();
        }

        /// <summary>
        /// Aligns the game list by item count. A Live group counts as 1 and is centred. Otherwise:
        /// 3 games sit left/top, 10 centre/top and 30 centre/centre, because more than 5 centres
        /// horizontally and more than 24 also centres vertically.
        /// </summary>
        private void FormatListView()
        {
            var currentCount = this.ViewModel.SelectedGroup.Contains(StaticData.Live.ToLower()) ? 1 : lvGame.Items.Count;
            if (this.ViewModel.SelectedGroup.Contains(StaticData.Live.ToLower()))
            {
                lvGame.HorizontalAlignment = HorizontalAlignment.Center;
                lvGame.VerticalAlignment = VerticalAlignment.Center;
            }
            else
            {
                lvGame.HorizontalAlignment = HorizontalAlignment.Left;
                lvGame.VerticalAlignment = VerticalAlignment.Top;

                if (currentCount > 5)
                {
                    lvGame.HorizontalAlignment = HorizontalAlignment.Center;
                    if (currentCount > 24)
                    {
                        lvGame.VerticalAlignment = VerticalAlignment.Center;
                    }
                }
                // Each regrouping resets the list's scroll to the first item.
                if (lvGame.Items.Count > 0)
                {
                    lvGame.ScrollIntoView(lvGame.Items[0]);
                }
            }
        }

        /// <summary>
        /// Filters the session's games by a substring match of the lowercased desktop group. The
        /// window size is stored on the view model before the image sizes are read back from it and
        /// applied to each game.
        /// </summary>
        private void GetGamesByGroup(string group, string gameName)
        {
            this.ViewModel.SelectedGroup = group;
            this.ViewModel.WindowHeight = this.ActualHeight;
            this.ViewModel.WindowWidth = this.ActualWidth;
            this.ViewModel.Games.Game = SessionData.ListOfGames.Game.Where(x => x.DesktopGroup.ToLower().Contains(group)).ToList();
            // The coming-soon group keeps only games that are not enabled.
            if (group == StaticData.ComingSoon)
            {
                this.ViewModel.Games.Game = this.ViewModel.Games.Game.Where(x => !x.Enable).ToList();
            }
            this.ViewModel.Games.Game.ForEach(x =>
            {
                x.GameImageHeight = this.ViewModel.GameImageHeight;
                x.GameImageWidth = this.ViewModel.GameImageWidth;
            });
        }

        /// <summary>
        /// Starts the history viewer with redirected standard streams, writes the session token and
        /// then an empty line to its input, and releases the process handle without waiting for the
        /// viewer.
        /// </summary>
        private void grdHistory_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PlaySound(VolumeType.ButtonClick);
            isPopupOpen = true;
            try
            {
                var val = "";
                var psi = new ProcessStartInfo(Setting.HistoryAppPath)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                var p = Process.Start(psi);
                p.StandardInput.WriteLine(SessionData.AccountModel.SessionOCode);
                p.StandardInput.WriteLine(val);
                p.Dispose();
            }
            catch(Exception ex)
            {
                Logger.Debug(string.Format("View history failed. Username: {0}", SessionData.AccountModel.Username));
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// The settings popup stays closed once a logout has started.
        /// </summary>
        private void grdSetting_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PlaySound(VolumeType.ButtonClick);
            if (!IsLogOut)
            {
                this.myPopup.IsOpen = true;
            }
        }

        public void ChangeBackgroundVolume(bool isBackground, double value)
        {
            // The sliders run 0–10; a MediaElement's volume runs 0–1.
            value /= 10;
            if (isBackground)
            {
                meBackgroundMusic.Volume = value;
            }
            else
            {
                // One value sets the volume of all four effect players.
                meSelectGameClick.Volume = meSelectSectionClick.Volume = meDefaultButtonClick.Volume = meLoginClick.Volume = value;
            }
        }

        public void DismissPopup()
        {
            isPopupOpen = false;
        }

        /// <summary>
        /// A press and a release closer than 10 units count as a click that launches a game. For
        /// example, a press at (100,100) and a release at (106,108) are 10 apart, so that counts as
        /// a drag and is ignored.
        /// </summary>
        private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var currentPoint = e.GetPosition(this);
                var vector = currentPoint - trackPoint;
                var distance = vector.Length;
                Console.WriteLine(string.Format("Distance {0}", distance));
                if (distance < 10)
                {
                    PlaySound(VolumeType.SelectGame);
                    Image img = sender as Image;
                    var grd = img.Parent as Grid;
                    if (e.ChangedButton == MouseButton.Left)
                    {
                        GameInfo gi = null;
                        // The loading images and percent text sit inside the tile's template grid,
                        // and the game info comes from the loading image's DataContext.
                        var imgGameLod = grd.FindName("imgGameLoading") as Image;
                        var imgLiveGameLoad = grd.FindName("imgLiveGameLoading") as Image;
                        var msgGameLoad = grd.FindName("txtPercent") as TextBlock;
                        var msgLiveGameLoad = grd.FindName("txtPercentLiveGame") as TextBlock;
                        gi = imgGameLod.DataContext as GameInfo;
                        // The launch needs an enabled game that is not already launching
                        // (hit-testable) and not already running.
                        if ((imgGameLod != null && msgGameLoad != null && gi != null && gi.Enable && gi.IsHitTestVisible && !GameIsRunning(gi)))
                        {
                            if (ProcessManager.CanPlayGame)
                            {
                                // The click counter goes up here and back down in closeLoading,
                                // which the continuation calls on every path.
                                ProcessManager.IncreaseClickCounter();
                                gi.IsHitTestVisible = false;
                                this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (!gi.IsLiveGame) //single game
                                        {
                                            gi.LoadingVisibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            gi.LoadingLiveGameVisibility = Visibility.Visible;
                                        }
                                    }));
                                // Puts the tile back into its idle state on the UI thread and
                                // releases the click counter; the download continuation calls it
                                // at its end.
                                Action closeLoading = () =>
                                    {
                                        this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                gi.IsHitTestVisible = true;
                                                gi.LoadingVisibility = Visibility.Collapsed;
                                                gi.PercentVisibility = Visibility.Collapsed;
                                                gi.PercentDownload = "";
                                                gi.LoadingLiveGameVisibility = Visibility.Collapsed;
                                                gi.PercentLiveGameVisibility = Visibility.Collapsed;
                                                gi.PercentLiveGameDownload = "";
                                                ProcessManager.DecreaseClickCounter();
                                            }));
                                    };

                                var alreadyDownloaded = false;
                                var cancelTokenSource = new CancellationTokenSource();
                                // Registered so that a logout cancels this download.
                                cancelTokenSources.Add(cancelTokenSource);
                                var downloadManager = new DownloadManager(cancelTokenSource);
                                var downloadTask = downloadManager.ProcessGame(gi, true, args =>
                                {
                                    if (args.IsDownloadCompleted)
                                    {
                                        if (!gi.IsLiveGame)
                                        {
                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                gi.PercentVisibility = Visibility.Collapsed;
                                            }));
                                        }
                                        else
                                        {
                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                gi.PercentLiveGameVisibility = Visibility.Collapsed;
                                            }));
                                        }
                                        // A game that was already on disk skips the countdown
                                        // popup, and so does a user who turned it off.
                                        alreadyDownloaded = args.IsAlreadyDownloaded;
                                        if (!alreadyDownloaded && !SessionData.DoNotShowPopupCountDown)
                                        {
                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                try
                                                {
                                                    CountdownPopup line = new CountdownPopup(gi.Name);
                                                    line.Owner = this;
                                                    line.Show();
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Debug("Open countdown popup failed");
                                                    Logger.Error(ex);
                                                }
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        if (!gi.IsLiveGame)
                                        {
                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                if (gi.PercentVisibility != System.Windows.Visibility.Visible)
                                                {
                                                    gi.PercentVisibility = Visibility.Visible;
                                                }
                                                // Percent is received bytes times 100 over total
                                                // bytes; for example, 3,500,000 of 10,000,000 bytes
                                                // shows "35%".
                                                gi.PercentDownload = string.Format("{0}%", (Convert.ToInt32((args.ByteReceived * 100) / args.TotalByte)));
                                            }));
                                        }
                                        else
                                        {
                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                if (gi.PercentLiveGameVisibility != System.Windows.Visibility.Visible)
                                                {
                                                    gi.PercentLiveGameVisibility = Visibility.Visible;
                                                }
                                                gi.PercentLiveGameDownload = string.Format("{0}%", (Convert.ToInt32((args.ByteReceived * 100) / args.TotalByte)));
                                            }));
                                        }
                                    }
                                });
                                // Attached before downloadTask.Start, so it runs once when the
                                // download task finishes; no error box is shown once a logout has
                                // started.
                                var continueTask = downloadTask.ContinueWith(t =>
                                {
                                    try
                                    {
                                        if (!IsLogOut)
                                        {
                                            if (t.Exception != null && t.Status != TaskStatus.Canceled)
                                            {
                                                Logger.Debug(string.Format("Download game {0} has error", gi.Code));
                                                gi.PercentDownload = gi.PercentLiveGameDownload = "";
                                                ShowMessageBox(false, "Error has occurred. Game can not be started!", null, true);
                                            }
                                            else
                                            {
                                                var gamePath = t.Result;
                                                // TryToStartGame returns success in Key and, on
                                                // failure, the reason in Value.
                                                var canPlay = ProcessManager.TryToStartGame(gamePath);
                                                if (!canPlay.Key)
                                                {
                                                    switch (canPlay.Value)
                                                    {
                                                        case StartGameStatus.WrongPath:
                                                            // On a wrong path the cached game folder is deleted
                                                            // before the user is asked to try again.
                                                            downloadManager.DeleteFolder(gamePath.CacheFolder);
                                                            ShowMessageBox(false, string.Format("Game {0} can not be started.\n Please try again", gamePath.GameName), null, false);
                                                            break;
                                                        case StartGameStatus.MaximumProcess:
                                                            ShowMessageBox(false, "You have reached the maximum number of open game windows.\n Close one of your currently active games and try again.", null, false);
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        Logger.Debug(string.Format("Download game {0} has error", gi.Code));
                                        Logger.Error(ex);
                                        gi.PercentDownload = gi.PercentLiveGameDownload = "";
                                        ShowMessageBox(false, string.Format("Error has occurred. Game {0} can not be started!", gi.Code), null, true);
                                    }
                                    // Runs on every path, including after an exception, so the
                                    // tile never stays locked in its loading state.
                                    closeLoading();
                                    downloadManager.Dispose();
                                });
                                downloadTask.Start();
                            }
                            else
                            {
                                // At the launch limit the tile is re-enabled and nothing is
                                // downloaded.
                                ShowMessageBox(false, "You have reached the maximum number of open game windows.\n Close one of your currently active games and try again.", null, false);
                                grd.IsHitTestVisible = true;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void Image_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            trackPoint = e.GetPosition((IInputElement)this);
        }

        /// <summary>
        /// Loops the background music by rewinding it at its end.
        /// </summary>
        private void meBackgroundMusic_MediaEnded(object sender, RoutedEventArgs e)
        {
            meBackgroundMusic.Position = TimeSpan.Zero;
            meBackgroundMusic.Play();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            meBackgroundMusic.Play();
        }

        /// <summary>
        /// Losing focus pauses the music unless a lobby popup took the focus, and it always closes
        /// the settings popup.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (!isPopupOpen)
            {
                meBackgroundMusic.Pause();
            }
            if (myPopup.IsOpen)
            {
                myPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Applies SessionData.ScreenMode. It hides the button for the current mode, shows the
        /// others, and sizes the window from the rectangle that WinAPI.GetWindowClientArea returns.
        /// </summary>
        private void SetUpScreen()
        {
            var rec = WinAPI.GetWindowClientArea();
            switch (SessionData.ScreenMode)
            {
                // Maximize fills that rectangle exactly, disables and dims the drag button, and
                // enlarges the font.
                case ScreenMode.Maximize:
                    this.btnMaximize.Visibility = System.Windows.Visibility.Collapsed;
                    btnMaximizeRight.Visibility = System.Windows.Visibility.Collapsed;
                    lstButton.Where(d => d != btnMaximize && d != btnMaximizeRight).ToList().ForEach(d => { d.Visibility = System.Windows.Visibility.Visible; });
                    this.btnDragDrop.IsEnabled = false;
                    this.btnDragDrop.Opacity = 0.3;
                    this.ViewModel.FontSizeLocal = 30;
                    this.WindowState = System.Windows.WindowState.Normal;
                    this.Height = rec.Bottom - rec.Top;
                    this.Width = rec.Right - rec.Left;
                    this.Top = rec.Top;
                    this.Left = rec.Left;
                    if (SessionData.AccountModel != null)
                    {
                        GetGamesByGroup(this.ViewModel.SelectedGroup, string.Empty);
                        FormatListView();
                    }

                    break;
                // FullScreen hands sizing to WPF's maximized state and also disables dragging.
                case ScreenMode.FullScreen:
                    this.btnFullScreen.Visibility = System.Windows.Visibility.Collapsed;
                    btnMaximizeRight.Visibility = System.Windows.Visibility.Collapsed;
                    lstButton.Where(d => d != btnFullScreen && d != btnMaximizeRight).ToList().ForEach(d => { d.Visibility = System.Windows.Visibility.Visible; });
                    this.btnDragDrop.IsEnabled = false;
                    this.btnDragDrop.Opacity = 0.3;

                    this.WindowState = System.Windows.WindowState.Maximized;
                    this.Top = 0;
                    this.Left = 0;
                    break;
                case ScreenMode.Medium:
                    this.btnMedium.Visibility = System.Windows.Visibility.Collapsed;
                    btnMaximizeRight.Visibility = System.Windows.Visibility.Collapsed;
                    lstButton.Where(d => d != btnMedium && d != btnMaximizeRight).ToList().ForEach(d => { d.Visibility = System.Windows.Visibility.Visible; });
                    var height = rec.Bottom - rec.Top;
                    var width = rec.Right - rec.Left;
                    // Medium is 1024x768 only when the area is larger in both directions; a
                    // 1366x728 area is not taller than 768, so it gets 750x550.
                    if (width > 1024 && height > 768)
                    {
                        ChangeSizeWindow(1024, 768);
                    }
                    else
                    {
                        ChangeSizeWindow(750, 550);
                    }
                    break;
                // Small hides both the maximize and small buttons and shows the rest,
                // btnMaximizeRight included.
                case ScreenMode.Small:
                    this.btnMaximize.Visibility = System.Windows.Visibility.Collapsed;
                    this.btnSmall.Visibility = System.Windows.Visibility.Collapsed;
                    lstButton.Where(d => d != btnSmall && d != btnMaximize).ToList().ForEach(d => { d.Visibility = System.Windows.Visibility.Visible; });
                    ChangeSizeWindow(640, 480);
                    break;
                default:
                    break;
            }

            if (notificationManager != null)
            {
                notificationManager.Recalculate();
            }

            // Closing and reopening the settings popup places it again against the resized window.
            if (this.myPopup.IsOpen)
            {
                this.myPopup.IsOpen = false;
                this.myPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Switches between points and currency for the header balance, the main jackpot and every
        /// game tile, unless the account's currency is locked.
        /// </summary>
        private void tbBalance_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!SessionData.AccountModel.LockedCurrency)
            {
                showPoint = !showPoint;
                this.ViewModel.Games.Game.ForEach(x => { x.ShowPoint = showPoint; });
                if (!showPoint)
                {
                    // Currency mode uses the balance format; for example, 1500 points at rate 0.01
                    // with currency "USD" shows "USD 15" in that format.
                    decimal di = (decimal)SessionData.AccountModel.Point * SessionData.AccountModel.PointRate;
                    var format = "{0} {1:" + (string.IsNullOrEmpty(SessionData.BalanceFormat) ? Setting.DefaultBalanceFormat : SessionData.BalanceFormat) + "}";
                    this.ViewModel.Balance = string.Format(CultureInfo.InvariantCulture, format, SessionData.AccountModel.Currency, di);

                    decimal di1 = (decimal)mainJackpot * SessionData.AccountModel.PointRate;
                    this.tbJackpotMain.Text = string.Format(CultureInfo.InvariantCulture, format, "", di1);
                }
                else
                {
                    this.ViewModel.Balance = string.Format("{0}", SessionData.AccountModel.Point);
                    this.tbJackpotMain.Text = string.Format("{0}", mainJackpot);
                }
            }
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                default:
                    break;
            }
        }
        /// <summary>
        /// Dismisses the full-window announcement overlay and clears the lobby background that was
        /// dimmed behind it.
        /// </summary>
        private void btnDispose_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            grdMainAnnouncement.Visibility = System.Windows.Visibility.Collapsed;
            grdLobby.Background = Brushes.Transparent;
            grdMainAnnouncement.Opacity = 1;
        }

        /// <summary>
        /// Starts the process manager timer, then shows the first lobby announcement image, if any,
        /// from the image cache.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            ProcessManager.StartProcessManagerTimer();
            if (SessionData.AccountModel.LOBAnnouncements != null && SessionData.AccountModel.LOBAnnouncements.Count > 0)
            {
                Task.Factory.StartNew(() =>
                {
                    var lobAnnouncement = SessionData.AccountModel.LOBAnnouncements.FirstOrDefault();
                    if (!string.IsNullOrEmpty(lobAnnouncement.Content))
                    {
                        // The cache file name is the URL-encoded content with '%' replaced by '_';
                        // for example, "a b/c.png" becomes "a+b_2fc.png".
                        var imagePath = string.Format("{0}\\{1}", Setting.ImageCacheFolder, HttpUtility.UrlEncode(lobAnnouncement.Content).Replace("%", "_"));
                        if (!File.Exists(imagePath))
                        {
                            // A missing image is downloaded into the cache, and its completion
                            // handler shows the overlay.
                            using (var client = new WebClient())
                            {
                                var localPath = Path.Combine(Setting.ImageCacheFolder, HttpUtility.UrlEncode(lobAnnouncement.Content).Replace("%", "_"));
                                client.DownloadFileAsync(new Uri(lobAnnouncement.Content), localPath);
                                client.DownloadFileCompleted += (o, arg) =>
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        this.ViewModel.ImageAnnouncementPath = imagePath;
                                        grdMainAnnouncement.Visibility = System.Windows.Visibility.Visible;
                                    }));
                                };
                            }
                        }
                        else
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.ViewModel.ImageAnnouncementPath = imagePath;
                                grdMainAnnouncement.Visibility = System.Windows.Visibility.Visible;
                            }));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Swallows every key, so the keyboard cannot scroll or change the selection in the list.
        /// </summary>
        private void lvGame_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void ScrollViewer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// True while the volume panel's show or hide storyboard runs; it stops a second animation
        /// from starting.
        /// </summary>
        bool isAnimate;
        /// <summary>
        /// Shows the volume panel over a dimming layer. The flag is cleared in the storyboard's
        /// Completed handler, so clicks during the animation are ignored.
        /// </summary>
        private void stpSound_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.myPopup.IsOpen)
            {
                this.myPopup.IsOpen = false;
            }

            if (!isAnimate)
            {
                this.grdOpacity.Visibility = System.Windows.Visibility.Visible;
                this.isAnimate = true;
                var animation = FindResource("sbShowVolume") as Storyboard;
                Storyboard.SetTarget(animation, grdVolume);
                animation.Completed += (o, arg) => { this.isAnimate = false; };
                animation.Begin();
            }
        }

        /// <summary>
        /// Logs out back to the login window with the loading overlay shown, and ignores input
        /// meanwhile.
        /// </summary>
        private void stpLogout_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.myPopup.IsOpen)
            {
                this.myPopup.IsOpen = false;
            }
            this.IsHitTestVisible = false;
            this.Opacity = 1;
            Logout(null, false, true);
        }

        /// <summary>
        /// Any click in the window closes the settings popup and turns input back on.
        /// </summary>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.myPopup.IsOpen)
            {
                this.myPopup.IsOpen = false;
                this.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Sets the sliders from the saved settings and shows the on or off icon for each: on for a
        /// value above 0, off for 0.
        /// </summary>
        private void LoadSoundSetting()
        {
            this.sliderSound.Value = SettingConfigurations.SoundVolume;
            this.sliderMusic.Value = SettingConfigurations.MusicVolume;
            if (this.sliderSound.Value > 0)
            {
                this.imgSoundOn.Visibility = System.Windows.Visibility.Visible;
                this.imgSoundOff.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.imgSoundOn.Visibility = System.Windows.Visibility.Collapsed;
                this.imgSoundOff.Visibility = System.Windows.Visibility.Visible;
            }

            if (this.sliderMusic.Value > 0)
            {
                this.imgVolumeOn.Visibility = System.Windows.Visibility.Visible;
                this.imgVolumeOff.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.imgVolumeOn.Visibility = System.Windows.Visibility.Collapsed;
                this.imgVolumeOff.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Stores the effects volume, flips its icon at 0 and applies it to all effect players.
        /// </summary>
        private void sliderSound_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as Slider;
            if (slider != null)
            {
                var value = slider.Value;
                if (value > 0)
                {
                    this.imgSoundOn.Visibility = System.Windows.Visibility.Visible;
                    this.imgSoundOff.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.imgSoundOn.Visibility = System.Windows.Visibility.Collapsed;
                    this.imgSoundOff.Visibility = System.Windows.Visibility.Visible;
                }
                SettingConfigurations.SoundVolume = value;
                ChangeBackgroundVolume(false, value);
            }
        }

        /// <summary>
        /// Stores the music volume, flips its icon at 0 and applies it to the background music.
        /// </summary>
        private void sliderMusic_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as Slider;
            if (slider != null)
            {
                var value = slider.Value;
                if (value > 0)
                {
                    this.imgVolumeOn.Visibility = System.Windows.Visibility.Visible;
                    this.imgVolumeOff.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.imgVolumeOn.Visibility = System.Windows.Visibility.Collapsed;
                    this.imgVolumeOff.Visibility = System.Windows.Visibility.Visible;
                }
                SettingConfigurations.MusicVolume = value;
                ChangeBackgroundVolume(true, value);
            }
        }

        /// <summary>
        /// Saves both volumes to the appSettings section; it is called when the volume panel
        /// closes.
        /// </summary>
        private void SaveVolumeToAppConfig()
        {
            SettingConfigurations.SaveToConfig("appSettings", "MusicVolume", SettingConfigurations.MusicVolume.ToString());
            SettingConfigurations.SaveToConfig("appSettings", "SoundVolume", SettingConfigurations.SoundVolume.ToString());
        }

        /// <summary>
        /// Mutes the music by setting the player, the stored setting and the slider to 0.
        /// </summary>
        private void imgVolumeOn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChangeBackgroundVolume(true, 0);
            SettingConfigurations.MusicVolume = 0;
            this.sliderMusic.Value = 0;
            this.imgVolumeOn.Visibility = System.Windows.Visibility.Collapsed;
            this.imgVolumeOff.Visibility = System.Windows.Visibility.Visible;
        }

        private void imgVolumeOff_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Unmuting restores 5, the middle of the 0–10 slider range, which is volume 0.5.
            SettingConfigurations.MusicVolume = 5;
            this.sliderMusic.Value = SettingConfigurations.MusicVolume;
            ChangeBackgroundVolume(true, SettingConfigurations.MusicVolume);
            this.imgVolumeOn.Visibility = System.Windows.Visibility.Visible;
            this.imgVolumeOff.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void imgSoundOn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChangeBackgroundVolume(false, 0);
            SettingConfigurations.SoundVolume = 0;
            this.sliderSound.Value = 0;
            this.imgSoundOn.Visibility = System.Windows.Visibility.Collapsed;
            this.imgSoundOff.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Unmuting the effects restores 5 on the same 0–10 scale.
        /// </summary>
        private void imgSoundOff_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SettingConfigurations.SoundVolume = 5;
            this.sliderSound.Value = SettingConfigurations.SoundVolume;
            ChangeBackgroundVolume(false, SettingConfigurations.SoundVolume);
            this.imgSoundOn.Visibility = System.Windows.Visibility.Visible;
            this.imgSoundOff.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void btnClose_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DisposeVolumePopup();
        }

        private void grdOpacity_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DisposeVolumePopup();
        }

        /// <summary>
        /// Closes the volume panel only when it is visible and no animation is running. The volumes
        /// are saved before the hide animation, and the dimming layer collapses when the animation
        /// ends.
        /// </summary>
        private void DisposeVolumePopup()
        {
            if (this.grdVolume.Visibility == System.Windows.Visibility.Visible && !isAnimate)
            {
                SaveVolumeToAppConfig();
                this.isAnimate = true;
                var animation = FindResource("sbHideVolume") as Storyboard;
                Storyboard.SetTarget(animation, grdVolume);
                animation.Completed += (o, arg) =>
                {
                    this.isAnimate = false;
                    this.grdOpacity.Visibility = System.Windows.Visibility.Collapsed;
                };
                animation.Begin();
            }
        }
    }
}
