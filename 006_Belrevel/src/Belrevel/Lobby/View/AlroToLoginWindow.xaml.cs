/*
 * Runs the lobby login window. On load it asks the app store whether a newer version is needed; if
 * so, a countdown box restarts the program through the launcher with the saved credentials, and if
 * not, any saved session login is replayed. The stored username and password come from the
 * registry. A login runs a cold Authenticate task whose continuation goes back to the UI thread
 * through the Dispatcher, then opens AlroToMainWindow or shows an error. The isLogin flag is the
 * shared guard that the login button, the Enter key and a passed-in message box set and clear, so
 * only one login runs at a time. The AlroTo symbol must be defined before the using directives,
 * and it makes the SetupNetworkUpdater call compile in.
 */
#define AlroTo
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Newtonsoft.Json;
using Belrevel.Common;
using Belrevel.Common.Native.Windows;
using Belrevel.Lobby.Core;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Helpers;
using Belrevel.Lobby.Manager;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.Properties;
using Belrevel.Lobby.Services;
using Belrevel.Lobby.View;
using Belrevel.Lobby.ViewModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.CodeDom.Compiler;
using Microsoft.Win32;

namespace Belrevel.Lobby.View
{
    /// <summary>
    /// Interaction logic for AlroToLoginWindow.xaml
    /// </summary>
    public partial class AlroToLoginWindow : Window, ILoginView
    {
        /// <summary>
        /// The five screen-mode buttons; SetUpScreen hides the button for the current mode and
        /// shows the rest.
        /// </summary>
        List<Button> lstButton;
        /// <summary>
        /// Mouse position inside btnDragDrop at left-button press, used by MoveWindow as the origin
        /// for the drag threshold.
        /// </summary>
        Point startPoint;
        private UpdateNetworkManager updateNetworkManager;
        /// <summary>
        /// Message box handed to the second constructor; OnClosed closes it if it is still visible.
        /// </summary>
        private LobbyMessageBox messageBox;
        /// <summary>
        /// Guard that blocks a second login while one is pending or while a passed-in message box
        /// is open; every failure path resets it to false.
        /// </summary>
        private bool isLogin = false;

        public AlroToLoginWindow()
        {
            Logger.Debug("Init");
            // Named controls exist only after InitializeComponent, so lstButton and LoadLoginData
            // must come after it.
            InitializeComponent();
            Logger.Debug("Init1");
            lstButton = new List<Button>() { btnMaximize, btnFullScreen, btnSmall, btnMedium, btnMaximizeRight };
            // SystemEvents is static and keeps its handlers alive, so OnClosed removes this
            // subscription again.
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            this.Loaded += AlroToLoginWindow_Loaded;
            LoadLoginData();
            Focus();
            SetupNetworkUpdater();   
            Title = Setting.Publisher;
        }

        private void AlroToLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // CheckUpdate shows a modal box when an update is needed and returns only after that
            // box closes, so auto-login runs only when no restart through the launcher was
            // started.
            if(!CheckUpdate())
            {
                AutoLogin();
            }
        }

        public void AutoLogin()
        {
            // The credentials are written both to the controls and to the ViewModel. The login
            // then goes through the Click event, so it still passes btnLogin_Click's isLogin
            // guard, which blocks it while a passed-in message box is open.
            if (SessionData.LoginData != null)
            {
                ViewModel.Username = tbUsername.Text = SessionData.LoginData.UserName;
                ViewModel.Password = tbPassword.Password = SessionData.LoginData.Password;
                btnLogin.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private bool CheckUpdate()
        {
            // Captured by the CountDownFinish handler, which can run while ShowDialog below is
            // still blocking. It becomes true only if the launcher process was started before the
            // dialog returned.
            bool result = false;
            var apsFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Setting.AppsFilePath);
            if(File.Exists(apsFilePath))
            {
                var apsContent = File.ReadAllText(apsFilePath, Encoding.UTF8);
                // The apps file is a flat JSON object of string keys to string values. The value
                // under ApplicationKey is passed to NeedToUpdate as this application's current
                // entry.
                var apsDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(apsContent);
                if(apsDict.ContainsKey(Setting.ApplicationKey))
                {
                    var store = new AppStore(Setting.BaseUrl);
                    var needToUpdate = store.NeedToUpdate(Setting.ApplicationKey, apsDict[Setting.ApplicationKey]);
                    if(needToUpdate)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // A new local box, separate from the messageBox field, so OnClosed
                            // does not close this one.
                            var messageBox = new LobbyMessageBox(true);
                            messageBox.IsKeepShowing = true;
                            messageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            // OK only closes the box, leaving result false, so the Loaded handler
                            // goes on to AutoLogin.
                            messageBox.OKClick += (object o, RoutedEventArgs arg) =>
                            {
                                try
                                {
                                    messageBox.Close();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Debug("Failed to close popup");
                                    Logger.Error(ex);
                                }
                            };
                            messageBox.CountDownFinish += (object o, RoutedEventArgs arg) =>
                            {
                                try
                                {
                                    // The mutex is released before the launcher starts, presumably
                                    // so a new instance can acquire it; the finally block then
                                    // shuts this instance down whether or not the start succeeded.
                                    App.CleanMutex();
                                    var strPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                                    var launcherFilePath = Path.Combine(strPath, Setting.LauncherApplication);
                                    var userName = string.Empty;
                                    var password = string.Empty;
                                    var arguments = string.Empty;
                                    if (SessionData.LoginData != null)
                                    {
                                        userName = SessionData.LoginData.UserName;
                                        password = SessionData.LoginData.Password;
                                        // Each credential is quoted separately so the launcher
                                        // receives exactly two arguments, even when they contain
                                        // spaces or quotes.
                                        arguments = $" {QuoteArgument(userName)} {QuoteArgument(password)}";
                                    }
                                    Logger.Error("Launcher path " + launcherFilePath);
                                    // The launcher is started by its configured name, with the
                                    // working directory set to the entry assembly's folder.
                                    var processStartInfo = new ProcessStartInfo(Setting.LauncherApplication, arguments)
                                    {
                                        WorkingDirectory = strPath,
                                    };

                                    Process.Start(processStartInfo);
                                    result = true;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Debug("Failed to open launcher to update application");
                                    Logger.Error(ex);
                                }
                                finally
                                {
                                    Application.Current.Shutdown();
                                }
                            };
                            messageBox.ShowDialog();
                        }));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Quotes a value as one Windows command-line argument. Backslashes before a quote are
        /// doubled and the quote is escaped: x\"y becomes x\\\"y. Trailing backslashes are doubled
        /// so they do not escape the closing quote: C:\dir\ becomes "C:\dir\\". A null value
        /// becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// The call in the constructor is compiled in because this file defines AlroTo. Without a
        /// listed symbol, updateNetworkManager stays null, and Login checks for that.
        /// </summary>
        [Conditional("AlroTo")]
        [Conditional("TorlaVio")]
        [Conditional("TORDETIX")]
        [Conditional("JalriTo")]
        [Conditional("LANTATRA")]
        [Conditional("Garrivik")]
        [Conditional("VelneVel")]
        [Conditional("CalmeMex")]
        private void SetupNetworkUpdater()
        {
            // Started at construction and disposed only after a successful login, in Login's
            // continuation.
            updateNetworkManager = new UpdateNetworkManager();
            updateNetworkManager.OnFailure += UpdateNetworkManager_OnFailure;
            updateNetworkManager.Start();
        }

        private void UpdateNetworkManager_OnFailure(string obj)
        {
            Logger.Debug($"{nameof(UpdateNetworkManager_OnFailure)} + {obj}");
        }

        /// <summary>
        /// Chains to the default constructor first, so setup and loading of saved data are already
        /// done. With an open box, isLogin starts true, which blocks the button, Enter and
        /// auto-login until the box is closed or OK is clicked.
        /// </summary>
        public AlroToLoginWindow(LobbyMessageBox mesagebox) : this()
        {
            Console.WriteLine("Init with messagebox");
            if (mesagebox != null && !mesagebox.IsClosed)
            {
                isLogin = true;
                messageBox = mesagebox;
                mesagebox.CloseWindow += (object o, RoutedEventArgs arg) =>
                {
                    isLogin = false;
                };
                mesagebox.OKClick += (object o, RoutedEventArgs arg) =>
                {
                    isLogin = false;
                    // After OK the window is brought back to the front and focused so the user can
                    // type at once.
                    Activate();
                    this.Focus();
                };
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            if (messageBox != null && messageBox.IsVisible)
            {
                messageBox.Close();
            }
            // Closing the message box before the base call ensures a passed-in box does not
            // outlive this window.
            base.OnClosed(e);
         }
    
        /// <summary>
        /// Resolves LobbyViewModel from the service locator on first use and stores it as
        /// DataContext. If DataContext already holds another type, the as cast yields null.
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

        private void LoadLoginData()
        {
            // Registry keys are the preference key followed by Setting.Publisher, so each
            // publisher keeps its own saved login.
            this.ViewModel.Username = RegistryHelper.GetDataFromRegistry(StaticData.UserNamePreferenceKey + Setting.Publisher);
            // The password is also pushed into tbPassword directly, because the password box is
            // filled by code here rather than from the ViewModel.
            this.ViewModel.Password = tbPassword.Password = RegistryHelper.GetDataFromRegistry(StaticData.PasswordPreferenceKey + Setting.Publisher);
            // A stored non-empty password is taken to mean "remember password" was on, so the tick
            // and the flag are restored together.
            if (!string.IsNullOrEmpty(this.ViewModel.Password))
            {
                chkRememberTick.Visibility = Visibility.Visible;
                this.ViewModel.IsRememberPassword = true;
            }
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Re-applies the current screen mode, for example when the work area changes after the
            // user edits system settings.
            SetUpScreen();
        }

        private void chkRemember_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The tick's visibility is the checkbox state; the ViewModel flag is derived from it
            // after each toggle.
            chkRememberTick.Visibility = chkRememberTick.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            this.ViewModel.IsRememberPassword = chkRememberTick.Visibility == Visibility.Visible;
        }

        private void ThicknessAnimation_Completed(object sender, EventArgs e)
        {
            // The top menu slides away after its animation only if the pointer is not over the
            // flyout; otherwise it stays open.
            if (!flyout.IsMouseOver)
            {
                var sbHideTopMenu = flyout.FindName("sbHideTopMenu") as Storyboard;
                if (sbHideTopMenu != null)
                {
                    sbHideTopMenu.Begin();
                }
            }
        }

        /// <summary>
        /// Used by the fixed-size modes. It restores Normal state so the size takes effect,
        /// re-enables the drag button that Maximize and FullScreen disable, and centers the window
        /// on the primary screen. For example, 1024x768 on a 1920x1080 screen gives Left 448 and
        /// Top 156.
        /// </summary>
        private void ChangeSizeWindow(double width, double height)
        {
            btnDragDrop.IsEnabled = true;
            btnDragDrop.Opacity = 1;
            WindowState = WindowState.Normal;
            Height = height;
            Width = width;
            Left = (SystemParameters.PrimaryScreenWidth / 2) - (this.Width / 2);
            Top = (SystemParameters.PrimaryScreenHeight / 2) - (this.Height / 2);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Quitting needs confirmation: only YesClick closes the window. The modal box is owned
            // by this window.
            var messageBox = new LobbyMessageBox(true, "CONFIRM QUIT?");
            messageBox.YesClick += (object o, RoutedEventArgs arg) =>
            {
                Close();
            };
            messageBox.Owner = this;
            messageBox.ShowDialog();
        }

        private void btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            // Each mode button writes the shared SessionData.ScreenMode that SetUpScreen reads, so
            // the choice outlives this window.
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

        private void btnDragDrop_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MoveWindow(btnDragDrop, e);
        }

        void btnDragDrop_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pairs with MoveWindow: a move counts as a drag only once it leaves this point by
            // more than the system drag distance.
            startPoint = e.GetPosition(btnDragDrop);
        }

        void MoveWindow(Button btn, MouseEventArgs e)
        {
            Point pos = e.GetPosition(btn);
            // Requires the button still to hold mouse capture from the press, so moves after
            // release or outside a press are ignored.
            if (e.LeftButton == MouseButtonState.Pressed && btn.IsMouseCaptured)
            {
                if (Math.Abs(pos.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(pos.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Capture is released first so the window can take the mouse for DragMove,
                    // which blocks until the button is released.
                    btn.ReleaseMouseCapture();
                    DragMove();
                }
            }
        }

        private void Login()
        {
            this.ViewModel.ClearErrorMessage();
            // Without the AlroTo-style symbols the updater is never created, hence the null check.
            if (updateNetworkManager != null)
            {
                updateNetworkManager.SendBroadcast();
            }
            // The ViewModel's own validity check decides this, not the private IsValidLogin of
            // this window.
            if (this.ViewModel.IsValidLogin)
            {
                EnableLoginControl = false;
                // Authenticate returns a task that has not started. The continuation is attached
                // first and then task.Start runs it, so no result can be missed.
                var task = this.ViewModel.Authenticate();
                var continueTask = task.ContinueWith(t=> 
                {
                    // The result's Key tells success; its Value is the message shown on failure. A
                    // faulted task gets a generic message instead.
                    if (!t.IsFaulted)
                    {
                        var result = t.Result;
                        if (result.Key)
                        {
                            // The continuation runs off the UI thread, so all window work is
                            // marshaled through the Dispatcher.
                            this.Dispatcher.Invoke(() =>
                            {
                                this.ViewModel.Username = this.ViewModel.Username.ToUpper();

                                if (updateNetworkManager != null)
                                {
                                    // The failure handler is removed before Dispose so a late
                                    // failure event does not reach this window.
                                    updateNetworkManager.OnFailure -= UpdateNetworkManager_OnFailure;
                                    updateNetworkManager.Dispose();
                                }
                                // Initiate the main window.
                                var mainWindow = new AlroToMainWindow();
                                // The main window is shown before this one closes, so the
                                // application never passes through a moment with no open window.
                                mainWindow.Show();

                                SessionData.SetCurrentLoginView(null);

                                this.Close();
                            });
                        }
                        else
                        {
                            ShowError(result.Value);
                        }
                    }
                    else
                    {
                        if(t.Exception != null)
                        {
                            Logger.Debug("Authenticate failed"); 
                            Logger.Error(t.Exception);
                        }
                        ShowError("An error has occurred. Please try again later");
                    }
                });
                task.Start();
            }
            else
            {
                // Username is checked before password, and focus goes to the first empty field.
                // The loading state was never entered on this path, so only isLogin is reset.
                this.ViewModel.ErrorMessageLogin = string.IsNullOrEmpty(this.ViewModel.Username) ? "Please enter Username" :
                                          string.IsNullOrEmpty(this.ViewModel.Password) ? "Please enter Password" : string.Empty;

                if (string.IsNullOrEmpty(this.ViewModel.Username)) { tbUsername.Focus(); }
                else
                    if (string.IsNullOrEmpty(this.ViewModel.Password)) { tbPassword.Focus(); }

                this.ViewModel.ErrorVisibility = Visibility.Visible;
                isLogin = false;
            }
        }

        /// <summary>
        /// Shared failure path for both a rejected login and a faulted task. It re-enables the
        /// controls and resets isLogin so the user can retry.
        /// </summary>
        private void ShowError(string message)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.IsHitTestVisible = true;
                EnableLoginControl = true;

                this.ViewModel.ErrorMessageLogin = message;
                this.ViewModel.ErrorVisibility = Visibility.Visible;
                isLogin = false;
            });
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // A click while a login is pending, or while a passed-in message box is open, is
            // ignored.
            if (!isLogin)
            {
                // Clears logical focus inside the button's focus scope. The current text is then
                // copied from the controls, because the ViewModel may hold stale values.
                FocusManager.SetFocusedElement(btnLogin, null);
                isLogin = true;
                this.ViewModel.Username = tbUsername.Text;
                this.ViewModel.Password = tbPassword.Password;
                Login();
            }
        }

        private bool IsValidLogin
        {
            // True only when both the ViewModel username and password are non-empty.
            get { return !string.IsNullOrEmpty(this.ViewModel.Username) && !string.IsNullOrEmpty(this.ViewModel.Password); }
        }

        /// <summary>
        /// Setter-only switch between idle and loading. False blocks input to the button and fields
        /// and starts the sbImageLoading spinner over grdLoading; true stops it and restores input.
        /// It can be set from any thread because it dispatches.
        /// </summary>
        private bool EnableLoginControl
        {
            set
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (value == true)
                    {
                        var sb = this.FindResource("sbImageLoading") as Storyboard;
                        sb.Stop();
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
                        var sb = this.FindResource("sbImageLoading") as Storyboard;
                        // The storyboard resource is pointed at imgLoading each time before Begin.
                        Storyboard.SetTarget(sb, imgLoading);
                        sb.Begin();
                        tbUsername.IsHitTestVisible = false;
                        tbPassword.IsHitTestVisible = false;
                        grdLoading.Visibility = Visibility.Visible;
                    }
                });
            }
        }

        private void SetUpScreen()
        {
            // Full-screen mode is turned off first so every case starts from a windowed state;
            // only the FullScreen case turns it back on.
            var rect = WinAPI.GetWindowClientArea();
            WindowStateManager.DisableFullScreenMode();

            switch (SessionData.ScreenMode)
            {
                case ScreenMode.Maximize:
                    btnMaximize.Visibility = Visibility.Collapsed;
                    btnMaximizeRight.Visibility = Visibility.Collapsed;
                    // In each case the current mode's button and btnMaximizeRight are hidden and
                    // the other buttons in lstButton are shown.
                    lstButton.Where(d =>d != btnMaximize && d != btnMaximizeRight).ToList().ForEach(d =>
                    {
                        d.Visibility = Visibility.Visible;
                    });

                    btnDragDrop.IsEnabled = false;
                    btnDragDrop.Opacity = 0.3;
                    WindowState = System.Windows.WindowState.Normal;
                    // Maximize fills the rectangle from GetWindowClientArea in Normal state, with
                    // dragging disabled. For example, Left 0, Top 0, Right 1920 and Bottom 1040
                    // give a 1920x1040 window at 0,0.
                    Height = rect.Bottom - rect.Top;
                    Width = rect.Right - rect.Left;
                    Top = rect.Top;
                    Left = rect.Left;

                    break;
                case ScreenMode.FullScreen:
                    btnFullScreen.Visibility = Visibility.Collapsed;
                    btnMaximizeRight.Visibility = Visibility.Collapsed;
                    lstButton.Where(d => d != btnFullScreen && d != btnMaximizeRight).ToList().ForEach(d =>
                    {
                        d.Visibility = Visibility.Visible;
                    });

                    btnDragDrop.IsEnabled = false;
                    btnDragDrop.Opacity = 0.3;

                    WindowState = System.Windows.WindowState.Maximized;
                    Top = 0;
                    Left = 0;
                    WindowStateManager.EnableFullScreenMode();
                    break;
                case ScreenMode.Medium:
                    btnMedium.Visibility = Visibility.Collapsed;
                    btnMaximizeRight.Visibility = Visibility.Collapsed;
                    lstButton.Where(d => d != btnMedium && d != btnMaximizeRight).ToList().ForEach(d =>
                    {
                        d.Visibility = Visibility.Visible;
                    });

                    var height = rect.Bottom - rect.Top;
                    var width = rect.Right - rect.Left;

                    // Medium resizes only when the rectangle is at least 1024x768. On a 1366x728
                    // area the window keeps its size, but the buttons still switch to Medium.
                    if (width >= 1024 && height >= 768)
                    {
                        ChangeSizeWindow(1024, 768);
                    }
                    break;
                case ScreenMode.Small:
                    // Small hides btnMaximize instead of btnMaximizeRight, so btnMaximizeRight is
                    // visible only in this mode.
                    btnMaximize.Visibility = Visibility.Collapsed;
                    btnSmall.Visibility = Visibility.Collapsed;

                    lstButton.Where(d => d != btnSmall && d != btnMaximize).ToList().ForEach(d =>
                    {
                        d.Visibility = Visibility.Visible;
                    });


                    ChangeSizeWindow(640, 480);
                    break;
                default:
                    break;
            }

            // The size set above reaches ActualWidth and ActualHeight only after a layout pass.
            UpdateLayout();
            // The ViewModel receives the laid-out size, not the requested one.
            this.ViewModel.WindowSize = new Size(this.ActualWidth, this.ActualHeight);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // After a sign-out no announcement is fetched, and the login form shows directly.
            if (!SessionData.IsSignOut)
            {
                this.ViewModel.GetAnnouncement((filePath) =>
                {
                    // The callback may arrive on another thread, so grid changes are marshaled.
                    // The announcement replaces the login form only when a path was given and the
                    // file exists.
                    this.Dispatcher.Invoke(() =>
                    {
                        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                        {
                            this.ViewModel.ImageAnnouncementPath = filePath;
                            grdAnnouncement.Visibility = Visibility.Visible;
                            grdLogin.Visibility = Visibility.Collapsed;
                        }
                    });
                });
            }

            SetUpScreen();
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:                   
                    break;

                // Enter follows the same guarded path as btnLogin_Click. The preview event catches
                // it even while a text field has focus.
                case Key.Return:
                    if (!isLogin)
                    {
                        isLogin = true;
                        this.ViewModel.Username = tbUsername.Text;
                        this.ViewModel.Password = tbPassword.Password;
                        Login();
                    }
                    break;
            }
        }

        private void btnDispose_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dismissing the announcement brings back the login form and places the caret at the
            // end of the username.
            grdAnnouncement.Visibility = Visibility.Collapsed;
            grdLogin.Visibility = Visibility.Visible;
            tbUsername.Focus();
            tbUsername.SelectionStart = tbUsername.Text.Length;
        }

        private void tbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The hint shows only while the password is empty; Hidden keeps its layout space.
            tblPasswordHint.Visibility = Visibility.Visible;
            if (tbPassword.Password.Length > 0)
                tblPasswordHint.Visibility = Visibility.Hidden;
        }

        private void btnLogin_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
    }
}
