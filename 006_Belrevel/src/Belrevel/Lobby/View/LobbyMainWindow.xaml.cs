/*
 * Runs the lobby after sign-in. The constructor wires the game pipe, the message service, the main
 * and per-game jackpot animators, the announcement ticker and the promotion banner. One 50 ms
 * DispatcherTimer then advances the jackpots and banner, syncs the kiosk budget every 0.5 s and
 * polls the balance every 10 minutes. Handlers that can run off the UI thread go through
 * Dispatcher.Invoke before touching controls or the view-model. Starting a game runs
 * DownloadManager then ProcessManager, and each download's CancellationTokenSource is kept so
 * Logout can cancel it. Logout runs once, tears down timer, pipe and message client, signs out in
 * the background, kills the games and reopens sign-in unless quitting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using CommonServiceLocator;
using Daltetec.Contract.Models;
using Belrevel.Common;
using Belrevel.Common.Models;
using Belrevel.Common.Native.Windows;
using Belrevel.Lobby.Core;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Helpers;
using Belrevel.Lobby.Manager;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.ViewModel;
using Belrevel.LobbyService.Models;

namespace Belrevel.Lobby.View
{
    /// <summary>
    /// The lobby after sign-in: games by category with paging, game download and start, the game
    /// pipe, the message service with its ticker, jackpots and prizes, the promotion banner, and
    /// the account panels and windows.
    /// </summary>
    public partial class LobbyMainWindow : Window, IMainView
    {
        /// <summary>
        /// Each CheckTimer is told 50 ms per tick, so animations follow the tick count rather than
        /// the wall clock.
        /// </summary>
        private const int TimerStep = 50; // ms
        /// <summary>
        /// 500 / 50 means a kiosk budget sync every 10 ticks.
        /// </summary>
        private const int BudgetUpdateThreshold = 500; // 0.5 second
        /// <summary>
        /// 600000 / 50 means a server balance poll every 12000 ticks.
        /// </summary>
        private const int CheckingBalanceThreshold = 600000; // 10 minutes
        private const int PromoInterval = 10000; // ms between banner images
        /// <summary>
        /// Kept as text because ChangePromoImageFadeTime parses it with the invariant culture.
        /// </summary>
        private const string PromoFadeTime = "1"; // seconds

        /// <summary>
        /// Set true whenever this window opens a box or dialog. Within this window, only
        /// DismissPopup and btnTransfer_Click clear it.
        /// </summary>
        public bool isPopupOpen;

        /// <summary>
        /// One entry is added per StartGame call. Logout cancels each one not yet cancelled.
        /// </summary>
        private readonly List<CancellationTokenSource> cancelTokenSources = new List<CancellationTokenSource>();
        /// <summary>
        /// ShowModeButtons hides the one button matching the current mode and shows the rest.
        /// </summary>
        private readonly List<Button> lstButton;
        /// <summary>
        /// Guards lastBudget, which UpdateBalance writes and the background task in
        /// SyncBudgetWithKiosk reads and clears.
        /// </summary>
        private readonly object lockBudget = new object();
        private Point startPoint;
        private NetworkManager networkManager;
        private PipeServer pipeServer;
        private MessageService messageService;
        private NotificationManager notificationManager;
        private PromotionManager promotionManager;
        private LOBJackpotManager jackpotManager;
        private LOBInGameJackpot inGameJackpotManager;
        private DispatcherTimer mainTimer;
        private LobbyMessageBox messageBoxTrack;
        /// <summary>
        /// Milliseconds accumulated since the last sync and the last balance poll.
        /// </summary>
        private int budgetUpdateCounter, checkBalanceCounter;
        /// <summary>
        /// The balance in currency that still has to be sent to the kiosk API; null means nothing
        /// is pending.
        /// </summary>
        private double? lastBudget;
        /// <summary>
        /// The main jackpot in points; ShowMainJackpot converts it to currency when needed.
        /// </summary>
        private long mainJackpot;
        /// <summary>
        /// Set once by Logout. After that, activation checks, game starts and a second logout are
        /// skipped.
        /// </summary>
        private bool isLogOut;

        public LobbyMainWindow()
        {
            InitializeComponent();
            DataContext = ViewModel;
            // A new lobby starts a new session, so the sign-out flag from a previous one is
            // cleared.
            SessionData.IsSignOut = false;
            lstButton = new List<Button> { btnDragDrop, btnMinimize, btnSmall, btnMedium, btnMaximize, btnFullScreen };
            tbWelcome.Text = SessionData.AccountModel.Username;
            btnTransfer.Visibility = SessionData.AccountModel.AllowMemberTransfer ? Visibility.Visible : Visibility.Collapsed;
            btnCompetition.Visibility = ViewModel.ShowCompetition ? Visibility.Visible : Visibility.Collapsed;
            // The first balance comes from the sign-in answer, before any push or poll arrives.
            SetBalance(SessionData.AccountModel.Point);

            // NetworkManager answers the games' session requests on the pipe.
            networkManager = new NetworkManager();
            networkManager.OnReceivedClientPoint += HandleClientPointsReceived;
            networkManager.Setup();
            // The pipe server exists only after Setup, so it is read here.
            pipeServer = networkManager.pipeServer;
            pipeServer.OnCreditAckReceive += HandleOnCreditAckReceive;

            // A custom domain and port from the command line replace the account's message address.
            messageService = new MessageService();
            // A custom address needs both domain and port. It is built in the same
            // "port;domain;host" layout as MessageURL, with localhost as host.
            messageService.Initialize(!string.IsNullOrEmpty(Setting.CustomDomain) && !string.IsNullOrEmpty(Setting.CustomPort)
                ? string.Format("{0};{1};localhost", Setting.CustomPort, Setting.CustomDomain)
                : SessionData.AccountModel.MessageURL);
            messageService.OnPointAction += (data, id) => HandlePointUpdate(data.NotifyUser, data.Change, data.CurrentPoint, id);
            messageService.OnSignOff += MessageService_OnSignOff;
            // An announcement goes both to the lobby ticker and to every game over the pipe.
            messageService.OnAnnouncementAction += message => Dispatcher.Invoke(() =>
            {
                notificationManager.HandleReceiveNotification(message.Message);
                pipeServer?.SendAnnouncement(message.Message);
            });
            messageService.OnSyncTimeMessageReceive += message => pipeServer?.SendSyncTimeToAllClient(message);
            messageService.OnPrizeAction += prize => ShowPrize(prize.OCode);
            messageService.OnLuckyDrawAction += MessageService_OnLuckyDraw;
            // These lambdas read the manager fields when a message arrives, so they use the
            // instances created just below.
            messageService.OnJackpotAction += (delay, value) => jackpotManager.InitMainJackpot(delay, value);
            messageService.OnInGameJackpotAction += (codes, delays, points) => inGameJackpotManager.InitGamesJackpot(codes, delays, points);

            jackpotManager = new LOBJackpotManager();
            // The stepped value is stored and shown on the UI thread; see ShowMainJackpot for its
            // formatting.
            jackpotManager.OnMainJackpotCallback += value => Dispatcher.Invoke(() => { mainJackpot = value; ShowMainJackpot(); });
            inGameJackpotManager = new LOBInGameJackpot();
            inGameJackpotManager.OnGameJackpotCallBack += InGameJackpotManager_OnGameJackpotCallBack;

            notificationManager = new NotificationManager(this);
            // Five text blocks are the ticker lines that NotificationManager cycles through the
            // announcement grid.
            notificationManager.AddTextBlock(tbAnnouncement1);
            notificationManager.AddTextBlock(tbAnnouncement2);
            notificationManager.AddTextBlock(tbAnnouncement3);
            notificationManager.AddTextBlock(tbAnnouncement4);
            notificationManager.AddTextBlock(tbAnnouncement5);
            notificationManager.InitNotification(grdAnnouncement);

            // The banner's fade storyboard is given the second promotion image as its target.
            Storyboard.SetTarget((Storyboard)FindResource("sbPromoFade"), imgPromoSecond);
            promotionManager = new PromotionManager(this);

            mainTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(TimerStep) };
            mainTimer.Tick += MainTimer_Tick;
            mainTimer.Start();

            // This is a static event, and Logout unsubscribes from it.
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            // Selecting the first menu item raises lbMenu_SelectionChanged, which filters the
            // games to that group.
            lbMenu.SelectedIndex = 0;
        }

        public LobbyViewModel ViewModel
        {
            // The instance is resolved from the service locator on every access.
            get { return ServiceLocator.Current.GetInstance<LobbyViewModel>(); }
        }

        private IAuthenticationService authenticationService { get { return ServiceLocator.Current.GetInstance<IAuthenticationService>(); } }
        private IGameDataService gameDataService { get { return ServiceLocator.Current.GetInstance<IGameDataService>(); } }
        private IGameAccessService gameAccessService { get { return ServiceLocator.Current.GetInstance<IGameAccessService>(); } }
        private IAnnouncementService announcementService { get { return ServiceLocator.Current.GetInstance<IAnnouncementService>(); } }
        private ICompetitionService competitionService { get { return ServiceLocator.Current.GetInstance<ICompetitionService>(); } }

        public void DismissPopup()
        {
            isPopupOpen = false;
        }

        #region Start

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ProcessManager.StartProcessManagerTimer();
            SetUpScreen();

            // Only the file names are kept. They go to PromotionManager as one list under an empty
            // group key.
            var promotions = Directory.GetFiles(Setting.AppPromoAbsolutePath).Select(Path.GetFileName).ToList();
            if (promotions.Count > 0)
            {
                promotionManager.InitPromotion(new Dictionary<string, List<string>> { { string.Empty, promotions } }, null, PromoInterval, PromoFadeTime);
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Fetched in the background. Each enabled message with content is queued on
                    // the ticker on the UI thread, and a failure is only logged.
                    var messages = announcementService.GetBroadcastMessages(new List<AnnouncementType> { AnnouncementType.JokerBroadcastLOBBY }, SessionData.AccountModel.SessionOCode);
                    foreach (var message in messages.Where(m => m.Enable && !string.IsNullOrEmpty(m.Content)))
                    {
                        Dispatcher.Invoke(() => notificationManager.HandleReceiveNotification(message.Content));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("Get broadcast messages failed");
                    Logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// Back in the lobby, the game list is checked for a newer version (the server answers 304
        /// when there is none).
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            // After logout the window can still be activated before it closes, so no check is
            // started.
            if (isLogOut)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ViewModel.CheckGameData();
                }
                catch (Exception ex)
                {
                    Logger.Debug("Check game data failed");
                    Logger.Error(ex);
                }
            });
        }

        private void MainTimer_Tick(object sender, EventArgs e)
        {
            // Every tick advances both jackpot animators and the banner by the same 50 ms.
            jackpotManager.CheckTimer(TimerStep);
            inGameJackpotManager.CheckTimer(TimerStep);
            promotionManager.CheckTimer(TimerStep);
            budgetUpdateCounter += TimerStep;
            // For example, after 10 ticks the counter reaches 500, resets to 0 and triggers a
            // sync.
            if (budgetUpdateCounter >= BudgetUpdateThreshold)
            {
                budgetUpdateCounter = 0;
                SyncBudgetWithKiosk();
            }
            checkBalanceCounter += TimerStep;
            if (checkBalanceCounter >= CheckingBalanceThreshold)
            {
                checkBalanceCounter = 0;
                CheckCurrentBalance();
            }
        }

        #endregion

        #region Games

        private void lbMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var group = lbMenu.SelectedItem as string;
            if (!string.IsNullOrEmpty(group))
            {
                // Menus are upper case; the view-model matches the lower-cased DesktopGroup.
                ViewModel.FilterGamesByGroup(group.ToLower(), string.Empty);
            }
        }

        private void Indicator_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked dot's index in the indicator list picks the page. The event is marked
            // handled so the press goes no further.
            var index = icIndicators.Items.IndexOf(((FrameworkElement)sender).DataContext);
            if (index >= 0)
            {
                ViewModel.GetListGamesByIndex(index);
                ViewModel.SetActiveIndicator(index);
            }
            e.Handled = true;
        }

        private bool GameIsRunning(GameInfo gi)
        {
            // A game counts as running if a tracked process or a live game window has the same
            // code, ignoring case.
            return ProcessManager.gameProcesses.Any(x => x.GameCode.Equals(gi.Code, StringComparison.OrdinalIgnoreCase))
                || ProcessManager.liveGameWindow.Any(x => x.Key.Equals(gi.Code, StringComparison.OrdinalIgnoreCase));
        }

        private void Game_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var gi = ((FrameworkElement)sender).DataContext as GameInfo;
            // Clicks are ignored while StartGame is busy with this tile (IsHitTestVisible is
            // false), and for disabled or running games.
            if (gi == null || !gi.Enable || !gi.IsHitTestVisible || GameIsRunning(gi))
            {
                return;
            }
            if (!ProcessManager.CanPlayGame)
            {
                ShowGameMessage("You have reached the maximum number of open game windows.\n Close one of your currently active games and try again.");
                return;
            }
            StartGame(gi);
        }

        /// <summary>
        /// Downloads the game when needed, shows the countdown after a real download, then starts
        /// it; the game then asks the pipe for its session.
        /// </summary>
        private void StartGame(GameInfo gi)
        {
            // Paired with DecreaseClickCounter in the continuation, which runs whether the start
            // succeeds, fails or is cancelled.
            ProcessManager.IncreaseClickCounter();
            // The tile is locked so a second click cannot start a second download of the same
            // game.
            gi.IsHitTestVisible = false;
            gi.LoadingVisibility = Visibility.Visible;

            var cancelTokenSource = new CancellationTokenSource();
            cancelTokenSources.Add(cancelTokenSource);
            var downloadManager = new DownloadManager(cancelTokenSource);
            // The callback takes one of two paths. On completion it hides the percentage and shows
            // the countdown only after a real download, unless the player opted out. Otherwise it
            // shows ByteReceived * 100 / TotalByte, for example 512 of 2048 bytes gives "25%".
            var downloadTask = downloadManager.ProcessGame(gi, true, args =>
            {
                if (args.IsDownloadCompleted)
                {
                    Dispatcher.Invoke(() =>
                    {
                        gi.PercentVisibility = Visibility.Collapsed;
                        if (!args.IsAlreadyDownloaded && !SessionData.DoNotShowPopupCountDown)
                        {
                            new LobbyCountdownPopup(gi.Name) { Owner = this }.Show();
                        }
                    });
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        gi.PercentVisibility = Visibility.Visible;
                        gi.PercentDownload = string.Format("{0}%", Convert.ToInt32((args.ByteReceived * 100) / args.TotalByte));
                    });
                }
            });
            // The continuation runs for success, fault and cancellation alike; cancelled or
            // post-logout runs start nothing.
            downloadTask.ContinueWith(t =>
            {
                try
                {
                    if (!isLogOut)
                    {
                        if (t.Exception != null && t.Status != TaskStatus.Canceled)
                        {
                            Logger.Debug(string.Format("Download game {0} has error", gi.Code));
                            Logger.Error(t.Exception);
                            ShowGameMessage("Error has occurred. Game can not be started!");
                        }
                        else if (t.Status != TaskStatus.Canceled)
                        {
                            // Key is whether the game started, and Value is the reason when it did
                            // not.
                            var canPlay = ProcessManager.TryToStartGame(t.Result);
                            if (!canPlay.Key)
                            {
                                switch (canPlay.Value)
                                {
                                    case StartGameStatus.WrongPath:
                                        // The game's cache folder is deleted before the player is
                                        // asked to try again.
                                        downloadManager.DeleteFolder(t.Result.CacheFolder);
                                        ShowGameMessage(string.Format("Game {0} can not be started.\n Please try again", t.Result.GameName));
                                        break;
                                    case StartGameStatus.MaximumProcess:
                                        ShowGameMessage("You have reached the maximum number of open game windows.\n Close one of your currently active games and try again.");
                                        break;
                                    default:
                                        ShowGameMessage(string.Format("Error has occurred. Game {0} can not be started!", gi.Name));
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug(string.Format("Start game {0} has error", gi.Code));
                    Logger.Error(ex);
                    ShowGameMessage(string.Format("Error has occurred. Game {0} can not be started!", gi.Name));
                }
                // The tile is always reset on the UI thread, even after an error or a logout.
                Dispatcher.Invoke(() =>
                {
                    gi.IsHitTestVisible = true;
                    gi.LoadingVisibility = Visibility.Collapsed;
                    gi.PercentVisibility = Visibility.Collapsed;
                    gi.PercentDownload = string.Empty;
                    ProcessManager.DecreaseClickCounter();
                });
                downloadManager.Dispose();
            });
            // ProcessGame gives an unstarted task, which is started only after the continuation is
            // attached.
            downloadTask.Start();
        }

        private void ShowGameMessage(string message)
        {
            // Called from background tasks as well, so the message is set on the UI thread.
            Dispatcher.Invoke(() =>
            {
                ViewModel.GameMessage = message;
                gameMessageBox.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// A lucky draw: running games pause, and the additional-group game is started; it gets
        /// the draw when it connects to the pipe.
        /// </summary>
        private void MessageService_OnLuckyDraw(LuckyDrawData data)
        {
            // The draw is held for the pipe, and the first game whose DesktopGroup contains the
            // additional group name is started. If there is none, the draw is held without a game.
            networkManager.HoldLuckyDraw(data);
            var game = SessionData.ListGames.FirstOrDefault(x => x.DesktopGroup.Contains(StaticData.AdditionalGameGroupName));
            if (game != null)
            {
                Dispatcher.Invoke(() => StartGame(game));
            }
        }

        #endregion

        #region Game pipe

        private void HandleClientPointsReceived(PipeClient client, long point)
        {
            // A game reported its points. The lobby shows them, queues them for the kiosk sync and
            // marks the balance as changed.
            UpdateBalance(point);
            SessionData.BalanceModify = true;
        }

        private void HandleOnCreditAckReceive(PipeClient client, long id)
        {
            // A game acknowledged the deposit or cash-out notice, so the lobby's copy goes too.
            Dispatcher.Invoke(() =>
            {
                // With no tracked box, nothing is closed and no acknowledgement is forwarded.
                if (messageBoxTrack != null)
                {
                    // Cleared first, so closing the box does not acknowledge it a second time.
                    var messageBox = messageBoxTrack;
                    messageBoxTrack = null;
                    messageBox.Close();
                    pipeServer?.SendCreditAckMessage(id);
                }
            });
        }

        #endregion

        #region Balance and jackpot

        private void HandlePointUpdate(bool notifyUser, decimal change, long currentPoint, long id)
        {
            try
            {
                if (notifyUser)
                {
                    // For example, change -50, rate 0.01 and 1000 points in EUR give "Cash Out:
                    // EUR 0.5\nBalance: EUR 10" followed by the local time.
                    var message = string.Format("{0}: {1} {2:#,##0.##}\nBalance: {1} {3:#,##0.##}\n{4}", change > 0 ? "Deposit" : "Cash Out", SessionData.AccountModel.Currency,
                        Math.Abs(change) * SessionData.AccountModel.PointRate, currentPoint * SessionData.AccountModel.PointRate, DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
                    // Games show the same notice with its id, so an acknowledgement from either
                    // side can close both.
                    pipeServer?.SendPopUpMessage(new PopUpMessage { Message = message, ID = id });
                    Dispatcher.Invoke(() =>
                    {
                        // Only one deposit or cash-out box is kept; a newer notice closes the
                        // previous one.
                        messageBoxTrack?.Close();
                        var messageBox = new LobbyMessageBox(false, message) { IsKeepShowing = true, Owner = this };
                        messageBoxTrack = messageBox;
                        isPopupOpen = true;
                        // Only the box that is still tracked acknowledges. OK, closing, or the
                        // game's acknowledgement therefore send the id at most once.
                        RoutedEventHandler acknowledge = (o, arg) =>
                        {
                            if (messageBoxTrack == messageBox)
                            {
                                messageBoxTrack = null;
                                pipeServer?.SendCreditAckMessage(id);
                            }
                        };
                        messageBox.OKClick += acknowledge;
                        messageBox.CloseWindow += acknowledge;
                        messageBox.Show();
                    });
                }
                // Games get the new points and the lobby updates its balance, whether or not the
                // player was notified.
                pipeServer?.SendPoints(currentPoint);
                SetBalance(currentPoint);
            }
            catch (Exception ex)
            {
                Logger.Debug("Point update failed");
                Logger.Error(ex);
            }
        }

        private void UpdateBalance(long point)
        {
            SetBalance(point);
            lock (lockBudget)
            {
                // Stored in currency, for example 1000 points at rate 0.01 gives 10.0, and sent by
                // the next SyncBudgetWithKiosk.
                lastBudget = (double)(point * SessionData.AccountModel.PointRate);
            }
        }

        private void SetBalance(decimal point)
        {
            Dispatcher.Invoke(() =>
            {
                // Setting the balance is done on the UI thread because the view-model's formatted
                // strings are bound to controls.
                SessionData.AccountModel.Point = (long)point;
                SessionData.Balance = point * SessionData.AccountModel.PointRate;
                if (ViewModel.IsShowPoint)
                {
                    // Points are shown raw with the session point format, or the default one when
                    // that is empty.
                    ViewModel.Balance = string.Format(CultureInfo.InvariantCulture, "{0:" + (string.IsNullOrEmpty(SessionData.PointFormat) ? Setting.DefaultPointFormat : SessionData.PointFormat) + "}", point);
                }
                else
                {
                    ViewModel.Balance = string.Format(CultureInfo.InvariantCulture, "{0} {1:" + (string.IsNullOrEmpty(SessionData.BalanceFormat) ? Setting.DefaultBalanceFormat : SessionData.BalanceFormat) + "}",
                        SessionData.AccountModel.Currency, SessionData.Balance);
                }
                // The free balance is shown only when the account has free points; otherwise it is
                // empty.
                ViewModel.FreeBalance = SessionData.AccountModel.HasFreePoint ? SessionData.AccountModel.FreePoint.ToString(CultureInfo.InvariantCulture) : string.Empty;
            });
        }

        private void ShowMainJackpot()
        {
            // Points use a plain "{0}". Currency uses the balance format, for example 250000
            // points at rate 0.01 show as 2500 in that format.
            var format = ViewModel.IsShowPoint ? "{0}" : "{0:" + (string.IsNullOrEmpty(SessionData.BalanceFormat) ? Setting.DefaultBalanceFormat : SessionData.BalanceFormat) + "}";
            tbJackpotMain.Text = string.Format(CultureInfo.InvariantCulture, format, ViewModel.IsShowPoint ? (decimal)mainJackpot : mainJackpot * SessionData.AccountModel.PointRate);
        }

        private void InGameJackpotManager_OnGameJackpotCallBack(string gameCode, long point)
        {
            Dispatcher.Invoke(() =>
            {
                // A jackpot for a code with no matching game is dropped.
                var gameInfo = SessionData.ListGames.FirstOrDefault(x => x.Code.Equals(gameCode, StringComparison.InvariantCultureIgnoreCase));
                if (gameInfo != null)
                {
                    gameInfo.Point = point;
                    SetJackpotString(gameInfo);
                }
            });
        }

        private void SetJackpotString(GameInfo gameInfo)
        {
            if (ViewModel.IsShowPoint)
            {
                // Points mode passes PointDenom with the point format. Currency mode passes
                // PointRate times CurrencyDenom with the balance format.
                gameInfo.SetJackpotString(SessionData.AccountModel.PointDenom, SessionData.PointFormat);
            }
            else
            {
                gameInfo.SetJackpotString(SessionData.AccountModel.PointRate * SessionData.AccountModel.CurrencyDenom, SessionData.BalanceFormat);
            }
        }

        private void tbBalance_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Points and currency switch together for the balance, the jackpot and the tiles.
            if (!ViewModel.LockedCurrency)
            {
                ViewModel.IsShowPoint = !ViewModel.IsShowPoint;
                SetBalance(SessionData.AccountModel.Point);
                ShowMainJackpot();
                SessionData.ListGames.ForEach(SetJackpotString);
            }
        }

        private void SyncBudgetWithKiosk()
        {
            Task.Factory.StartNew(() =>
            {
                // The lock is held across the send. An UpdateBalance arriving meanwhile writes
                // after the value is cleared, so its value goes on a later tick instead of being
                // lost.
                lock (lockBudget)
                {
                    // Only with a custom API (kiosk); a failed send is retried on the next tick.
                    if (!string.IsNullOrEmpty(Setting.CustomAPIBaseURL) && lastBudget != null)
                    {
                        try
                        {
                            gameDataService.SendPointUpdate(SessionData.AccountModel.Username, lastBudget.Value);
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

        private void CheckCurrentBalance()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Goes through UpdateBalance, so a polled balance is also queued for the
                    // kiosk.
                    UpdateBalance(gameAccessService.GetCurrentBalance(SessionData.AccountModel.SessionOCode));
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Check balance Fail {0}", ex));
                }
            });
        }

        #endregion

        #region Panels and windows

        private void btnTransfer_Click(object sender, RoutedEventArgs e)
        {
            isPopupOpen = true;
            new TransferPoint(ActualWidth, ActualHeight).ShowDialog(this);
            isPopupOpen = false;
            // The rate is checked because the points are derived by division. For example, a
            // Balance of 12.5 at rate 0.01 gives 1250 points.
            if (SessionData.AccountModel.PointRate != 0)
            {
                SetBalance(SessionData.Balance / SessionData.AccountModel.PointRate);
            }
        }

        private void btnCompetition_Click(object sender, RoutedEventArgs e)
        {
            isPopupOpen = true;
            IsHitTestVisible = false;
            new CompetitionRankingWindow { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// A prize pushed for a competition: the prize is fetched, shown, and claimed when the
        /// player confirms.
        /// </summary>
        private void ShowPrize(string competitionOCode)
        {
            // The async lambda's outer task ends at its first await. Errors are therefore caught
            // inside the lambda, since nobody observes the task.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var prize = await competitionService.GetPrize(SessionData.AccountModel.SessionOCode, competitionOCode);
                    Dispatcher.Invoke(() =>
                    {
                        isPopupOpen = true;
                        IsHitTestVisible = false;
                        var claimWindow = new CompetitionClaimWindow(prize) { Owner = this };
                        claimWindow.Claimed += (o, arg) => ClaimPrize(prize);
                        claimWindow.Show();
                    });
                }
                catch (Exception ex)
                {
                    Logger.Debug("Get prize failed");
                    Logger.Error(ex);
                }
            });
        }

        private void ClaimPrize(LobbyCompetitionPrize prize)
        {
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    // The claim is signed over its OCode field with the session hash.
                    var signature = SignatureHelper.Sign(new Dictionary<string, string> { { "OCode", prize.OCode } }, SessionData.AccountModel.SessionHash);
                    await competitionService.ClaimPrize(SessionData.AccountModel.SessionOCode, prize.OCode, signature);
                }
                catch (Exception ex)
                {
                    Logger.Debug("Claim prize failed");
                    Logger.Error(ex);
                    ShowGameMessage("An error has occured. Please try again");
                }
            });
        }

        private void btnHistory_Click(object sender, RoutedEventArgs e)
        {
            isPopupOpen = true;
            try
            {
                // The history app gets the session code, then an empty line, on its standard
                // input. Disposing the Process object releases the handle without ending the app.
                var p = Process.Start(new ProcessStartInfo(Setting.HistoryAppPath)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                });
                p.StandardInput.WriteLine(SessionData.AccountModel.SessionOCode);
                p.StandardInput.WriteLine(string.Empty);
                p.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Debug(string.Format("View history failed. Username: {0}", SessionData.AccountModel.Username));
                Logger.Error(ex);
            }
        }

        private void btnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            changePassword.Visibility = Visibility.Visible;
        }

        private void btnChangeDisplayname_Click(object sender, RoutedEventArgs e)
        {
            changeDisplayname.Visibility = Visibility.Visible;
        }

        private void btnHelpDesk_Click(object sender, RoutedEventArgs e)
        {
            helpDesk.Visibility = Visibility.Visible;
        }

        public void ChangeFirstPromoteImage(string image)
        {
            ViewModel.FirstPromoImage = image;
        }

        public void ChangeSecondPromoteImage(string image)
        {
            ViewModel.SecondPromoImage = image;
        }

        public void ChangePromoImageFadeTime(string time)
        {
            ViewModel.PromoImageFadeTime = time;
            // The fade length is parsed with the invariant culture, so "1" means one second in any
            // locale.
            var fade = (Storyboard)FindResource("sbPromoFade");
            ((DoubleAnimation)fade.Children[0]).Duration = TimeSpan.FromSeconds(double.Parse(time, CultureInfo.InvariantCulture));
        }

        #endregion

        #region Logout and quit

        private void MessageService_OnSignOff(string message)
        {
            Dispatcher.Invoke(() =>
            {
                LobbyMessageBox messageBox = null;
                if (!string.IsNullOrEmpty(message))
                {
                    isPopupOpen = true;
                    // The box has no owner because this window is about to close. It is handed to
                    // the new sign-in window.
                    messageBox = new LobbyMessageBox(false, message) { IsKeepShowing = true, Topmost = true, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                    messageBox.Show();
                }
                IsHitTestVisible = false;
                Logout(messageBox);
            });
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            IsHitTestVisible = false;
            Logout();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            isPopupOpen = true;
            var messageBox = new LobbyMessageBox(true, "CONFIRM QUIT?") { Owner = this };
            // Yes logs out with quit set, so no sign-in window follows.
            messageBox.YesClick += (o, arg) => Logout(null, true);
            messageBox.ShowDialog();
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape asks the same quit question as the close button.
                btnClose_Click(sender, e);
            }
        }

        /// <summary>
        /// Ends the session: games are told to quit, the server is signed out, games are killed,
        /// and the sign-in window comes back unless the lobby is quitting.
        /// </summary>
        public void Logout(LobbyMessageBox messageBox = null, bool quit = false)
        {
            if (isLogOut)
            {
                return;
            }
            // Set before any teardown, so every re-entry from the close box, a sign-off push or
            // the logout button returns at once.
            isLogOut = true;
            try
            {
                // Stopping the timer first means no tick reaches a jackpot or the pipe during
                // teardown. If a step throws, the later steps in this block are skipped but the
                // sign-out below still runs.
                mainTimer.Stop();
                inGameJackpotManager.StopAll();
                pipeServer.SendQuit();
                pipeServer.Dispose();
                pipeServer = null;
                messageService.DisposeMessageClient();
                SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            }
            catch (Exception ex)
            {
                Logger.Debug("Try to dispose object failed");
                Logger.Error(ex);
            }
            // Server calls run in the background so the window stays responsive. The UI work after
            // them runs whether or not they fail.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    authenticationService.SignOut(SessionData.AccountModel.SessionOCode);
                    if (!string.IsNullOrEmpty(Setting.CustomAPIBaseURL))
                    {
                        // Only a kiosk setup (custom API) is told that the user is off.
                        authenticationService.SendAuthenticationStatus(SessionData.AccountModel.Username, "off");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("Log out failed");
                    Logger.Error(ex);
                }
                Dispatcher.Invoke(() =>
                {
                    SessionData.IsSignOut = true;
                    ProcessManager.StopProcessManagerTimer();
                    ProcessManager.KillAllProcess();
                    // Cancelled downloads reach their continuation with isLogOut set, so no game
                    // is started after logout.
                    cancelTokenSources.Where(c => !c.IsCancellationRequested).ToList().ForEach(c => c.Cancel());
                    if (!quit)
                    {
                        var loginWindow = new LoginWindow(messageBox);
                        SessionData.SetCurrentLoginView(loginWindow);
                        loginWindow.Show();
                    }
                    Close();
                });
            });
        }

        #endregion

        #region Window modes

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            SetUpScreen();
        }

        private void SetUpScreen()
        {
            // The work area is read before the taskbar is shown again. Only the FullScreen case
            // hides it again.
            var screen = WinAPI.GetWindowClientArea();
            WindowStateManager.DisableFullScreenMode();
            switch (SessionData.ScreenMode)
            {
                case ScreenMode.Maximize:
                    ShowModeButtons(btnMaximize);
                    btnDragDrop.IsEnabled = false;
                    btnDragDrop.Opacity = 0.3;
                    WindowState = WindowState.Normal;
                    Height = screen.Bottom - screen.Top;
                    Width = screen.Right - screen.Left;
                    Top = screen.Top;
                    Left = screen.Left;
                    break;
                case ScreenMode.FullScreen:
                    ShowModeButtons(btnFullScreen);
                    btnDragDrop.IsEnabled = false;
                    btnDragDrop.Opacity = 0.3;
                    WindowState = WindowState.Maximized;
                    Top = 0;
                    Left = 0;
                    WindowStateManager.EnableFullScreenMode();
                    break;
                case ScreenMode.Medium:
                    ShowModeButtons(btnMedium);
                    // Medium applies only when the work area is at least 1024×768; otherwise the
                    // window keeps its size.
                    if (screen.Right - screen.Left >= 1024 && screen.Bottom - screen.Top >= 768)
                    {
                        ChangeSizeWindow(1024, 768);
                    }
                    break;
                case ScreenMode.Small:
                    ShowModeButtons(btnSmall);
                    ChangeSizeWindow(640, 480);
                    break;
            }
            // The size reached after the mode is stored for the session, passed to the view-model
            // and used to re-measure the ticker.
            SessionData.LobbyWindowSize = new System.Drawing.Size((int)ActualWidth, (int)ActualHeight);
            ViewModel.WindowSize = new Size(ActualWidth, ActualHeight);
            notificationManager.Recalculate();
        }

        private void ShowModeButtons(Button current)
        {
            lstButton.ForEach(b => b.Visibility = b == current ? Visibility.Collapsed : Visibility.Visible);
        }

        private void ChangeSizeWindow(double width, double height)
        {
            btnDragDrop.IsEnabled = true;
            btnDragDrop.Opacity = 1;
            WindowState = WindowState.Normal;
            Height = height;
            Width = width;
            // Centred on the primary screen, for example 1920×1080 in Medium gives Left 448 and
            // Top 156.
            Left = SystemParameters.PrimaryScreenWidth / 2 - Width / 2;
            Top = SystemParameters.PrimaryScreenHeight / 2 - Height / 2;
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
            WindowState = WindowState.Minimized;
        }

        private void btnDragDrop_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(btnDragDrop);
        }

        private void btnDragDrop_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var point = e.GetPosition(btnDragDrop);
            // The window is dragged only once the mouse has moved past the system drag distance
            // with the button still captured. The capture is released before DragMove takes over.
            if (e.LeftButton == MouseButtonState.Pressed && btnDragDrop.IsMouseCaptured
                && (Math.Abs(point.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(point.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                btnDragDrop.ReleaseMouseCapture();
                DragMove();
            }
        }

        #endregion
    }
}
