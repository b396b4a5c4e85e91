/*
 * Shows a dimmed, non-activating overlay that counts down after a game finishes downloading, then
 * raises Completed and closes itself. Building it with a game name starts a one-second
 * System.Threading.Timer. The timer's callbacks run on a pool thread and push the text updates and
 * the final close onto the UI thread through the Dispatcher. The OK button and the close image end
 * it early: they close first and then raise Completed, and the isClosed flag set in OnClosed keeps
 * a late tick from raising it again. Sizing follows SessionData.ScreenMode and is redone on user
 * preference changes, while App activation events switch the overlay's dimming.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Belrevel.Common.Native.Windows;
using Belrevel.Lobby.Model;
using System.Threading;
using CommonServiceLocator;
using Belrevel.Lobby.ViewModel;

namespace Belrevel.Lobby.View
{
    /// <summary>
    /// Interaction logic for LobbyCountdownPopup.xaml
    /// </summary>
    public partial class LobbyCountdownPopup : Window
    {
        /// <summary>
        /// Index of the extended window style for GetWindowLong/SetWindowLong; OR-ing
        /// WS_EX_NOACTIVATE into it keeps a click on the popup from making it the foreground
        /// window.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        private string gameName;
        private Timer countdownTimer;
        private bool isClosed;
        /// <summary>
        /// Format arguments: {0} is the game name and {1} is the seconds left.
        /// </summary>
        private string message = "{0} has finished downloading.\n Game will run in {1} second(s).";

        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Raised when the countdown reaches zero, or when OK or the close image is clicked; those
        /// two handlers raise it after Close, while the timer raises it before Close.
        /// </summary>
        public event RoutedEventHandler Completed;

        public LobbyCountdownPopup()
        {
            InitializeComponent();
            SetUpScreen();
            this.ShowInTaskbar = false;

            // Static events hold this window alive until unsubscribed; OnClosed removes these
            // handlers.
            App.OnActive += App_OnActive;
            App.OnDeActive += App_OnDeActive;
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            SetUpScreen();
        }

        /// <summary>
        /// Clears the dimming while the application is inactive; App_OnActive and OnActivated
        /// restore the 78% black overlay.
        /// </summary>
        private void App_OnDeActive()
        {
            grdOpacity.Background = System.Windows.Media.Brushes.Transparent;
            grdOpacity.Opacity = 1.0;
        }

        private void App_OnActive()
        {
            grdOpacity.Background = System.Windows.Media.Brushes.Black;
            grdOpacity.Opacity = 0.78;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            grdOpacity.Background = System.Windows.Media.Brushes.Black;
            grdOpacity.Opacity = 0.78;

            // The style is re-read and OR-ed on every activation; setting the bit again leaves it
            // unchanged.
            var interopHelper = new WindowInteropHelper(this);
            SetWindowLong(interopHelper.Handle, GWL_EXSTYLE, GetWindowLong(interopHelper.Handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
        }

        private void SetUpScreen()
        {
            // Applies one of four sizing rules based on SessionData.ScreenMode, measured against
            // the rectangle returned by WinAPI.GetWindowClientArea.
            var rect = WinAPI.GetWindowClientArea();
            switch (SessionData.ScreenMode)
            {
                case ScreenMode.Maximize:
                    WindowState = WindowState.Normal;
                    this.Height = rect.Bottom - rect.Top;
                    this.Width = rect.Right - rect.Left;
                    this.Top = rect.Top;
                    this.Left = rect.Left;
                    break;
                case ScreenMode.FullScreen:
                    WindowState = WindowState.Maximized;
                    this.Top = 0;
                    this.Left = 0;
                    break;
                case ScreenMode.Medium:
                    var heightDefault = rect.Bottom - rect.Top;
                    var widthDefault = rect.Right - rect.Left;
                    // Both sides must exceed the limit: a 1366x768 area fails the height test, so
                    // the popup becomes 750x550.
                    if (widthDefault > 1024 && heightDefault > 768)
                        ChangeSizeWindow(1024, 768);
                    else
                        ChangeSizeWindow(750, 550);

                    break;
                case ScreenMode.Small:
                    ChangeSizeWindow(640, 480);
                    break;
                // An unrecognised mode leaves the size and position as they are.
                default:
                    return;
            }

        }

        private void ChangeSizeWindow(double width, double height)
        {
            WindowState = WindowState.Normal;
            this.Height = height;
            this.Width = width;
            // Centres on the primary screen: at 1920x1080, a 640x480 window gets Left 640 and Top
            // 300.
            this.Left = SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
            this.Top = SystemParameters.PrimaryScreenHeight / 2 - this.Height / 2;
        }

        public LobbyViewModel ViewModel
        {
            get
            {
                // Lazily binds the shared LobbyViewModel from the service locator; if DataContext
                // already holds some other type, the cast yields null.
                if (DataContext == null)
                {
                    DataContext = ServiceLocator.Current.GetInstance<LobbyViewModel>();
                }
                return DataContext as LobbyViewModel;
            }
        }
        /// <summary>
        /// this() runs first, so controls and event subscriptions exist before ShowCountdown writes
        /// to tbMessage; the parameterless constructor never starts a countdown.
        /// </summary>
        public LobbyCountdownPopup(string gameName) : this()
        {
            this.gameName = gameName;
            ShowCountdown();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Set before the timer is disposed, so a tick already queued to the Dispatcher sees
            // the popup as closed.
            isClosed = true;
            if(countdownTimer!=null)
            {
                countdownTimer.Dispose();
            }
            App.OnActive -= App_OnActive;
            App.OnDeActive -= App_OnDeActive;
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
        }

        private void chkRemember_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Toggles the tick mark and mirrors its visibility into
            // SessionData.DoNotShowPopupCountDown.
            chkRememberTick.Visibility = chkRememberTick.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            SessionData.DoNotShowPopupCountDown = chkRememberTick.Visibility == Visibility.Visible;
        }

        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing first sets isClosed via OnClosed, so the timer can no longer raise Completed
            // a second time.
            Close();

            if (Completed != null)
            {
                Completed.Invoke(this, new RoutedEventArgs());
            }
            try
            {
                if (this.Owner != null)
                {
                    this.Owner.Activate();
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("CountdownPopup btnOK_Click exception");
                Logger.Error(ex);
            }
        }

        void ShowCountdown()
        {
            // Counter shared with the timer callback: ticks at 0 to 4 s show 5 down to 1, and the
            // tick at 5 s closes the popup.
            int interval = 5;
            if (countdownTimer != null)
            {
                countdownTimer.Dispose();
                countdownTimer = null;
            }
            // A due time of 0 fires the first tick immediately, then once every 1000 ms.
            countdownTimer = new Timer((o) =>
            {
                if (interval > 0)
                {
                    Dispatcher.Invoke(() =>
                    {
                        tbMessage.Text = string.Format(message, gameName, interval);
                    });
                    interval--;
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        // A tick already queued when OK or the close image closed the popup does
                        // nothing, so Completed is raised once.
                        if (isClosed)
                        {
                            return;
                        }
                        if (Completed != null)
                        {
                            Completed.Invoke(this, new RoutedEventArgs());
                        }
                        this.Close();
                    });

                }
            }, null, 0, 1000);

        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);


        }

        private void btnNo_Click(object sender, MouseButtonEventArgs e)
        {
            Close();


            if (Completed != null)
            {
                Completed.Invoke(this, new RoutedEventArgs());
            }
            try
            {
                if (this.Owner != null)
                {
                    this.Owner.Activate();
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("CountdownPopup btnNo_Click exception");
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Marks every key press on OK as handled, so the keyboard cannot press the button.
        /// </summary>
        private void btnOK_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
