/*
 * Shows a message window over the lobby: a notice with OK, a Yes/No confirmation, or an update
 * notice that counts down ten seconds and then closes itself. The window sizes itself from the
 * session's screen mode when created and again whenever system preferences change. Each button
 * either raises the matching event for the caller or hands focus back to the owner lobby window
 * and dismisses its popup. Losing activation does the same unless a button already closed the
 * window or IsKeepShowing is set. Closing unhooks the system event, stops the timer, restores the
 * owner's hit testing and raises CloseWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using CommonServiceLocator;
using Microsoft.Win32;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.ViewModel;
using Belrevel.Common.Native.Windows;

namespace Belrevel.Lobby.View.LANTATRA
{
    /// <summary>
    /// Interaction logic for JJ88MessageBox.xaml
    /// </summary>
    public partial class JJ88MessageBox : Window
    {
        #region JJ88MessageBox
        private bool isConfirm = false;
        private string message = string.Empty;
        private const int GWL_EXSTYLE = -20;
        /// <summary>
        /// Extended-style bit that keeps the window from becoming the foreground window when
        /// clicked; it is ORed into the existing style in OnActivated.
        /// </summary>
        private const int WS_EX_NOACTIVATE = 0x08000000;
        /// <summary>
        /// When true, losing activation no longer closes the window, and OnClosed dismisses the
        /// owner's popup itself.
        /// </summary>
        public bool IsKeepShowing = false;

        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        System.Threading.Timer countdownTimer;

        public event RoutedEventHandler YesClick;
        public event RoutedEventHandler OKClick;
        private bool isYesClicked;
        private bool isCloseByButton;
        /// <summary>
        /// The {0} placeholder receives the seconds still left in the countdown.
        /// </summary>
        private string UpdateMessage = "A new update is available. Application will be restarted after {0} second(s)";
        private bool isOKClicked;

        public JJ88MessageBox()
        {
            InitializeComponent();
            this.SetUpScreen();
            // SystemEvents is static and keeps a reference to this handler, so OnClosed must
            // remove it or the window stays reachable after closing.
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
        }

        void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            this.SetUpScreen();
        }

        /// <summary>
        /// Resolves GameViewModel through the service locator the first time it is read while
        /// DataContext is null and stores it there; if DataContext already holds another type, this
        /// returns null.
        /// </summary>
        public GameViewModel ViewModel
        {
            get
            {
                if (DataContext == null)
                    DataContext = ServiceLocator.Current.GetInstance<GameViewModel>();
                return DataContext as GameViewModel;
            }
        }

        /// <summary>
        /// Sizes and places the window for the session's screen mode; a mode not handled by the
        /// switch leaves size and position unchanged.
        /// </summary>
        private void SetUpScreen()
        {
            WinAPI.RECT screenSize = WinAPI.GetWindowClientArea();
            ScreenMode scrMode = SessionData.ScreenMode;
            switch (scrMode)
            {
                case ScreenMode.Maximize:
                    this.WindowState = System.Windows.WindowState.Normal;
                    // Fills the client area rectangle: for example Top 0 and Bottom 1040 give a
                    // height of 1040.
                    this.Height = screenSize.Bottom - screenSize.Top;
                    this.Width = screenSize.Right - screenSize.Left;
                    Top = screenSize.Top;
                    Left = screenSize.Left;
                    break;
                case ScreenMode.FullScreen:
                    this.WindowState = System.Windows.WindowState.Maximized;
                    Top = 0;
                    Left = 0;
                    break;
                case ScreenMode.Medium:
                    int screenHeight = screenSize.Bottom - screenSize.Top;
                    int screenWidth = screenSize.Right - screenSize.Left;
                    // Both dimensions must exceed the limits: a 1366x728 area fails on height and
                    // falls back to 750x550.
                    if (screenWidth > 1024 && screenHeight > 768)
                    {
                        this.ChangeSizeWindow(1024, 768);
                    }
                    else
                    {
                        this.ChangeSizeWindow(750, 550);
                    }
                    break;
                case ScreenMode.Small:
                    this.ChangeSizeWindow(640, 480);
                    break;
            }
        }

        /// <summary>
        /// Centres on the primary screen, so Width and Height must be set before Left and Top are
        /// computed: a 640-wide window on a 1920-wide screen gets Left = 960 - 320 = 640.
        /// </summary>
        private void ChangeSizeWindow(double width, double height)
        {
            this.WindowState = System.Windows.WindowState.Normal;
            this.Height = height;
            this.Width = width;
            Left = System.Windows.SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
            Top = System.Windows.SystemParameters.PrimaryScreenHeight / 2 - this.Height / 2;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            WindowInteropHelper w = new WindowInteropHelper(this);
            // The handle exists once the window has been activated; ORing keeps every other
            // extended style bit intact.
            SetWindowLong(w.Handle, GWL_EXSTYLE, GetWindowLong(w.Handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
        }

        /// <summary>
        /// A confirmation shows Yes and No and hides OK; otherwise only OK is shown.
        /// </summary>
        public JJ88MessageBox(bool isConfirm, string message)
            : this()
        {
            this.isConfirm = isConfirm;
            this.message = message;
            tbMessage.Text = this.message;
            if (isConfirm)
            {
                btnYes.Visibility = btnNo.Visibility = System.Windows.Visibility.Visible;
                btnOK.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                btnOK.Visibility = System.Windows.Visibility.Visible;
                btnNo.Visibility = btnYes.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The update form stays on top, survives losing activation and relabels OK as CANCEL;
        /// passing false changes nothing beyond the base constructor.
        /// </summary>
        public JJ88MessageBox(bool isUpdate)
            : this()
        {
            if (isUpdate)
            {
                Topmost = true;
                IsKeepShowing = true;
                btnOK.Content = "CANCEL";
                btnOK.Visibility = System.Windows.Visibility.Visible;
                btnNo.Visibility = btnYes.Visibility = System.Windows.Visibility.Collapsed;
                ShowCountdown();
            }
        }

        public event RoutedEventHandler CountDownFinish;

        /// <summary>
        /// The callback runs on a thread-pool thread, so each UI change goes through
        /// Dispatcher.Invoke; interval is captured by the closure and counts down across ticks.
        /// </summary>
        private void ShowCountdown()
        {
            int interval = 10;
            // Disposing a previous timer first keeps two countdowns from running at once.
            if (countdownTimer != null)
            {
                countdownTimer.Dispose();
                countdownTimer = null;
            }
            countdownTimer = new System.Threading.Timer(delegate(object o)
            {
                // The first tick fires immediately and shows 10, later ticks show 9 down to 1, and
                // the eleventh tick (about ten seconds in) finds zero, raises CountDownFinish and
                // closes.
                if (interval > 0)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        tbMessage.Text = string.Format(UpdateMessage, interval);
                    }));
                    interval--;
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (CountDownFinish != null)
                        {
                            CountDownFinish(this, new RoutedEventArgs());
                        }
                        this.Close();
                    }));
                }
            }, null, 0, 1000);

        }

        public event RoutedEventHandler CloseWindow;

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // Closing from a button can itself deactivate the window, so isCloseByButton, set
            // before Close, stops this path from repeating the owner hand-back and closing a
            // second time.
            if (!isCloseByButton && !IsKeepShowing)
            {
                try
                {
                    if (Owner != null)
                    {
                        Owner.Activate();
                        if (Owner is LobbyWindow)
                        {
                            // Hit testing on the owner is turned back on before its popup is
                            // dismissed.
                            Owner.IsHitTestVisible = true;
                            ((LobbyWindow)Owner).DismissPopup();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("JJ88MessageBox OnDeactivated exception");
                    Logger.Error(ex);
                }
                // Close still runs if handing control back to the owner threw, since the exception
                // is only logged.
                this.Close();
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // The flag makes repeated clicks do nothing after the first; the timer is stopped so a
            // countdown cannot close the window under the caller.
            if (!isYesClicked)
            {
                if (countdownTimer != null)
                {
                    countdownTimer.Dispose();
                }
                isCloseByButton = true;
                isYesClicked = true;
                if (YesClick != null)
                {
                    // When a YesClick handler is attached, this handler does not close the window,
                    // so closing is left to the subscriber.
                    YesClick(sender, e);
                }
                else
                {
                    try
                    {
                        if (Owner != null)
                        {
                            Owner.Activate();
                            ((LobbyWindow)Owner).DismissPopup();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("JJ88MessageBox btnYes_Click exception");
                        Logger.Error(ex);
                    } 
                    this.Close();
                }
            }            
        }

        /// <summary>
        /// No has no guard flag and no event: it always hands focus back to the owner, dismisses a
        /// lobby popup and closes.
        /// </summary>
        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            isCloseByButton = true;
            try
            {
                if (Owner != null)
                {
                    Owner.Activate();
                    if (Owner is LobbyWindow)
                    {
                        ((LobbyWindow)Owner).DismissPopup();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("JJ88MessageBox btnNo_Click exception");
                Logger.Error(ex);
            }            
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Yes, OK closes the window whether or not an OKClick handler is attached; the
            // flag ignores further clicks.
            if (!isOKClicked)
            {
                isCloseByButton = true;
                isOKClicked = true;
                if (OKClick != null)
                {
                    OKClick(sender, e);
                }
                else
                {                    
                    try
                    {
                        if (Owner != null)
                        {
                            Owner.Activate();
                            ((LobbyWindow)Owner).DismissPopup();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("JJ88MessageBox btnOK_Click exception");
                        Logger.Error(ex);
                    }
                }
                this.Close();
            }            
        }

        /// <summary>
        /// Runs on every way of closing (buttons, deactivation, countdown), so shared cleanup lives
        /// here rather than in each path.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            if (countdownTimer != null)
            {
                countdownTimer.Dispose();
            }
            if (Owner != null)
            {
                try
                {
                    if (Owner is LobbyWindow)
                    {
                        Owner.IsHitTestVisible = true;
                        // A window kept showing never goes through the deactivation path that
                        // dismisses the popup, so that is done here instead.
                        if (IsKeepShowing)
                        {
                            ((LobbyWindow)Owner).DismissPopup();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("JJ88MessageBox onclosed exception");
                    Logger.Error(ex);
                }
            }
            // Raised last, after the timer is stopped and the owner restored, so subscribers see
            // the final state.
            if (CloseWindow != null)
            {
                CloseWindow(this, new RoutedEventArgs());
            }
        }        
        #endregion
    }
}
