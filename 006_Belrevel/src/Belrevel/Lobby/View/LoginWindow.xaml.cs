/*
 * Drives the lobby sign-in window: it restores saved credentials from the registry, validates and
 * submits them through the shared LobbyViewModel, and on success opens LobbyMainWindow and closes
 * itself. The isLogin flag is the guard shared by the button, the Return key and an optional
 * message box, so only one login attempt runs at a time. A task-based login flow ends either in a
 * lobby switch or in ShowError, which clears the flag. Screen-mode buttons write
 * SessionData.ScreenMode and then call SetUpScreen, which resizes the window and pushes its size
 * to the view model. System preference changes, the Loaded event and the mode buttons each call
 * SetUpScreen.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using Microsoft.Win32;
using NLog;
using Belrevel.Common.Native.Windows;
using Belrevel.Lobby.Core;
using Belrevel.Lobby.Helpers;
using Belrevel.Lobby.Manager;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.ViewModel;
using CommonServiceLocator;
using Uri = System.Uri;


namespace Belrevel.Lobby.View
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window, ILoginView
    {
        /// <summary>
        /// Holds every title-bar size button so that SetUpScreen can show all of them except the
        /// one for the current mode.
        /// </summary>
        private List<Button> lstButton;
        /// <summary>
        /// Mouse position over btnDragDrop at left-button press; MoveWindow measures drag distance
        /// from it.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Stays null unless SetupNetworkUpdater is compiled in, which is why every use is
        /// null-checked.
        /// </summary>
        private UpdateNetworkManager updateNetworkManager;
        private LobbyMessageBox messageBox;
        /// <summary>
        /// True while a login attempt is in progress or a blocking message box is open; input
        /// handlers skip Login while it is set.
        /// </summary>
        private bool isLogin;
        public LoginWindow()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the named button fields are null until the
            // XAML is loaded.
            this.lstButton = new List<Button>()
            {
                btnDragDrop,
                btnMinimize,
                btnSmall,
                btnMedium,
                btnMaximize,
                btnFullScreen
            };
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            // Reading ViewModel here is what first assigns DataContext, so later bindings and
            // handlers share that same view model.
            LoadLoginData();
            Focus();
            SetupNetworkUpdater();
            OverrideDynamicResource();
            // When the resize box is shown, the separate exit grid is hidden.
            vbResize.Visibility = Setting.VBResizeVisibility;
            if (vbResize.Visibility == Visibility.Visible)
            {
                this.grdExit.Visibility = Visibility.Collapsed;

            }

            this.Title = Setting.Publisher;
        }
        public void OverrideDynamicResource()
        {
            try
            {
                if (!string.IsNullOrEmpty(Setting.DynamicResourcePath))
                {
                    // The path may be relative or absolute; a path that cannot be loaded throws
                    // and is caught below, leaving the window's own resources in place.
                    var resourceDictionary = new ResourceDictionary { Source = new Uri(Setting.DynamicResourcePath, UriKind.RelativeOrAbsolute) };
                    if (resourceDictionary != null)
                    {
                        // Replaces same-named entries instead of adding twice, because
                        // ResourceDictionary.Add throws on a duplicate key.
                        foreach (var key in resourceDictionary.Keys)
                        {
                            if (this.Resources.Contains(key))
                            {
                                this.Resources.Remove(key);
                            }

                            this.Resources.Add(key, resourceDictionary[key]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Calls to this method are compiled only when at least one of these symbols is defined;
        /// otherwise the constructor skips it and updateNetworkManager stays null.
        /// </summary>
        [Conditional("AlroTo"), Conditional("TorlaVio"), Conditional("TORDETIX"),Conditional("LANTATRA"), Conditional("Garrivik"),Conditional("VelneVel")]
        private void SetupNetworkUpdater()
        {
            updateNetworkManager = new UpdateNetworkManager();
            updateNetworkManager.OnFailure += UpdateNetworkManager_OnFailure;
            updateNetworkManager.Start();
        }
        private void UpdateNetworkManager_OnFailure(string obj)
        {
            Logger.Debug("UpdateNetworkManager_OnFailure + " + obj);
        }

        /// <summary>
        /// Runs the default constructor first, then blocks login while the given message box is
        /// open; closing it or pressing OK clears the flag.
        /// </summary>
        public LoginWindow(LobbyMessageBox mesagebox): this()
        {
            Console.WriteLine("Init with messagebox");
            // A null or already closed box leaves isLogin false, so login is available at once.
            if (mesagebox != null && !mesagebox.IsClosed)
            {
                this.isLogin = true;
                messageBox = mesagebox;
                mesagebox.CloseWindow += (o, arg) =>
                {
                    this.isLogin = false;
                };

                mesagebox.OKClick += (o, arg) =>
                {
                    this.isLogin = false;
                    Activate();
                    Focus();
                };
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // SystemEvents is static and would keep this window reachable through the handler, so
            // the subscription is removed when the window closes.
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            // A message box still on screen is closed together with this window.
            if (messageBox != null && messageBox.IsVisible)
            {
                messageBox.Close();
            }
            base.OnClosed(e);
            GC.Collect();
        }

        public LobbyViewModel ViewModel
        {
            get
            {
                // Resolved lazily from the service locator on first read; if DataContext already
                // holds a different type, the cast returns null.
                if (this.DataContext == null)
                {
                    this.DataContext = CommonServiceLocator.ServiceLocator.Current.GetInstance<LobbyViewModel>();
                }
                return this.DataContext as LobbyViewModel;
            }
        }

        private void LoadLoginData()
        {
            // Registry keys carry the publisher as a suffix, so each publisher keeps its own saved
            // username and password.
            ViewModel.Username = RegistryHelper.GetDataFromRegistry(StaticData.UserNamePreferenceKey + Setting.Publisher);
            ViewModel.Password = tbPassword.Password = RegistryHelper.GetDataFromRegistry(StaticData.PasswordPreferenceKey + Setting.Publisher);
            // A stored password implies "remember password" was on, so the tick and the flag are
            // restored together.
            if (!string.IsNullOrEmpty(ViewModel.Password))
            {
                chkRememberTick.Visibility = Visibility.Visible;
                ViewModel.IsRememberPassword = true;
            }
        }


        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            this.SetUpScreen();
        }

        private void chkRemember_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The tick's visibility is the single source of the remember setting: each click flips
            // it, and the flag is copied from it.
            chkRememberTick.Visibility = chkRememberTick.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            ViewModel.IsRememberPassword = chkRememberTick.Visibility == Visibility.Visible;
            
        }
        private void ThicknessAnimation_Completed(object sender, EventArgs e)
        {
            // Hides the top menu once its animation ends, unless the pointer is still over the
            // flyout; a missing storyboard makes this a no-op.
            if (this.flyout.IsMouseOver == false)
            {
                (this.flyout.FindName("sbHideTopMenu") as Storyboard)?.Begin();
            }
        }


        #region FullScreen,Minimize,Resize,Close

        /// <summary>
        /// Restores a normal, draggable window and centres it on the primary screen. Example:
        /// 640x480 on a 1920x1080 screen gives Left 960-320=640 and Top 540-240=300.
        /// </summary>
        private void ChangeSizeWindow(double width, double height)
        {
            this.btnDragDrop.IsEnabled = true;
            this.btnDragDrop.Opacity = 1;
            this.WindowState = WindowState.Normal;
            this.Height = height;
            this.Width = width;
            this.Left = SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
            this.Top = SystemParameters.PrimaryScreenHeight / 2 - this.Height / 2;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing happens only from the confirmation's Yes handler; dismissing the box leaves
            // the window open.
            LobbyMessageBox lobbyMessageBox = new LobbyMessageBox(true, "CONFIRM QUIT?");
            lobbyMessageBox.YesClick += (o, arg) =>
            {
                this.Close();
            };
            lobbyMessageBox.Owner = this;
            lobbyMessageBox.ShowDialog();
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
            this.WindowState = WindowState.Minimized;
        }

        private void btnDragDrop_PreviewMouseMove(object sender, MouseEventArgs e)
        {

            MoveWindow(btnDragDrop, e);

        }
        private void btnDragDrop_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(btnDragDrop);
        }
        private void MoveWindow(Button btn, MouseEventArgs e)
        {
            Point point = e.GetPosition(btn);
            // Acts only during a left-button drag that the button has captured. With a threshold
            // of 4, a move from X 10 to 15 starts the drag, while 10 to 13 does not.
            if (e.LeftButton == MouseButtonState.Pressed && btn.IsMouseCaptured)
            {
                if (Math.Abs(point.X - this.startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(point.Y - this.startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // The button gives up mouse capture before DragMove, so the window's move loop
                    // can take the mouse.
                    btn.ReleaseMouseCapture();
                    this.DragMove();
                }
            }
        }

        #endregion


        private void Login()
        {
            ViewModel.ClearErrorMessage();
            // Sends a broadcast before validation, so it is sent on every attempt, valid or not;
            // it is skipped when no updater exists.
            updateNetworkManager?.SendBroadcast();
            if (ViewModel.IsValidLogin)
            {
                // Locks the inputs and starts the spinner before the request; ShowError undoes
                // this on failure.
                this.EnableLoginControl = false;
                Task<KeyValuePair<bool, string>> task = ViewModel.Authenticate();
                // The continuation runs off the UI thread, so every UI change below goes through
                // the Dispatcher.
                task.ContinueWith((t) =>
                {
                    if (!t.IsFaulted)
                    {
                        var result = t.Result;
                        if (result.Key)
                        {
                            // On success the username is uppercased, the updater is detached and
                            // disposed, and the current size is saved for the lobby. The lobby
                            // window opens before this one closes.
                            Dispatcher.Invoke(
                                new Action(() =>
                                    {
                                        this.ViewModel.Username = this.ViewModel.Username.ToUpper();
                                        if (updateNetworkManager != null)
                                        {
                                            updateNetworkManager.OnFailure -= UpdateNetworkManager_OnFailure;
                                            updateNetworkManager.Dispose();
                                        }
                                        SessionData.LobbyWindowSize = new System.Drawing.Size((int)this.ActualWidth, (int)this.ActualHeight);
                                        var window = new LobbyMainWindow();
                                        window.Show();
                                        SessionData.SetCurrentLoginView(null);
                                        this.Close();
                                    }
                                )
                            );
                        }
                        else
                        {
                            this.ShowError(result.Value);
                        }
                    }
                    else
                    {
                        if (t.Exception != null)
                        {
                            Logger.Debug("Authenticate failed");
                            Logger.Error(t.Exception);
                            this.ShowError("An error has occurred. Please try again later");
                        }
                    }
                });
                // Task.Start throws if the task has already started, so Authenticate must return a
                // task that is not yet running.
                task.Start();
            }
            else
            {
                // Picks the first missing field. An empty username gives "Please enter Username";
                // a filled username with an empty password gives the password prompt; with both
                // filled the message is empty.
                this.ViewModel.ErrorMessageLogin =
                    (String.IsNullOrEmpty(ViewModel.Username) ? "Please enter Username" :
                       (String.IsNullOrEmpty(ViewModel.Password) ? "Please enter Password" : string.Empty));
                if (String.IsNullOrEmpty(ViewModel.Username))
                {
                    tbUsername.Focus();
                }
                else if (String.IsNullOrEmpty(ViewModel.Password))
                {
                    tbPassword.Focus();
                }
                this.ViewModel.ErrorVisibility = Visibility.Visible;
                // Clears the guard so the user can retry right away.
                this.isLogin = false;
            }
        }

        private void ShowError(string message)
        {
            // Safe to call from the authentication continuation: it marshals to the UI thread,
            // restores input and shows the message. It also clears isLogin, which ends the
            // attempt.
            Dispatcher.Invoke(
                new Action(()=>
                {
                    this.IsHitTestVisible = true;
                    EnableLoginControl = true;
                    ViewModel.ErrorMessageLogin = message;
                    ViewModel.ErrorVisibility = Visibility.Visible;
                    this.isLogin = false;
                }));
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (!this.isLogin)
            {
                // Clears logical focus from the login button's focus scope before reading the
                // fields.
                FocusManager.SetFocusedElement(this.btnLogin, null);
                this.isLogin = true;
                // PasswordBox.Password is not a dependency property and cannot be bound, so both
                // values are copied into the view model by hand.
                ViewModel.Username = tbUsername.Text;
                ViewModel.Password = tbPassword.Password;
                Login();
            }
        }

        /// <summary>
        /// True only when both the username and the password in the view model are non-empty.
        /// </summary>
        private bool IsValidLogin
        {
            get
            {
                return !String.IsNullOrEmpty(this.ViewModel.Username) && !String.IsNullOrEmpty(this.ViewModel.Password);
            }
        }

        /// <summary>
        /// Set-only switch: false locks the login button and text boxes and starts the spinner,
        /// true reverses it. It marshals through the Dispatcher, so any thread can set it.
        /// </summary>
        private bool EnableLoginControl
        {
            set
            {
                Dispatcher.Invoke(
                  new Action(() =>
                   {
                        if(value)
                        {
                            // FindResource throws if the storyboard key is absent, so the
                            // sbImageLoading resource must exist.
                            Storyboard sb = this.FindResource("sbImageLoading") as Storyboard;
                            sb.Stop();
                            btnLogin.IsHitTestVisible = true;
                            imgLoading.Visibility = Visibility.Collapsed;
                            tbUsername.IsHitTestVisible = true;
                            tbPassword.IsHitTestVisible = true;
                            this.grdLoading.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            btnLogin.IsHitTestVisible = false;
                            imgLoading.Visibility = Visibility.Visible;
                            Storyboard sb = this.FindResource("sbImageLoading") as Storyboard;
                            // The storyboard is retargeted at imgLoading each time before it
                            // starts.
                            Storyboard.SetTarget(sb, this.imgLoading);
                            sb.Begin();                            
                            tbUsername.IsHitTestVisible = false;
                            tbPassword.IsHitTestVisible = false;
                            this.grdLoading.Visibility = Visibility.Visible;
                        }
                   }
                ));
            }
        }
        private void SetUpScreen()
        {
            // Reads the screen rectangle first; Maximize sizes the window from it, and Medium
            // checks it before resizing.
            WinAPI.RECT screen = WinAPI.GetWindowClientArea();
            // Full-screen mode is always turned off first and turned back on only in the
            // FullScreen case, so switching between modes never leaves it on.
            WindowStateManager.DisableFullScreenMode();
            switch (SessionData.ScreenMode)
            {
                case ScreenMode.Maximize:
                    this.btnMaximize.Visibility = Visibility.Collapsed;
                    // In the maximized and full-screen modes, dragging is hidden and disabled;
                    // ChangeSizeWindow re-enables it for Medium and Small.
                    this.btnDragDrop.Visibility = Visibility.Hidden;
                    this.lstButton.Where(d => d != btnMaximize && d != btnDragDrop).ToList().ForEach(d => d.Visibility = Visibility.Visible);
                    this.btnDragDrop.IsEnabled = false;
                    this.btnDragDrop.Opacity = 0.3;
                    this.WindowState = WindowState.Normal;
                    // Example: a rectangle of Left 0, Top 0, Right 1920, Bottom 1040 gives a
                    // 1920x1040 window at (0,0).
                    this.Height = screen.Bottom - screen.Top;
                    this.Width = screen.Right - screen.Left;
                    this.Top = screen.Top;
                    this.Left = screen.Left;
                    break;
                case ScreenMode.FullScreen:
                    this.btnFullScreen.Visibility = Visibility.Collapsed;
                    this.btnDragDrop.Visibility = Visibility.Hidden;
                    this.lstButton.Where(d => d != btnFullScreen && d != btnDragDrop).ToList().ForEach(d => d.Visibility = Visibility.Visible);
                    this.btnDragDrop.IsEnabled = false;
                    this.btnDragDrop.Opacity = 0.3;
                    this.WindowState = WindowState.Maximized;
                    this.Top = 0;
                    this.Left = 0;
                    WindowStateManager.EnableFullScreenMode();
                    break;
                case ScreenMode.Medium:
                    this.btnMedium.Visibility = Visibility.Collapsed;
                    this.lstButton.Where(d => d != btnMedium).ToList().ForEach(d => d.Visibility = Visibility.Visible);
                    int screenHeight = screen.Bottom - screen.Top;
                    int screenWidth = screen.Right - screen.Left;
                    // On a screen smaller than 1024x768 the buttons still change but the window
                    // keeps its current size.
                    if (screenWidth >= 1024 && screenHeight >= 768)
                    {
                        this.ChangeSizeWindow(1024, 768);
                    }
                    break;
                case ScreenMode.Small:
                    this.btnSmall.Visibility = Visibility.Collapsed;
                    this.lstButton.Where(d => d != btnSmall).ToList().ForEach(d => d.Visibility = Visibility.Visible);
                    // Small always applies 640x480, whatever the screen size.
                    this.ChangeSizeWindow(640, 480);
                    break;
            }
            // ActualWidth and ActualHeight reflect the last layout pass. Right after a resize,
            // they can still hold the previous size.
            // The size set above reaches ActualWidth and ActualHeight only after a layout pass.
            UpdateLayout();
            // Any ScreenMode value not handled above leaves the window unchanged but still reports
            // its current size here.
            this.ViewModel.WindowSize = new Size(this.ActualWidth, this.ActualHeight);

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The announcement is skipped when returning from a sign-out.
            if (!SessionData.IsSignOut)
            {
                // The callback may arrive on another thread, so it dispatches to the UI. It swaps
                // the login panel for the announcement only when the file exists.
                this.ViewModel.GetAnnouncement((filePath) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                        {
                            this.ViewModel.ImageAnnouncementPath = filePath;
                            this.grdAnnouncement.Visibility = Visibility.Visible;
                            this.grdLogin.Visibility = Visibility.Collapsed;
                        }
                    }));
                });
            }
            // Runs straight away, so the screen mode is applied without waiting for the
            // announcement callback.
            SetUpScreen();
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape asks for the same confirmation as the close button.
                LobbyMessageBox lobbyMessageBox = new LobbyMessageBox(true, "CONFIRM QUIT?");
                lobbyMessageBox.YesClick += (o, arg) =>
                {
                    this.Close();
                };
                lobbyMessageBox.Owner = this;
                lobbyMessageBox.ShowDialog();
            }
            else if (e.Key == Key.Return && !this.isLogin)
            {
                this.isLogin = true;
                ViewModel.Username = tbUsername.Text;
                ViewModel.Password = tbPassword.Password;
                Login();
            }
        }

        private void btnDispose_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dismissing the announcement brings back the login panel and puts the caret at the
            // end of the username.
            this.grdAnnouncement.Visibility = Visibility.Collapsed;
            this.grdLogin.Visibility = Visibility.Visible;
            tbUsername.Focus();
            tbUsername.SelectionStart = tbUsername.Text.Length;
        }


        private void tbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The hint shows only while the password box is empty.
            tblPasswordHint.Visibility = Visibility.Visible;
            if (tbPassword.Password.Length > 0)
            {
                tblPasswordHint.Visibility = Visibility.Hidden;
            }
        }

        private void btnLogin_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void imgExit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Closes immediately, without the confirmation used by the close button and Escape.
            this.Close();
        }
    }
}
