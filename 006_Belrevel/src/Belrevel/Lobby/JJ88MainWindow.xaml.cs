/*
 * Runs the lobby's login window. On construction it restores the saved username and the
 * DPAPI-protected password from the registry, applies the current screen mode and starts an
 * UpdateNetworkManager. On login it validates the input and signs in on a background task. It then
 * decrypts the session's game-data URL, loads the game settings and the game list into
 * SessionData, starts background downloads, opens LobbyWindow and closes itself. The isLogin flag
 * guards against starting a second login while one is running or while a message box is shown.
 * SessionData.ScreenMode drives SetUpScreen, which sizes the window and shows or hides the size
 * buttons.
 */
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using Newtonsoft.Json;
using System.Web;
using Encryptions = extractor.EncryptionUtilities;
using Daltetec.Contract.Models;
using Belrevel.Common.Native.Windows;
using EncryptionUtilities = extractor.EncryptionUtilities;
using Belrevel.Lobby.Core;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Downloader;
using Belrevel.Lobby.Helpers;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.View.LANTATRA;
using Belrevel.Lobby.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Belrevel.Lobby
{
    public partial class JJ88MainWindow : Window
    {
        /// <summary>
        /// Decides whether a successful login stores the protected password or clears it.
        /// LoadLoginData sets it when a saved password exists, and chkRemember_MouseDown toggles it
        /// together with the tick mark.
        /// </summary>
        private bool isRememberPwd = false;
        /// <summary>
        /// The five screen-size buttons; SetUpScreen hides the ones that match the current mode and
        /// makes the rest visible.
        /// </summary>
        List<Button> lstButton;
        /// <summary>
        /// Mouse position relative to btnDragDrop at left-button press; MoveWindow measures the
        /// drag distance from here.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Fallback image given to every game before a cached or remote image is chosen.
        /// </summary>
        private readonly string DefaultGameImage = @"/Lobby;component/Content/Resource/Background/2_set_12.png";
        /// <summary>
        /// Only the empty star is assigned in code; any other star comes from the registry value
        /// stored for that game.
        /// </summary>
        private readonly string StarEmptyIcon = @"/Lobby;component/Content/Resource/Background/star-empty-icon.png";
        /// <summary>
        /// GetGamesByGroup selects favourites by exact string equality with this path, so a stored
        /// registry value must match it character for character.
        /// </summary>
        private readonly string StarFullIcon = @"/Lobby;component/Content/Resource/Background/star-full-icon.png";
        /// <summary>
        /// Format for live-game images; {0} receives the game code in lower case.
        /// </summary>
        private readonly string LiveGameImage = @"/Lobby;component/Content/Resource/Background/{0}.png";
        private UpdateNetworkManager updateNetworkManager;
        private JJ88MessageBox messageBox;
        /// <summary>
        /// Re-entry guard for Login. Callers set it to true before calling Login, and the failure
        /// paths reset it to false. It is also true while a message box from the second constructor
        /// is open, which makes Enter and the login button do nothing.
        /// </summary>
        private bool isLogin;

        /// <summary>
        /// InitializeComponent must run first because lstButton and LoadLoginData use XAML
        /// controls. SetUpScreen needs lstButton, and it also creates the view model through the
        /// ViewModel getter.
        /// </summary>
        public JJ88MainWindow()
        {
            InitializeComponent();
            lstButton = new List<Button>() { btnMaximize, btnFullScreen, btnSmall, btnMedium, btnMaximizeRight };
            // OnClosed removes this handler; SystemEvents is static and would otherwise keep a
            // reference to a closed window.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            LoadLoginData();
            SetUpScreen();
            this.Focus();

            // Disposed only on the successful-login path, just before LobbyWindow opens.
            updateNetworkManager = new UpdateNetworkManager();
            updateNetworkManager.OnFailure += UpdateNetworkManager_OnFailure;
            updateNetworkManager.Start();
        }

        /// <summary>
        /// Failures are only logged; they never block or alter the login flow.
        /// </summary>
        private void UpdateNetworkManager_OnFailure(string obj)
        {
            Logger.Debug(string.Format("{0} + {1}", "UpdateNetworkManager_OnFailure", obj));
        }

        /// <summary>
        /// Shows the window dimmed to half opacity and unclickable until the given message box
        /// raises CloseWindow or OKClick. Both handlers restore the window. Only OKClick also
        /// closes the box and gives focus back to this window.
        /// </summary>
        public JJ88MainWindow(JJ88MessageBox mesagebox) : this()
        {
            if (mesagebox != null)
            {
                isLogin = true;
                this.messageBox = mesagebox;
                this.IsHitTestVisible = false;
                this.Opacity = 0.5;
                mesagebox.CloseWindow += (object o, RoutedEventArgs arg) =>
                {
                    isLogin = false;
                    this.IsHitTestVisible = true;
                    this.Opacity = 1;
                };
                mesagebox.OKClick += (object o, RoutedEventArgs arg) =>
                {
                    isLogin = false;
                    this.IsHitTestVisible = true;
                    this.Opacity = 1;
                    mesagebox.Close();
                    this.Activate();
                    this.Focus();
                };

            }

        }


        /// <summary>
        /// Unhooks the static SystemEvents handler and closes a still-visible message box so that
        /// it does not outlive this window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            if (messageBox != null && messageBox.IsVisible)
            {
                messageBox.Close();
            }
            base.OnClosed(e);
        }
        /// <summary>
        /// Resolves GameViewModel from the service locator the first time it is read and stores it
        /// as the DataContext. If the DataContext already holds another type, the as-cast yields
        /// null.
        /// </summary>
        public GameViewModel ViewModel
        {
            get
            {
                if (DataContext == null)
                {
                    DataContext = ServiceLocator.Current.GetInstance<GameViewModel>();
                }
                return DataContext as GameViewModel;
            }
        }

        /// <summary>
        /// Each read asks the service locator again; nothing is cached in this window.
        /// </summary>
        private IAuthenticationService authenticationService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IAuthenticationService>();
            }
        }
        private IGameDataService gameDataService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IGameDataService>();
            }
        }

        private IGameAccessService gameAccessService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IGameAccessService>();
            }
        }
        private IAnnouncementService announcementService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IAnnouncementService>();
            }
        }

        /// <summary>
        /// Trimmed, so a username of only spaces counts as empty in IsValidLogin.
        /// </summary>
        private string UserName
        {
            get
            {
                return tbUsername.Text.Trim();
            }
        }

        /// <summary>
        /// Not trimmed; spaces are part of the password.
        /// </summary>
        private string Password
        {
            get
            {
                return tbPassword.Password;
            }
        }

        /// <summary>
        /// Registry keys are the preference key followed by Setting.Publisher, so each publisher
        /// keeps its own credentials. The remember tick is shown only when the stored password
        /// decodes to a non-empty string.
        /// </summary>
        private void LoadLoginData()
        {
            tbUsername.Text = GetDataFromRegistry(StaticData.UserNamePreferenceKey + Setting.Publisher);
            tbPassword.Password = UnprotectPassword(GetDataFromRegistry(StaticData.PasswordPreferenceKey + Setting.Publisher));
            if (!string.IsNullOrEmpty(Password))
            {
                chkRememberTick.Visibility = System.Windows.Visibility.Visible;
                isRememberPwd = true;
            }
        }

        /// <summary>
        /// Encrypts with DPAPI in CurrentUser scope, so only the same Windows user can decrypt it,
        /// and stores the result as Base64 text. An empty password maps to an empty string, which
        /// Login uses to clear the stored value.
        /// </summary>
        private static string ProtectPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return string.Empty;
            }
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses ProtectPassword. A stored value that is not Base64, or that DPAPI cannot
        /// decrypt (for example, one written under another Windows user), comes back unchanged and
        /// is used as the password. For instance, "abc" has a length that is not a multiple of
        /// four, so it raises FormatException and "abc" is returned.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            if (string.IsNullOrEmpty(stored))
            {
                return string.Empty;
            }
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }

        /// <summary>
        /// Thin wrappers so that registry access in this window goes through RegistryHelper.
        /// </summary>
        public void SaveDataToRegistry(string key, string value) => RegistryHelper.SaveDataToRegistry(key, value);

        public string GetDataFromRegistry(string key) => RegistryHelper.GetDataFromRegistry(key);

        /// <summary>
        /// Re-applies the current screen mode when Windows reports a preference change, such as a
        /// change to the work area.
        /// </summary>
        void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            SetUpScreen();
        }

        /// <summary>
        /// Toggles the tick mark and derives the flag from its new visibility, so the two cannot
        /// drift apart.
        /// </summary>
        private void chkRemember_MouseDown(object sender, MouseButtonEventArgs e)
        {
            chkRememberTick.Visibility = (chkRememberTick.Visibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
            isRememberPwd = (chkRememberTick.Visibility == Visibility.Visible);
        }

        /// <summary>
        /// When the flyout animation ends and the pointer has left the flyout, runs the hide
        /// storyboard found in the flyout's name scope. If no storyboard is found, nothing happens.
        /// </summary>
        private void ThicknessAnimation_Completed(object sender, EventArgs e)
        {
            if (!flyout.IsMouseOver)
            {
                var storyBoard = flyout.FindName("sbHideTopMenu") as Storyboard;
                if (storyBoard != null)
                {
                    storyBoard.Begin();
                }
            }
        }

        /// <summary>
        /// Re-enables the drag button, which Maximize and FullScreen disable, and switches to
        /// Normal state first so that the size takes effect. It then centres the window on the
        /// primary screen. For example, on a 1920x1080 screen a 1024x768 window gets Left
        /// 960-512=448 and Top 540-384=156.
        /// </summary>
        private void ChangeSizeWindow(double width, double height)
        {
            btnDragDrop.IsEnabled = true;
            btnDragDrop.Opacity = 1;
            this.WindowState = System.Windows.WindowState.Normal;
            this.Height = height;
            this.Width = width;
            this.Left = System.Windows.SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
            this.Top = System.Windows.SystemParameters.PrimaryScreenHeight / 2 - this.Height / 2;
        }

        /// <summary>
        /// Modal confirmation; the window closes only when Yes is clicked.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            JJ88MessageBox messageBox = new JJ88MessageBox(true, "CONFIRM QUIT?");
            messageBox.YesClick += (object o, RoutedEventArgs arg) =>
            {
                Close();
            };
            messageBox.Owner = this;
            messageBox.ShowDialog();
        }

        /// <summary>
        /// Each size button stores the mode in SessionData and then re-runs SetUpScreen, which
        /// reads it back.
        /// </summary>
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

        /// <summary>
        /// Called for every mouse move over the drag button; MoveWindow decides whether a drag
        /// starts.
        /// </summary>
        private void btnDragDrop_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            MoveWindow(btnDragDrop, e);
        }

        private void btnDragDrop_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(btnDragDrop);
        }

        /// <summary>
        /// Starts a window drag only when the left button is down, the button holds mouse capture
        /// and the pointer has moved past the system drag threshold on either axis. Capture is
        /// released before DragMove so that DragMove can take over the mouse.
        /// </summary>
        private void MoveWindow(Button btn, MouseEventArgs e)
        {
            Point mepos = e.GetPosition(btn);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (btn.IsMouseCaptured)
                {
                    if (Math.Abs(mepos.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(mepos.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        btn.ReleaseMouseCapture();
                        this.DragMove();
                    }
                }
            }
        }

        /// <summary>
        /// Clears any message from a previous attempt before a new attempt is validated.
        /// </summary>
        private void ClearErrorMessage()
        {
            ViewModel.ErrorMessageLogin = string.Empty;
            ViewModel.ErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Validates the input on the UI thread and reads the control values there, because the
        /// background task must not touch controls. The task then signs in, enriches SessionData
        /// and moves to LobbyWindow. A LobbyException shows a message chosen by HTTP status; any
        /// other exception shows a generic message. Both failure paths re-enable the controls and
        /// reset isLogin.
        /// </summary>
        private void Login()
        {
            ClearErrorMessage();
            // Sent on every attempt, before validation and whether or not the input is valid.
            updateNetworkManager.SendBroadcast();
            if (IsValidLogin)
            {
                EnableLoginControl = false;

                string userName = UserName;
                string passWord = Password;

                var task = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Fills SessionData.AccountModel, which every later step in this task
                        // reads; an exception here skips all of them.
                        SessionData.AccountModel = authenticationService.LobbySignIn(userName, passWord, Setting.Publisher, GameSettingPlatformType.Desktop.ToString());
                        // The decryption key is the lower-cased username and the session code
                        // joined by a colon; for example, "Player1" with code "X1" gives
                        // "player1:X1". GetGameSetting derives the same key.
                        string key = string.Format("{0}:{1}", SessionData.AccountModel.Username.ToLower(), SessionData.AccountModel.SessionOCode);
                        SessionData.AccountModel.DataURL = Encoding.UTF8.GetString(EncryptionUtilities.Decrypt(key, SessionData.AccountModel.SessionHash, SessionData.AccountModel.GameDataUrl));
                        // Appends the session code with "?" or "&" depending on whether a query
                        // already exists. For example, "host/data" becomes
                        // "host/data?sessionOCode=X1", and "host/data?a=1" becomes
                        // "host/data?a=1&sessionOCode=X1".
                        SessionData.AccountModel.DataURL += (SessionData.AccountModel.DataURL.Contains("?") ? "&" : "?") + "sessionOCode=" + SessionData.AccountModel.SessionOCode;
                        // Must precede LoadGameData, which reads the JackpotDictionary built here.
                        // Both methods log and swallow their own exceptions, so the login
                        // continues after they fail.
                        GetGameSetting();
                        LoadGameData();
                        // Checked after GetGameSetting, which may have cleared CustomAPIBaseURL. A
                        // failed status report is logged and does not stop the login.
                        if (!string.IsNullOrEmpty(Setting.CustomAPIBaseURL))
                        {
                            try
                            {
                                authenticationService.SendAuthenticationStatus(SessionData.AccountModel.Username, "on");
                            }
                            catch (Exception ex)
                            {
                                Logger.Debug(string.Format("Send authentication status failed. User: {0} - Status: on", SessionData.AccountModel.Username));
                                Logger.Error(ex);
                            }
                        }

                        // The username is stored only after a successful sign-in; the password is
                        // stored protected when remembered and blanked otherwise.
                        SaveDataToRegistry(StaticData.UserNamePreferenceKey + Setting.Publisher, userName);
                        if (isRememberPwd)
                        {
                            SaveDataToRegistry(StaticData.PasswordPreferenceKey + Setting.Publisher, ProtectPassword(passWord));
                        }
                        else
                        {
                            SaveDataToRegistry(StaticData.PasswordPreferenceKey + Setting.Publisher, string.Empty);
                        }

                        // Starts downloading the games in the additional group without waiting for
                        // them; the lobby opens while they run.
                        DownloadAdditionalGames(SessionData.ListOfGames.Game.Where(x => x.DesktopGroup.Equals(StaticData.AdditionalGameGroupName, StringComparison.OrdinalIgnoreCase)).ToList());
                        // Runs on the UI thread: detaches and disposes the network manager, then
                        // opens the lobby and closes this window. isLogin is not reset because the
                        // window goes away.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            updateNetworkManager.OnFailure -= UpdateNetworkManager_OnFailure;
                            updateNetworkManager.Dispose();
                            var wd = new LobbyWindow();
                            wd.Show();
                            this.Close();
                        }));
                    }
                    catch (LobbyException ex)
                    {
                        Logger.Debug("Login failed");
                        Logger.Error(ex);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Restores interaction that the message-box constructor may have
                            // disabled.
                            this.IsHitTestVisible = true;
                            EnableLoginControl = true;
                            if (ex.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                ViewModel.ErrorMessageLogin = "USERNAME or PASSWORD is incorrect";
                            }
                            else if (ex.StatusCode == HttpStatusCode.InternalServerError)
                            {
                                ViewModel.ErrorMessageLogin = "An error has occurred. Please try again later";
                            }
                            else if (ex.StatusCode == HttpStatusCode.ServiceUnavailable ||
                                ex.StatusCode == HttpStatusCode.BadGateway ||
                                ex.StatusCode == HttpStatusCode.GatewayTimeout ||
                                (int)ex.StatusCode == 0)
                            {
                                ViewModel.ErrorMessageLogin = "Connection issue encountered. Please try again later";
                            }
                            else
                            {
                                ViewModel.ErrorMessageLogin = ex.Message;
                            }
                            ViewModel.ErrorVisibility = Visibility.Visible;
                            isLogin = false;
                        }));
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("Login failed");
                        Logger.Error(ex);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            this.IsHitTestVisible = true;
                            EnableLoginControl = true;
                            ViewModel.ErrorMessageLogin = "An error has occurred. Please try again later";
                            ViewModel.ErrorVisibility = Visibility.Visible;
                            isLogin = false;
                        }));
                    }
                });
            }
            else
            {
                // Reports the username first. Because this branch runs only when at least one
                // field is empty, one of the two prompts is always chosen. Focus moves to the
                // field that needs input.
                ViewModel.ErrorMessageLogin = string.IsNullOrEmpty(UserName) ? "Please enter Username" : (string.IsNullOrEmpty(Password) ? "Please enter Password" : string.Empty);
                if (string.IsNullOrEmpty(UserName))
                {
                    tbUsername.Focus();
                }
                else if (string.IsNullOrEmpty(Password))
                {
                    tbPassword.Focus();
                }

                ViewModel.ErrorVisibility = Visibility.Visible;
                isLogin = false;
            }
        }

        /// <summary>
        /// The guard keeps double clicks, or a click during a running login, from starting a second
        /// background sign-in.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (!isLogin)
            {
                isLogin = true;
                this.Login();
            }

        }

        private bool IsValidLogin
        {
            get
            {
                return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);
            }
        }

        /// <summary>
        /// Setter-only property. It marshals onto the UI thread, so the login task can call it, and
        /// Invoke blocks the caller until the change is applied. True stops the loading animation
        /// and unlocks the inputs. False retargets the loading storyboard to imgLoading, starts it
        /// and locks the inputs.
        /// </summary>
        private bool EnableLoginControl
        {
            set
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (value)
                    {
                        var storyBoard = FindResource("sbImageLoading") as Storyboard;
                        storyBoard.Stop();
                        btnLogin.IsHitTestVisible = true;
                        imgLoading.Visibility = Visibility.Collapsed;
                        tbUsername.IsHitTestVisible = true;
                        tbPassword.IsHitTestVisible = true;
                        grdLoading.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btnLogin.IsHitTestVisible = false;
                        imgLoading.Visibility = Visibility.Visible;
                        var storyBoard = FindResource("sbImageLoading") as Storyboard;
                        Storyboard.SetTarget(storyBoard, imgLoading);
                        storyBoard.Begin();
                        tbUsername.IsHitTestVisible = false;
                        tbPassword.IsHitTestVisible = false;
                        grdLoading.Visibility = Visibility.Visible;
                    }
                }));

            }
        }

        /// <summary>
        /// Fetches the publisher's desktop settings, decrypts them with the same key as the data
        /// URL and reads the JSON twice, as GameSetting and as LOBSettingModel. It sets the balance
        /// and point formats from the first currency entry whose name matches the account's mapping
        /// currency, ignoring case. It also applies the disable flags and rebuilds the jackpot
        /// lookup.
        /// </summary>
        private void GetGameSetting()
        {
            try
            {
                var result = gameDataService.GetGameSetting(SessionData.AccountModel.SessionOCode, Setting.Publisher + StaticData.Desktop);
                string key = string.Format("{0}:{1}", SessionData.AccountModel.Username.ToLower(), SessionData.AccountModel.SessionOCode);
                string gameSetting = Encoding.UTF8.GetString(extractor.EncryptionUtilities.Decrypt(key, SessionData.AccountModel.SessionHash, result));

                GameSetting gameSettingResult = JsonConvert.DeserializeObject<GameSetting>(gameSetting);
                LOBSettingModel lobSettingData = JsonConvert.DeserializeObject<LOBSettingModel>(gameSetting);
                if (gameSettingResult != null && gameSettingResult.CurrencyData != null && gameSettingResult.CurrencyData.Count > 0)
                {
                    CurrencyData currencyData = gameSettingResult.CurrencyData.FirstOrDefault(x => x.Currency.Equals(SessionData.AccountModel.MappingCurrency, StringComparison.OrdinalIgnoreCase));
                    if (currencyData != null)
                    {
                        SessionData.BalanceFormat = currencyData.BalanceFormat;
                        SessionData.PointFormat = currencyData.PointFormat;
                    }
                }

                if (lobSettingData != null)
                {
                    // A disabled flag blanks the URL, which later suppresses the
                    // authentication-status call in Login.
                    Setting.CustomAPIBaseURL = lobSettingData.DisableCustomAPIBaseURL ? string.Empty : Setting.CustomAPIBaseURL;
                    if (lobSettingData.DisableCustomDomainAndPort)
                    {
                        Setting.CustomDomain = string.Empty;
                        Setting.CustomPort = string.Empty;
                    }

                    SessionData.LOBSetting = lobSettingData;
                    // Inverts JackpotLink from jackpot key to game codes into game code to
                    // comma-joined keys. For example, {"J1":["g1","g2"],"J2":["g1"]} gives g1
                    // "J1,J2" and g2 "J1". It is rebuilt from scratch on every call.
                    SessionData.JackpotDictionary = new Dictionary<string, string>();
                    foreach (var kv in lobSettingData.JackpotLink)
                    {
                        kv.Value.ForEach(x =>
                        {
                            if (SessionData.JackpotDictionary.ContainsKey(x))
                            {
                                string addData = SessionData.JackpotDictionary[x];
                                addData = string.Format("{0},{1}", addData, kv.Key);
                                SessionData.JackpotDictionary[x] = addData;
                            }
                            else
                            {
                                SessionData.JackpotDictionary.Add(x, kv.Key);
                            }
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Debug("Get game setting failed");
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Splits the games into four buckets in a fixed order of checks: disabled, then "hot",
        /// then "new", then regular. A disabled game marked "hot" therefore lands in coming soon.
        /// Each bucket is sorted with GameInfo's default comparison and concatenated as hot, new,
        /// regular, coming soon. Here the Specials check is case-sensitive.
        /// </summary>
        private List<GameInfo> SortGameList(List<GameInfo> games)
        {
            List<GameInfo> sortedResult = new List<GameInfo>();
            List<GameInfo> comingSoonGames = new List<GameInfo>();

            List<GameInfo> regularGames = new List<GameInfo>();
            List<GameInfo> hotGames = new List<GameInfo>();
            List<GameInfo> newGames = new List<GameInfo>();

            for (int i = 0; i < games.Count; i++)
            {
                if (!games[i].Enable)
                {
                    comingSoonGames.Add(games[i]);
                    continue;
                }

                if (games[i].Specials.Contains("hot"))
                {
                    hotGames.Add(games[i]);
                    continue;
                }

                if (games[i].Specials.Contains("new"))
                {
                    newGames.Add(games[i]);
                    continue;
                }

                regularGames.Add(games[i]);
            }

            hotGames.Sort();
            newGames.Sort();
            regularGames.Sort();
            comingSoonGames.Sort();

            sortedResult.AddRange(hotGames);
            sortedResult.AddRange(newGames);
            sortedResult.AddRange(regularGames);
            sortedResult.AddRange(comingSoonGames);

            return sortedResult;
        }

        /// <summary>
        /// Fetches and sorts the game list and assigns each game its image, badges and favourite
        /// star. It groups the non-additional games into menu groups and stores the list in
        /// SessionData. It then publishes the menus and games on the UI thread and starts the image
        /// downloads. Any exception is logged, and the view model is then left unchanged.
        /// </summary>
        private void LoadGameData()
        {
            try
            {
                GameListModel gameList = gameDataService.GetListOfGames(SessionData.AccountModel);
                gameList.Game = SortGameList(gameList.Game);
                Dictionary<string, List<GameInfo>> games = new Dictionary<string, List<GameInfo>>();
                gameList.Game.ForEach(x =>
                {
                    if (x.textureLink.Count == 0)
                    {
                        // Games without textures get the shared images whose name matches their
                        // ImageKeyName, keyed by image name; two images with the same name make
                        // ToDictionary throw and abort the whole load.
                        var result = gameList.Image.Where(i => i.ImageName.Equals(x.ImageKeyName, StringComparison.OrdinalIgnoreCase)).ToDictionary(p => p.ImageName);

                        x.textureLink = result;
                        x.ImagePath = DefaultGameImage;
                        if (!x.DesktopGroup.Contains(StaticData.Live))
                        {
                            if (result != null && result.Count > 0)
                            {
                                // The cache file name is the URL-encoded image URL with "%"
                                // replaced by "_"; for example, "img/a.png" becomes "img%2fa.png"
                                // and then "img_2fa.png". The cached file is used when present,
                                // otherwise the remote URL. DownloadGameImages writes files under
                                // the same name.
                                if (File.Exists(string.Format(@"{0}\{1}", Setting.ImageCacheFolder, HttpUtility.UrlEncode(result.FirstOrDefault().Value.ImageUrl).Replace("%", "_"))))
                                {
                                    x.ImagePath = string.Format(@"{0}\{1}", Setting.ImageCacheFolder, HttpUtility.UrlEncode(result.FirstOrDefault().Value.ImageUrl).Replace("%", "_"));
                                }
                                else
                                {
                                    x.ImagePath = result.FirstOrDefault().Value.ImageUrl;
                                }
                            }

                        }
                        else
                        {
                            // Live games use a packaged image named after the code instead of a
                            // downloaded one.
                            x.ImagePath = string.Format(LiveGameImage, x.Code.ToLower());
                        }
                    }

                    // Badge checks use the lower-cased Specials, so "Hot" and "hot" both show the
                    // badge.
                    string specialWords = x.Specials.ToLower();
                    x.IsHot = specialWords.Contains("hot") ? Visibility.Visible : Visibility.Collapsed;
                    x.IsNew = specialWords.Contains("new") ? Visibility.Visible : Visibility.Collapsed;
                    x.IsComingSoon = !x.Enable ? Visibility.Visible : Visibility.Collapsed;
                    // Visible for games that are neither in the additional group nor live.
                    x.IsAdditional = !x.DesktopGroup.Equals(StaticData.AdditionalGameGroupName, StringComparison.OrdinalIgnoreCase) && !x.DesktopGroup.Contains(StaticData.Live) ? Visibility.Visible : Visibility.Collapsed;
                    // Matches the lower-cased code against the keys built by GetGameSetting.
                    x.IsJackpot = !SessionData.JackpotDictionary.ContainsKey(x.Code.ToLower()) ? Visibility.Collapsed : Visibility.Visible;

                    // Games in the additional group are kept in the list but add no menu groups.
                    if (!x.DesktopGroup.Equals(StaticData.AdditionalGameGroupName, StringComparison.OrdinalIgnoreCase))
                    {
                        GroupGames(games, x);
                    }

                    if (Setting.IsFavoriteMenuDisplay && !x.DesktopGroup.Contains(StaticData.Live))
                    {
                        // Favourites are stored per publisher and game code, and the stored value
                        // is the star icon path itself.
                        if (!string.IsNullOrEmpty(GetDataFromRegistry(StaticData.Favorite + Setting.Publisher + x.Code)))
                        {
                            x.StarIconSource = GetDataFromRegistry(StaticData.Favorite + Setting.Publisher + x.Code);
                        }
                        else
                        {
                            x.StarIconSource = StarEmptyIcon;
                        }
                    }
                });

                SessionData.ListOfGames = gameList;
                List<string> menus = games.Keys.ToList();
                menus.Sort();
                if (Setting.IsFavoriteMenuDisplay)
                {
                    menus.Insert(0, StaticData.MyFavoriteGame);
                }
                // Runs after the favourite entry is inserted, so favourites stay first and the
                // live group ends up last.
                ShiftLiveGameToBottom(menus);

                Dispatcher.Invoke(new Action(() =>
                {
                    // Menu labels are shown in upper case; the initial view is all games with no
                    // name filter.
                    ViewModel.Menus = menus.Select(x => x.ToUpper()).ToList();
                    ViewModel.Games = GetGamesByGroup(StaticData.AllGames, string.Empty);
                    DownloadGameImages();
                }));
            }
            catch (Exception ex)
            {
                Logger.Debug("Load game data failed");
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// On a background task, downloads in parallel every texture of every game that is not yet
        /// cached and whose key does not contain "disable". Each failed file is logged, and the
        /// others continue. When all games are done, the all-games list is rebuilt on the UI
        /// thread, which also resets the selected group.
        /// </summary>
        private void DownloadGameImages()
        {
            Task task = new Task(() =>
            {
                Parallel.ForEach(SessionData.ListOfGames.Game, x =>
                 {
                     foreach (var kv in x.textureLink)
                     {
                         if (!File.Exists(string.Format(@"{0}\{1}", Setting.ImageCacheFolder, HttpUtility.UrlEncode(kv.Value.ImageUrl).Replace("%", "_"))) && !kv.Key.Contains("disable"))
                         {
                             Downloader.Downloader downloader = new Downloader.Downloader();
                             using (WebClient client = new WebClient())
                             {
                                 string destFile = Path.Combine(Setting.ImageCacheFolder, HttpUtility.UrlEncode(kv.Value.ImageUrl).Replace("%", "_"));
                                 try
                                 {
                                     client.DownloadFile(new Uri(kv.Value.ImageUrl), destFile);
                                 }
                                 catch (Exception ex)
                                 {
                                     // A missing image keeps its default; the others still load.
                                     Logger.Error(ex);
                                 }
                             }
                         }
                     }
                 });

                Dispatcher.Invoke(new Action(() =>
                {
                    ViewModel.Games = GetGamesByGroup(StaticData.AllGames, string.Empty);
                }));

            });
            task.Start();
        }

        /// <summary>
        /// Fire-and-forget. Each additional game gets its own DownloadManager and cancellation
        /// source. A continuation logs a fault or cancellation and then disposes the manager,
        /// logging a failed dispose instead of throwing.
        /// </summary>
        private void DownloadAdditionalGames(IList<GameInfo> additionalGames)
        {
            Task.Factory.StartNew(() =>
            {
                Parallel.ForEach(additionalGames, x =>
                {
                    DownloadManager download = new DownloadManager(new CancellationTokenSource());
                    Task<GameProcess> task = download.ProcessGame(x, false);
                    var taskResult = task.ContinueWith(t =>
                    {
                        if (t.Exception != null || t.Status == TaskStatus.Canceled)
                        {
                            Logger.Debug(string.Format("Download additional game {0} failed", x.Code));
                            Logger.Error(t.Exception);
                        }
                        try
                        {
                            download.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug(string.Format("Dispose download manager failed", x.Code));
                            Logger.Error(ex);
                        }
                    });
                    // Task.Start throws on a task that has already started, so ProcessGame must
                    // return an unstarted task.
                    task.Start();
                });
            });
        }

        /// <summary>
        /// Sets SelectedGroup as a side effect. It keeps games whose DesktopGroup contains the
        /// group as a substring and whose name contains gameName, ignoring case; an empty gameName
        /// matches every name. Coming soon further keeps only disabled games. Favourites ignore the
        /// group filter and take full-star games from the whole list. Every returned game gets the
        /// view model's current image size.
        /// </summary>
        private GameListModel GetGamesByGroup(string group, string gameName)
        {
            ViewModel.SelectedGroup = group;
            var result = new GameListModel()
            {
                Game = SessionData.ListOfGames.Game.Where(x => x.DesktopGroup.Contains(group) && x.Name.ToUpper().Contains(gameName.ToUpper())).ToList(),
                Image = SessionData.ListOfGames.Image
            };

            if (group == StaticData.ComingSoon)
            {
                result.Game = result.Game.Where(x => !x.Enable).ToList();
            }

            if (group == StaticData.MyFavoriteGame)
            {
                result.Game = SessionData.ListOfGames.Game.Where(x => x.StarIconSource == StarFullIcon && x.Name.ToUpper().Contains(gameName.ToUpper())).ToList(); ;
            }

            result.Game.ForEach(x =>
            {
                x.GameImageHeight = ViewModel.GameImageHeight;
                x.GameImageWidth = ViewModel.GameImageWidth;
            });

            return result;
        }

        /// <summary>
        /// A game joins every comma-separated group it names, after trimming. For example, "Slots,
        /// Table" adds it to "Slots" and "Table", and empty parts such as those in "Slots,," are
        /// skipped.
        /// </summary>
        private void GroupGames(Dictionary<string, List<GameInfo>> games, GameInfo gi)
        {
            string[] groupNames = gi.DesktopGroup.Split(',');
            foreach (string groupName in groupNames)
            {
                string key = groupName.Trim();
                if (!string.IsNullOrEmpty(key))
                {
                    if (!games.ContainsKey(key))
                    {
                        games.Add(key, new List<GameInfo>());
                    }
                    games[key].Add(gi);
                }
            }
        }

        /// <summary>
        /// Moves only the first group whose name contains the live marker to the end. The break is
        /// required because changing the list invalidates the foreach enumerator, which would throw
        /// on the next step.
        /// </summary>
        private void ShiftLiveGameToBottom(List<string> gamesGroups)
        {
            foreach (string group in gamesGroups)
            {
                if (group.Contains(StaticData.Live))
                {
                    gamesGroups.Remove(group);
                    gamesGroups.Add(group);
                    break;
                }
            }
        }

        /// <summary>
        /// Sizes the window for SessionData.ScreenMode from the work-area rectangle returned by
        /// WinAPI. It hides the current mode's button and shows the other size buttons. Maximize
        /// fills the work area in Normal state; FullScreen uses the Maximized state. Both disable
        /// dragging, and ChangeSizeWindow enables it again for the fixed sizes.
        /// </summary>
        private void SetUpScreen()
        {
            WinAPI.RECT size = WinAPI.GetWindowClientArea();
            switch (SessionData.ScreenMode)
            {
                case ScreenMode.Maximize:
                    btnMaximize.Visibility = System.Windows.Visibility.Collapsed;
                    btnMaximizeRight.Visibility = System.Windows.Visibility.Collapsed;
                    lstButton.Where(d => d != btnMaximize && d != btnMaximizeRight).ToList().ForEach(d => d.Visibility = System.Windows.Visibility.Visible);
                    btnDragDrop.IsEnabled = false;
                    btnDragDrop.Opacity = 0.3;
                    this.WindowState = WindowState.Normal;
                    this.Height = size.Bottom - size.Top;
                    this.Width = size.Right - size.Left;
                    this.Top = size.Top;
                    this.Left = size.Left;
                    break;
                case ScreenMode.FullScreen:
                    btnFullScreen.Visibility = System.Windows.Visibility.Collapsed;
                    btnMaximizeRight.Visibility = System.Windows.Visibility.Collapsed;
                    lstButton.Where(d => d != btnFullScreen && d != btnMaximizeRight).ToList().ForEach(d => d.Visibility = System.Windows.Visibility.Visible);
                    btnDragDrop.IsEnabled = false;
                    btnDragDrop.Opacity = 0.3;
                    this.WindowState = WindowState.Maximized;
                    this.Top = 0;
                    this.Left = 0;
                    break;
                case ScreenMode.Medium:
                    btnMedium.Visibility = System.Windows.Visibility.Collapsed;
                    btnMaximizeRight.Visibility = System.Windows.Visibility.Collapsed;
                    lstButton.Where(d => d != btnMedium && d != btnMaximizeRight).ToList().ForEach(d => d.Visibility = System.Windows.Visibility.Visible);

                    int screenHeight = size.Bottom - size.Top;
                    int screenWidth = size.Right - size.Left;
                    // Medium uses 1024x768 only when the work area is strictly larger in both
                    // directions. For example, a 1280x720 area fails the height check and gets
                    // 750x550.
                    if (screenWidth > 1024 && screenHeight > 768)
                    {
                        ChangeSizeWindow(1024, 768);
                    }
                    else
                    {
                        ChangeSizeWindow(750, 550);
                    }
                    break;
                case ScreenMode.Small:
                    // Small hides Maximize instead of MaximizeRight, so MaximizeRight is shown in
                    // this mode.
                    btnMaximize.Visibility = System.Windows.Visibility.Collapsed;
                    btnSmall.Visibility = System.Windows.Visibility.Collapsed;
                    lstButton.Where(d => d != btnSmall && d != btnMaximize).ToList().ForEach(d => d.Visibility = System.Windows.Visibility.Visible);
                    ChangeSizeWindow(640, 480);
                    break;
            }

            ViewModel.WindowSize = new System.Windows.Size(0, 0);
        }

        /// <summary>
        /// Unless the user has just signed out, fetches announcements in the background and shows
        /// the first one's Content, treated as an image URL. A cached copy under the encoded name
        /// is shown at once. Otherwise it is downloaded, and the login grid is replaced only if the
        /// download succeeds. Failures leave the login grid in place and log only a fixed message.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!SessionData.IsSignOut)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var announcements = announcementService.GetAnnouncement(Setting.Publisher, GameSettingPlatformType.Desktop.ToString());
                        if (announcements != null && announcements.Count > 0)
                        {
                            var announcement = announcements.FirstOrDefault();
                            if (!string.IsNullOrEmpty(announcement.Content))
                            {
                                string filePath = string.Format(@"{0}\{1}", Setting.ImageCacheFolder, HttpUtility.UrlEncode(announcement.Content).Replace("%", "_"));
                                if (!File.Exists(filePath))
                                {
                                    using (WebClient client = new WebClient())
                                    {
                                        string destFile = Path.Combine(Setting.ImageCacheFolder, HttpUtility.UrlEncode(announcement.Content).Replace("%", "_"));
                                        client.DownloadFileCompleted += (object o, System.ComponentModel.AsyncCompletedEventArgs arg) =>
                                        {
                                            if (arg.Error != null)
                                            {
                                                return;
                                            }
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                ViewModel.ImageAnnouncementPath = filePath;
                                                grdAnnouncement.Visibility = Visibility.Visible;
                                                grdLogin.Visibility = Visibility.Collapsed;
                                            }));
                                        };
                                        client.DownloadFileAsync(new Uri(announcement.Content), destFile);
                                    }
                                }
                                else
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        ViewModel.ImageAnnouncementPath = filePath;
                                        grdAnnouncement.Visibility = Visibility.Visible;
                                        grdLogin.Visibility = Visibility.Collapsed;
                                    }));
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Logger.Error("Get announcement before login failed");
                    }
                });
            }
        }

        /// <summary>
        /// Enter anywhere in the window starts a login, behind the same isLogin guard as the
        /// button.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (!isLogin)
                {
                    isLogin = true;
                    Login();
                }
            }
        }

        /// <summary>
        /// Dismisses the announcement and returns to the login grid with the caret at the end of
        /// the username.
        /// </summary>
        private void btnDispose_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            grdAnnouncement.Visibility = Visibility.Collapsed;
            grdLogin.Visibility = Visibility.Visible;
            tbUsername.Focus();
            tbUsername.SelectionStart = tbUsername.Text.Length;
        }

        /// <summary>
        /// The hint shows only while the password box is empty.
        /// </summary>
        private void tbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tblPasswordHint.Visibility = Visibility.Visible;
            if (tbPassword.Password.Length > 0)
            {
                tblPasswordHint.Visibility = Visibility.Hidden;
            }
        }
    }
}
