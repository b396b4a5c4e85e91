/*
 * Hosts one game page in an embedded Chromium browser and stacks a mini-game or prize overlay
 * browser on top of it, all inside one resizable WPF window. The host pushes events into the game
 * page by running JavaScript that passes JSON to window.android.SendMessageData. Pages signal back
 * by navigating to RedirectUrl, and FrameLoadStart reads the action, status and GameCode query
 * values from that navigation. Depending on those values it removes an overlay, credits the
 * balance, resumes the game or closes the window. The flags _confirmClose, _pauseMiniGame and
 * _isProcessingPrize, together with _latestProcessData, are shared by these handlers and decide
 * whether an overlay may open and whether the window may close. OpenGame or OpenHistory must
 * create the game browser first, because every script call does nothing until it exists.
 */
using CefSharp;
using CefSharp.Wpf;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Belrevel.Common.Native.Windows;
using Belrevel.Lobby.Handler;
using Belrevel.Lobby.LSService;
using Belrevel.Lobby.Manager;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.View;
using Belrevel.Lobby.ViewModel;
using Newtonsoft.Json;
using System.Web;

namespace Belrevel.Lobby
{
    /// <summary>
    /// Interaction logic for WebGameWindow.xaml
    /// </summary>
    public partial class WebGameWindow : Window, IMainView
    {
        #region Constants 

        /// <summary>
        /// Put in place of {GameCode} in MiniGameUrl when ProcessMiniGame builds the mini-game
        /// address; PrizeGameCode plays the same part for OpenPrize.
        /// </summary>
        private const string MiniGameCode = "MiniGame";
        private const string PrizeGameCode = "Prize";
        #endregion
        /// <summary>
        /// The flag is true only after a ClaimedMiniGame redirect. It is false when the mini-game
        /// overlay closes through any other redirect, or when the window closes while data is still
        /// pending.
        /// </summary>
        public event Action<MiniGameProcessData, bool> OnClosedMiniGame;

        /// <summary>
        /// Receives the GameCode query value of an OpenGame redirect, just before the window
        /// force-closes.
        /// </summary>
        public event Action<string> CallBackOpenGame;

        #region Events

        /// <summary>
        /// Raised first in Window_Closed, before any browser is disposed.
        /// </summary>
        public RoutedEventHandler WindowClosed;

        #endregion
        #region properties
        /// <summary>
        /// Set by OpenGame and cleared by OpenHistory, ExitGameEvent and ForceClose. While it is
        /// set, WebGameWindow_Closing asks for confirmation or refuses the close.
        /// </summary>
        private bool _confirmClose;
        /// <summary>
        /// Set when an overlay browser is added. While set, Escape is ignored, and a close that
        /// needs confirmation is refused outright.
        /// </summary>
        private bool _isProcessingPrize;
        /// <summary>
        /// Set while the page reports a special feature is playing, and while a mini-game overlay
        /// is being opened or is open. ProcessMiniGame does nothing while it is true.
        /// </summary>
        private bool _pauseMiniGame;
        /// <summary>
        /// The mini-game or prize data waiting to be shown or currently shown. Cleared once the
        /// overlay is claimed or closed.
        /// </summary>
        private MiniGameProcessData _latestProcessData;
        #endregion

        #region Model

        /// <summary>
        /// The browsers are stacked by z-index: the game at 1, the prize at 2 and the mini-game at
        /// 3.
        /// </summary>
        private ChromiumWebBrowser _gameBrowser;
        private ChromiumWebBrowser _miniGameBrowser;
        private ChromiumWebBrowser _prizeBrowser;

        /// <summary>
        /// A template holding {SessionOCode}, {GameCode}, {RedirectUrl} and {Platform}. Extra
        /// parameters are appended with '&amp;', so the template must already carry a query.
        /// </summary>
        public string MiniGameUrl { get; set; }

        public string LiveCasinoExitUrl { get; set; }
        /// <summary>
        /// Read once, on Loaded.
        /// </summary>
        public bool DisableResizeButton { get; set; }

        /// <summary>
        /// When both dimensions are positive, SetUpScreen uses this size and ignores
        /// SessionData.ScreenMode.
        /// </summary>
        public Size WindowSize { get; set; }
        /// <summary>
        /// The latest power bar state. FrameLoadEnd sends it to the page again after each load.
        /// </summary>
        public PowerBarData PowerBarData { get; set; }

        #endregion
        #region Private Properties 

        List<Button> lstButton;

        /// <summary>
        /// Mouse position relative to btnDragDrop at the press; MoveWindow measures the drag
        /// threshold from it.
        /// </summary>
        private Point startPoint;

        /// <summary>
        /// Lower-cased, trimmed URL fragments. They stay null until OpenGame runs, and are empty
        /// for slot games.
        /// </summary>
        private string[] exitUrls;
        #endregion

        public string SessionOCode { get; set; }
        /// <summary>
        /// The address pages navigate to when they signal the host. It is compared with the
        /// navigated URL after the query has been removed.
        /// </summary>
        public string RedirectUrl { get; set; }

        public WebGameWindow()
        {
            InitializeComponent();

            // Built after InitializeComponent, because that call creates the buttons.
            lstButton = new List<Button>() { btnDragDrop, btnMinimize, btnMaximize, btnFullScreen, btnSmall, btnMedium };

            this.Loaded += Window_Loaded;
            this.Closed += Window_Closed;
            this.PreviewKeyUp += WebGameWindow_PreviewKeyUp;
            this.Closing += WebGameWindow_Closing;
        }

        public void OnPointUpdateAction(PointData pointData)
        {
            // Like every script call here, this does nothing while no game browser exists.
            ExecuteScript(GetUpdateBalanceScript(pointData));
        }

        public void OnPowerBarProgressAction(PowerBarData powerBarData)
        {
            // Stored so that FrameLoadEnd can send the progress again after the page reloads.
            PowerBarData = powerBarData;
            ExecuteScript(GetPowerBarProgressScript(powerBarData));
        }

        public void OnPowerBarNextStageAction(PowerBarData powerBarData)
        {
            PowerBarData = powerBarData;
            ExecuteScript(GetNextPowerBarProgressScript(powerBarData));
        }

        /// <summary>
        /// Resolves LobbyViewModel from the service locator only when DataContext is null. If
        /// DataContext holds some other type, the cast returns null.
        /// </summary>
        public LobbyViewModel ViewModel
        {
            get
            {
                if (this.DataContext == null)
                {
                    this.DataContext = ServiceLocator.Current.GetInstance<LobbyViewModel>();
                }

                return this.DataContext as LobbyViewModel;
            }
        }

        private void WebGameWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close that needs confirmation is refused while an overlay is in progress.
            // ForceClose clears _confirmClose first, so it is not caught by this check.
            if (_isProcessingPrize && _confirmClose)
            {
                e.Cancel = true;
                return;
            }

            if (_confirmClose)
            {
                var confirmQuitString = "Confirm Quit?";

                // The dialog is modal, and only NoClick cancels. Any other way of dismissing it
                // lets the close go ahead.
                var lobbyMessageBox = new LobbyMessageBox(true, confirmQuitString) { Owner = this };
                lobbyMessageBox.NoClick += (object o, RoutedEventArgs arg) =>
                {
                    e.Cancel = true;
                };
                lobbyMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Escape goes through btnClose_Click, so it meets the same confirmation as the close
        /// button.
        /// </summary>
        void WebGameWindow_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (_isProcessingPrize)
            {
                return;
            }

            if (e.Key == Key.Escape)
            {
                btnClose_Click(sender, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Disposes each browser that exists. Mini-game data still pending is reported to
        /// OnClosedMiniGame as unclaimed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            WindowClosed?.Invoke(this, new RoutedEventArgs());

            _gameBrowser?.Dispose();
            _gameBrowser = null;

            _miniGameBrowser?.Dispose();
            _miniGameBrowser = null;

            _prizeBrowser?.Dispose();
            _prizeBrowser = null;

            PowerBarData = null;

            if (_latestProcessData != null)
            {
                OnClosedMiniGame?.Invoke(_latestProcessData, false);
            }

            _latestProcessData = null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DisableResizeButton)
            {
                // With resizing disabled, every listed button except the drag button is collapsed.
                lstButton.Where(d => d != btnClose && d != btnDragDrop).ToList().ForEach(d => d.Visibility = Visibility.Collapsed);
            }

            // Records the size both in SessionData and in the view model; SetUpScreen does the
            // same after each change of mode.
            SessionData.LobbyWindowSize = new System.Drawing.Size((int)ActualWidth, (int)ActualHeight);
            ViewModel.WindowSize = new System.Windows.Size(ActualWidth, ActualHeight);
        }

        /// <summary>
        /// The page talks back to the host only through console text, so these exact strings are
        /// the protocol. "false" ends the pause and immediately opens any mini-game that was
        /// waiting, unless a mini-game overlay is still open.
        /// </summary>
        private void OnConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            Console.WriteLine("Console Log: " + e.Message);
            if (e.Message == "IsPlayingSpecialFeature:true")
            {
                _pauseMiniGame = true;
                Console.WriteLine($"PauseMiniGame: {_pauseMiniGame}");
            }

            if (e.Message == "IsPlayingSpecialFeature:false" && _miniGameBrowser == null)
            {
                _pauseMiniGame = false;
                ProcessMiniGame();
                Console.WriteLine($"PauseMiniGame: {_pauseMiniGame}");
            }

            if (e.Message == "PlayEnergyBarMiniGame")
            {
                ProcessMiniGame();
            }
        }

        /// <summary>
        /// Raised by the life-span handler. The close is marshalled to the WPF thread, and
        /// _confirmClose is cleared so that no prompt appears.
        /// </summary>
        private void ExitGameEvent()
        {
            this.Dispatcher.Invoke(() =>
            {
                _confirmClose = false;

                Close();
            });
        }

        /// <summary>
        /// CefSharp raises load events off the WPF thread, hence Dispatcher.Invoke. This runs for
        /// every frame that finishes loading, so the 3-second delay and the 0.9-second fade of
        /// pnResize and TopMessage start over each time.
        /// </summary>
        private void FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                var pnResizeAnimation = new DoubleAnimation(0, TimeSpan.FromSeconds(0.9));

                pnResizeAnimation.BeginTime = TimeSpan.FromSeconds(3);
                pnResize.BeginAnimation(OpacityProperty, pnResizeAnimation);

                var tbAnimation = new DoubleAnimation(0, TimeSpan.FromSeconds(0.9));
                tbAnimation.BeginTime = TimeSpan.FromSeconds(3);
                tbAnimation.Completed += TbAnimation_Completed;
                TopMessage.BeginAnimation(OpacityProperty, tbAnimation);

                // Sends the stored power bar state again, because a freshly loaded page has not
                // yet received it.
                if (PowerBarData != null)
                {
                    ExecuteScript(GetPowerBarProgressScript(PowerBarData));
                }
            });
        }

        private void TbAnimation_Completed(object sender, EventArgs e)
        {
            // Collapsing the message after the fade removes it from layout as well as from view.
            TopMessage.Visibility = Visibility.Collapsed;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region Private methods

        public void SetUpScreen()
        {
            var rect = WinAPI.GetWindowClientArea();                       
            // Full-screen mode is switched off first and switched back on only in the FullScreen
            // case, so leaving full screen needs no separate step.
            WindowStateManager.DisableFullScreenMode();
            
            // An explicit WindowSize overrides the session's screen mode.
            if (WindowSize.Width > 0 && WindowSize.Height > 0)
            {
                ChangeSizeWindow(WindowSize.Width, WindowSize.Height);
            }
            else
            {
                // In each mode the button for the current mode is hidden and the others are shown,
                // so it cannot be chosen again.
                switch (SessionData.ScreenMode)
                {
                    case ScreenMode.Maximize:
                        {
                            btnMaximize.Visibility = Visibility.Collapsed;
                            btnDragDrop.Visibility = Visibility.Hidden;
                            lstButton.Where(d => d != btnMaximize && d != btnDragDrop).ToList().ForEach(d => d.Visibility = Visibility.Visible);
                            // Maximize fills the rectangle from GetWindowClientArea in the Normal
                            // state rather than using WindowState.Maximized.
                            WindowState = WindowState.Normal;
                            Height = rect.Bottom - rect.Top;
                            Width = rect.Right - rect.Left;
                            Top = rect.Top;
                            Left = rect.Left;
                            btnDragDrop.IsEnabled = false;
                            btnDragDrop.Opacity = 0.3;
                        }
                        break;

                    case ScreenMode.FullScreen:
                        {
                            btnFullScreen.Visibility = Visibility.Collapsed;
                            btnDragDrop.Visibility = Visibility.Hidden;
                            lstButton.Where(d => d != btnFullScreen && d != btnDragDrop).ToList().ForEach(d => d.Visibility = Visibility.Visible);
                            WindowState = WindowState.Maximized;
                            Top = 0;
                            Left = 0;
                            WindowStateManager.EnableFullScreenMode();
                            btnDragDrop.IsEnabled = false;
                            btnDragDrop.Opacity = 0.3;
                        }
                        break;
                    case ScreenMode.Medium:
                        {
                            btnMedium.Visibility = Visibility.Collapsed;
                            lstButton.Where(d => d != btnMedium).ToList().ForEach(d => d.Visibility = Visibility.Visible);

                            var windowHeight = rect.Bottom - rect.Top;
                            var windowWidth = rect.Right - rect.Left;

                            // The 1024x768 size is applied only when the area fits it. For an area
                            // of 1000x760 the window keeps its current size, and only the buttons
                            // change.
                            if (windowWidth >= 1024 && windowHeight >= 768)
                            {
                                ChangeSizeWindow(1024, 768);
                            }
                        }
                        break;
                    case ScreenMode.Small:
                        {
                            lstButton.Where(d => d != btnSmall).ToList().ForEach(d => d.Visibility = Visibility.Visible);
                            btnSmall.Visibility = Visibility.Collapsed;
                            // Small always applies 640x480, whatever the size of the area.
                            ChangeSizeWindow(640, 480);
                        }
                        break;
                }
            }

            SessionData.LobbyWindowSize = new System.Drawing.Size((int)ActualWidth, (int)ActualHeight);
            ViewModel.WindowSize = new System.Windows.Size(ActualWidth, ActualHeight);
        }

        /// <summary>
        /// Centres the window on the primary screen. For a 1920x1080 screen and a 1024x768 window,
        /// Left = 960 - 512 = 448 and Top = 540 - 384 = 156. Dragging is enabled again because only
        /// Maximize and FullScreen disable it.
        /// </summary>
        private void ChangeSizeWindow(double width, double height)
        {
            this.WindowState = WindowState.Normal;
            this.Height = height;
            this.Width = width;
            this.Left = SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
            this.Top = SystemParameters.PrimaryScreenHeight / 2 - this.Height / 2;
            btnDragDrop.IsEnabled = true;
            btnDragDrop.Opacity = 1;
        }

        public void ChangeFirstPromoteImage(string image)
        {
        }

        public void ChangePromoImageFadeTime(string time)
        {
        }

        public void ChangeSecondPromoteImage(string image)
        {
        }

        #endregion
        #region Button Event Handlers

        /// <summary>
        /// Each size button stores the mode in SessionData before applying it, so the choice
        /// carries over to later windows in the session.
        /// </summary>
        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            SessionData.ScreenMode = ScreenMode.Maximize;
            SetUpScreen();
        }

        private void btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            SessionData.ScreenMode = ScreenMode.FullScreen;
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
            this.WindowState = WindowState.Minimized;
        }

        private void btnDragDrop_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(btnDragDrop);
        }

        private void btnDragDrop_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            MoveWindow(btnDragDrop, e);
        }

        /// <summary>
        /// The drag starts only when the button holds the mouse capture with the left button down
        /// and the pointer has moved past the system's minimum drag distance. The capture is
        /// released before DragMove so that the window move can take over the mouse.
        /// </summary>
        void MoveWindow(Button btn, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(btn);
            if (e.LeftButton == MouseButtonState.Pressed && btn.IsMouseCaptured)
            {
                if (Math.Abs(mousePos.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(mousePos.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    btn.ReleaseMouseCapture();
                    DragMove();
                }
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.InvalidateVisual();
        }

        #endregion

        /// <summary>
        /// Runs the script only in the game browser's main frame, without waiting for a result. Any
        /// exception is swallowed, and the script is not retried.
        /// </summary>
        private void ExecuteScript(string script)
        {
            if (_gameBrowser != null)
            {
                try
                {
                    _gameBrowser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(script);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Installs a window.android object only when the page has none. SendMessageData keeps the
        /// last string in latestStr, so a callback registered later through SetOnMessage receives
        /// the most recent message at once.
        /// </summary>
        private void InitScript()
        {
            string script = @"
                console.info('Init Script');
                localStorage.setItem('log', 'true');
                if(!window.android) {
                    window.android = {};                    
                    window.android.SetOnMessage = function(callbackFn) {
                        console.info('SetOnMessage');
                        console.info(callbackFn);
                        window.android.OnMessage = callbackFn;
                        if (window.android.latestStr) {
                            callbackFn(window.android.latestStr)
                        }
                    }                    
                    
                    window.android.SendMessageData = function(str) {
                        console.info('SendMessageData');
                        console.info(str);
                        window.android.latestStr = str; 
                        if (window.android.OnMessage) {
                            window.android.OnMessage(str); 
                        }
                    }                    
                    
                    window.android.onData = function(str) {
                        console.info('onData');
                        console.log(str);
                    }
                }                   
            ";

            ExecuteScript(script);
        }

        private string GetUpdateBalanceScript(PointData pointData)
        {
            // The resulting JSON has type "balancechange" and data {hasData: true, data: {amount,
            // freeSpin}}. The serialized object is a valid JavaScript literal, so it is passed
            // into the call unquoted.
            var sendMessage = new SendMessageDataModel() { type = "balancechange", data = new { hasData = true, data = new { amount = pointData.Change, freeSpin = pointData.FreeChange } } };
            return $"window.android.SendMessageData({JsonConvert.SerializeObject(sendMessage)})";
        }

        /// <summary>
        /// Sent when an overlay opens, so the game stops while it is on top.
        /// </summary>
        private string GetPauseGameScript()
        {
            SendMessageDataModel pauseGameData = new SendMessageDataModel() { type = "pausegame" };
            return $"window.android.SendMessageData({JsonConvert.SerializeObject(pauseGameData)})";
        }

        /// <summary>
        /// Sent once no overlay is left over the game.
        /// </summary>
        private string GetResumeGameScript()
        {
            SendMessageDataModel resumeGameData = new SendMessageDataModel() { type = "resumegame" };
            return $"window.android.SendMessageData({JsonConvert.SerializeObject(resumeGameData)})";
        }

        /// <summary>
        /// Sends the power bar under the type "energybarprogress". OpenMiniGame,
        /// OnPowerBarProgressAction and FrameLoadEnd all use it.
        /// </summary>
        private string GetPowerBarProgressScript(PowerBarData powerBarData)
        {
            SendMessageDataModel pauseGameData = new SendMessageDataModel() { type = "energybarprogress", data = powerBarData };
            return $"window.android.SendMessageData({JsonConvert.SerializeObject(pauseGameData)})";
        }

        /// <summary>
        /// Sent only after a claimed overlay whose data is of the mini-game type.
        /// </summary>
        private string GetPlayPowerbarGameCompletedScript()
        {
            SendMessageDataModel playPowerbarGameData = new SendMessageDataModel() { type = "PlayEnergyBarMiniGameComplete" };
            return $"window.android.SendMessageData({JsonConvert.SerializeObject(playPowerbarGameData)})";
        }

        private string GetNextPowerBarProgressScript(PowerBarData powerBarData)
        {
            SendMessageDataModel pauseGameData = new SendMessageDataModel() { type = "energyBarNextStage", data = powerBarData };
            return $"window.android.SendMessageData({JsonConvert.SerializeObject(pauseGameData)})";
        }

        /// <summary>
        /// Handles load starts from all three browsers, and the browser's Name picks the branch.
        /// The query is split off, so a navigation to R?action=a&amp;status=success gives
        /// absoluteUrl R, action a and status success.
        /// </summary>
        private void FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                var browser = sender as ChromiumWebBrowser;
                var uri = new Uri(e.Url);
                var status = string.Empty;
                var action = string.Empty;
                var gameCode = string.Empty;
                var absoluteUrl = uri.OriginalString;                

                if (!string.IsNullOrWhiteSpace(uri.Query))
                {
                    absoluteUrl = uri.OriginalString.Replace(uri.Query, string.Empty);
                    var parameters = HttpUtility.ParseQueryString(uri.Query);
                    status = parameters.Get("status");
                    action = parameters.Get("action");
                    gameCode = parameters.Get("GameCode");
                }

                // A live casino page closes the window when it reaches the redirect address in a
                // frame that was not loaded automatically, or when its URL contains any exit
                // fragment.
                if (browser.Name == BrowserName.LiveCasino)
                {
                    if ((absoluteUrl == RedirectUrl && e.TransitionType != TransitionType.AutoSubFrame) || (exitUrls != null && exitUrls.Any(s => e.Url.Contains(s))))
                    {
                        ForceClose();
                    }      
                }
                else if (browser.Name == BrowserName.SlotGame)
                {
                    // A slot game closes on the redirect address. Every other load start
                    // reinstalls the window.android shim, so each new page has it.
                    if (absoluteUrl == RedirectUrl)
                    {
                        ForceClose();
                    }
                    else
                    {
                        InitScript();
                    }
                }
                else if (absoluteUrl == RedirectUrl)
                {
                    if (action == RedirectAction.ClaimedMiniGame)
                    {
                        // The overlay is removed whether or not the claim succeeded.
                        if (_miniGameBrowser != null)
                        {
                            gameGrid.Children.Remove(_miniGameBrowser);
                            _miniGameBrowser.Dispose();
                            _miniGameBrowser = null;
                        }

                        if (status == "success")
                        {
                            // For mini-game data the credit is the sum of each entry's Prize, with
                            // null counted as 0. Exclusive-pass data credits nothing, and any
                            // other type credits PrizeData.Value.
                            decimal value = 0;
                            if (_latestProcessData.Type == StaticData.MiniGameType)
                            {
                                value = ((_latestProcessData.Data as MiniGameData).Values).Sum(d => (decimal)(((dynamic)d).Prize ?? 0));
                            }
                            else if (_latestProcessData.Type != StaticData.ExclusivePassType)
                            {
                                value = (_latestProcessData.Data as PrizeData).Value;
                            }

                            // The credit is converted to points and cut toward zero: a value of
                            // 250 with a PointRate of 100 gives 2.5, which becomes 2.
                            ExecuteScript(GetUpdateBalanceScript(new PointData()
                            {
                                Change = (long)(value / SessionData.AccountModel.PointRate),
                                FreeChange = 0
                            }));
                        }

                        if (_latestProcessData.Type == StaticData.MiniGameType)
                        {
                            ExecuteScript(GetPlayPowerbarGameCompletedScript());
                        }

                        OnClosedMiniGame?.Invoke(_latestProcessData, true);
                        _pauseMiniGame = false;
                        _latestProcessData = null;
                        _isProcessingPrize = false;
                        pnResize.Visibility = Visibility.Visible;

                        // The window closes when neither the game nor a prize overlay is left;
                        // otherwise the game is told to resume.
                        if (_gameBrowser == null && _prizeBrowser == null)
                        {
                            ForceClose();
                        }
                        else
                        {
                            ExecuteScript(GetResumeGameScript());
                        }
                    }
                    else if (action == RedirectAction.ClosePrize)
                    {
                        // Nothing happens unless a prize overlay exists. While a mini-game overlay
                        // is still open, the flags stay set and the game stays paused.
                        if (_prizeBrowser != null)
                        {
                            gameGrid.Children.Remove(_prizeBrowser);
                            _prizeBrowser.Dispose();
                            _prizeBrowser = null;

                            // The window closes only when the prize was the last page left
                            // showing. A game left alone is shown and resumed again.
                            if (_gameBrowser == null && _miniGameBrowser == null)
                            {
                                ForceClose();
                            }
                            else if (_miniGameBrowser == null)
                            {
                                _isProcessingPrize = false;
                                pnResize.Visibility = Visibility.Visible;
                                ExecuteScript(GetResumeGameScript());
                            }
                        }
                    }
                    else if (action == RedirectAction.OpenGame)
                    {
                        // The game code is handed on before closing, so the caller can open the
                        // next game.
                        if (!string.IsNullOrWhiteSpace(gameCode))
                        {
                            this.CallBackOpenGame?.Invoke(gameCode);
                        }

                        this.ForceClose();
                    }
                    else
                    {
                        // Any other redirect closes whichever overlay navigated to it. A mini-game
                        // closed so is reported unclaimed. The window closes when no game browser
                        // is left; otherwise a game left alone is shown and resumed again.
                        if (browser.Name == BrowserName.MiniGame)
                        {
                            gameGrid.Children.Remove(_miniGameBrowser);
                            _miniGameBrowser.Dispose();
                            _miniGameBrowser = null;

                            if (_latestProcessData != null)
                            {
                                OnClosedMiniGame?.Invoke(_latestProcessData, false);
                            }
                            _latestProcessData = null;
                            _pauseMiniGame = false;
                        }
                        else if (browser.Name == BrowserName.Prize)
                        {
                            gameGrid.Children.Remove(_prizeBrowser);
                            _prizeBrowser.Dispose();
                            _prizeBrowser = null;
                        }

                        if (_gameBrowser == null)
                        {
                            ForceClose();
                        }
                        else if (_miniGameBrowser == null && _prizeBrowser == null)
                        {
                            _isProcessingPrize = false;
                            pnResize.Visibility = Visibility.Visible;
                            ExecuteScript(GetResumeGameScript());
                        }
                    }                    
                }
            });
        }

        /// <summary>
        /// Clearing _confirmClose skips both the prompt and the refusal in WebGameWindow_Closing.
        /// </summary>
        public void ForceClose()
        {
            _confirmClose = false;
            Close();
        }

        /// <summary>
        /// Reuses an existing game browser. A non-empty exit list marks the game as live casino,
        /// for example " A, b ,," gives ["a", "b"]; without one it is a slot game. That name
        /// decides which branch of FrameLoadStart handles its navigations.
        /// </summary>
        public void OpenGame(string gameUrl, string liveCasinoExitUrl = null)
        {
            if (_gameBrowser == null)
            {
                _gameBrowser = new ChromiumWebBrowser();
            }

            if (!string.IsNullOrWhiteSpace(liveCasinoExitUrl))
            {
                exitUrls = liveCasinoExitUrl.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim().ToLower()).ToArray();
                _gameBrowser.Name = BrowserName.LiveCasino;
            }
            else
            {
                exitUrls = new string[0];
                _gameBrowser.Name = BrowserName.SlotGame;
            }

            _confirmClose = true;
            Grid.SetRow(_gameBrowser, 0);
            Grid.SetColumn(_gameBrowser, 0);
            _gameBrowser.Address = gameUrl;
            _gameBrowser.MenuHandler = new CefCustomHandler();
            var lifeSpanHandler = new CefLifeSpanHandler(exitUrls);
            lifeSpanHandler.ExitGame += ExitGameEvent;
            _gameBrowser.LifeSpanHandler = lifeSpanHandler;
            _gameBrowser.FrameLoadStart += FrameLoadStart;
            _gameBrowser.FrameLoadEnd += FrameLoadEnd;
            _gameBrowser.ConsoleMessage += OnConsoleMessage;
            gameGrid.Children.Add(_gameBrowser);
            Panel.SetZIndex(_gameBrowser, 1);
        }

        /// <summary>
        /// Uses the same setup as OpenGame but closes without confirmation, and leaves the
        /// browser's Name and exitUrls as they were.
        /// </summary>
        public void OpenHistory(string historyUrl)
        {
            if (_gameBrowser == null)
            {
                _gameBrowser = new ChromiumWebBrowser();
            }

            _confirmClose = false;
            Grid.SetRow(_gameBrowser, 0);
            Grid.SetColumn(_gameBrowser, 0);
            _gameBrowser.Address = historyUrl;
            _gameBrowser.MenuHandler = new CefCustomHandler();
            var lifeSpanHandler = new CefLifeSpanHandler(exitUrls);
            lifeSpanHandler.ExitGame += ExitGameEvent;
            _gameBrowser.LifeSpanHandler = lifeSpanHandler;
            _gameBrowser.FrameLoadStart += FrameLoadStart;
            _gameBrowser.FrameLoadEnd += FrameLoadEnd;
            _gameBrowser.ConsoleMessage += OnConsoleMessage;
            gameGrid.Children.Add(_gameBrowser);
            Panel.SetZIndex(_gameBrowser, 1);
        }

        public void OpenMiniGame(MiniGameProcessData processData)
        {
            Logger.Info($"Call OpenMiniGame: {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} ");
            // Stored before anything else, because ProcessMiniGame and the redirect handling both
            // read it.
            this._latestProcessData = processData;

            // A mini-game does not open at once. The power bar is sent with Value 10000, and the
            // overlay opens later when the page logs PlayEnergyBarMiniGame or ends a special
            // feature. Any other type opens at once.
            if (processData.Type == StaticData.MiniGameType)
            {
                var miniGameData = processData.Data as MiniGameData;
                this.PowerBarData = new PowerBarData() { OCode = miniGameData.OCode, Key = miniGameData.Type, Value = 10000L };
                ExecuteScript(GetPowerBarProgressScript(this.PowerBarData));
            }
            else if (processData.Type != StaticData.MiniGameType)
            {
                ProcessMiniGame();
            }
        }

        /// <summary>
        /// Does nothing while paused or when no data is pending. _pauseMiniGame is set before
        /// dispatching, so repeated console triggers cannot open a second overlay.
        /// </summary>
        private void ProcessMiniGame()
        {
            if (!_pauseMiniGame && _latestProcessData != null)
            {
                this._pauseMiniGame = true;
                Logger.Info($"ProcessMiniGame: {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");

                this.Dispatcher.Invoke(() =>
                {
                    pnResize.Visibility = Visibility.Hidden;
                    this.ExecuteScript(GetPauseGameScript());

                    // Fills the template, then appends the language and the data's OCode.
                    var miniGameUrl = this.MiniGameUrl.Replace("{SessionOCode}", this.SessionOCode).Replace("{GameCode}", MiniGameCode).Replace("{RedirectUrl}", this.RedirectUrl).Replace("{Platform}", "Desktop");
                    miniGameUrl += $"&language={StaticData.DefaultLanguage}";
                    miniGameUrl += $"&ocode={this._latestProcessData.OCode}";

                    if (this._latestProcessData.Type == StaticData.MiniGameType)
                    {
                        var miniGameData = this._latestProcessData.Data as MiniGameData;
                        // Only mini-game data carries the URL-encoded JSON of its Others value.
                        miniGameUrl += $"&data=" + HttpUtility.UrlEncode(JsonConvert.SerializeObject(miniGameData.Others));
                    }

                    this._miniGameBrowser = new ChromiumWebBrowser();
                    _miniGameBrowser.Name = BrowserName.MiniGame;
                    // The transparent background lets the paused game show through the overlay.
                    // Only FrameLoadStart is attached, so the overlay reports back only through
                    // redirects.
                    this._miniGameBrowser.Background = Brushes.Transparent;                    
                    this._miniGameBrowser.FrameLoadStart += FrameLoadStart;
                    this._miniGameBrowser.Address = miniGameUrl;

                    gameGrid.Children.Add(this._miniGameBrowser);
                    Panel.SetZIndex(this._miniGameBrowser, 3);
                    this._isProcessingPrize = true;
                });
            }
        }

        /// <summary>
        /// Unlike OpenMiniGame, this ignores the pause flag and does not store the data. Only
        /// free-round data is appended as encoded JSON, and the overlay sits at z-index 2, below a
        /// mini-game.
        /// </summary>
        public void OpenPrize(MiniGameProcessData processData)
        {
            Logger.Info($"ProcessFreeRound: {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");

            this.Dispatcher.Invoke(() =>
            {
                pnResize.Visibility = Visibility.Hidden;
                this.ExecuteScript(GetPauseGameScript());

                var prizeUrl = this.MiniGameUrl.Replace("{SessionOCode}", this.SessionOCode).Replace("{GameCode}", PrizeGameCode).Replace("{RedirectUrl}", this.RedirectUrl).Replace("{Platform}", "Desktop");
                prizeUrl += $"&language={StaticData.DefaultLanguage}";

                if (processData.Type == StaticData.FreeRoundType)
                {
                    prizeUrl += $"&data=" + HttpUtility.UrlEncode(JsonConvert.SerializeObject(processData.Data));
                }

                this._prizeBrowser = new ChromiumWebBrowser();
                _prizeBrowser.Name = BrowserName.Prize;
                this._prizeBrowser.Background = Brushes.Transparent;
                this._prizeBrowser.FrameLoadStart += FrameLoadStart;
                this._prizeBrowser.Address = prizeUrl;

                gameGrid.Children.Add(this._prizeBrowser);
                Panel.SetZIndex(this._prizeBrowser, 2);
                this._isProcessingPrize = true;
            });
        }
    }
}
