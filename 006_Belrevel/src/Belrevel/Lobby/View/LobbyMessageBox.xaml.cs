/*
 * Shows a dimmed, non-activating lobby dialog in one of three setups. A message with OK only, a
 * Yes/No confirmation, or an update notice that counts down 10 seconds behind a CANCEL-labelled OK
 * button, then raises CountDownFinish and closes. Each button either hands off to its
 * caller-supplied event or, if none is attached, activates the owner and calls DismissPopup when
 * the owner is a LobbyMainWindow. OnClosed releases the timer and static event subscriptions,
 * restores hit testing on a LobbyMainWindow owner and raises CloseWindow. Sizing follows
 * SessionData.ScreenMode and is redone on user preference changes, and App activation events
 * switch the overlay's dimming.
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
using Microsoft.Win32;
using Belrevel.Lobby.View;

namespace Belrevel.Lobby.View
{
    /// <summary>
    /// Interaction logic for LobbyMessageBox.xaml
    /// </summary>
    public partial class LobbyMessageBox : Window
    {
        #region Windows API calls constants

        /// <summary>
        /// Extended window style index used with WS_EX_NOACTIVATE in OnActivated, so clicking the
        /// box doesn't make it the foreground window.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        #endregion

        #region DLLImports

        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        #endregion

        public event RoutedEventHandler YesClick;
        public event RoutedEventHandler NoClick;
        public event RoutedEventHandler OKClick;
        /// <summary>
        /// Set only in update mode; it makes OnClosed call DismissPopup on a LobbyMainWindow owner.
        /// </summary>
        public bool IsKeepShowing;
        private Timer countdownTimer;

        public LobbyMessageBox()
        {
            InitializeComponent();
            // Static events hold this window alive until unsubscribed; OnClosed removes these
            // handlers.
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;

            App.OnActive += App_OnActive;
            App.OnDeActive += App_OnDeActive;
        }

        /// <summary>
        /// Sizing runs after base.EndInit, and again on each user preference change.
        /// </summary>
        public override void EndInit()
        {
            base.EndInit();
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

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            SetUpScreen();
        }

        public LobbyViewModel ViewModel
        {
            get
            {
                // Lazily binds the shared LobbyViewModel from the service locator; a DataContext
                // of another type gives null.
                if (DataContext == null)
                {
                    DataContext = ServiceLocator.Current.GetInstance<LobbyViewModel>();
                }
                return DataContext as LobbyViewModel;
            }
        }
        private void SetUpScreen()
        {
            var rect = WinAPI.GetWindowClientArea();
            // Applies one of four sizing rules based on SessionData.ScreenMode, measured against
            // the rectangle from WinAPI.GetWindowClientArea; an unrecognised mode leaves the
            // window as it is.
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
                    // Both sides must exceed the limit: a 1280x720 area fails both tests and gets
                    // 750x550.
                    if (widthDefault > 1024 && heightDefault > 768)
                        ChangeSizeWindow(1024, 768);
                    else
                        ChangeSizeWindow(750, 550);

                    break;
                case ScreenMode.Small:
                    ChangeSizeWindow(640, 480);
                    break;
                default:
                    return;
            }
        }

        private void ChangeSizeWindow(double width, double height)
        {
            WindowState = WindowState.Normal;
            this.Height = height;
            this.Width = width;
            // Centres on the primary screen: at 1920x1080, 1024x768 gives Left 448 and Top 156.
            this.Left = SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
            this.Top = SystemParameters.PrimaryScreenHeight / 2 - this.Height / 2;
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            grdOpacity.Background = System.Windows.Media.Brushes.Black;
            grdOpacity.Opacity = 0.78;
            var interopHelper = new WindowInteropHelper(this);
            // OR-ing the bit each time leaves the style unchanged after the first activation.
            SetWindowLong(interopHelper.Handle, GWL_EXSTYLE, GetWindowLong(interopHelper.Handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
        }
        private string message;

        /// <summary>
        /// Customisable message
        /// </summary>
        public LobbyMessageBox(bool isConfirm, string message) : this()
        {
            this.isConfirm = isConfirm;
            this.message = message;

            tbMessage.Text = this.message;
            // The comparison ignores case, so "Confirm Quit?" also gets the larger 35-point Prompt
            // font; every other message gets 26 points.
            if (message.ToLower() == "confirm quit?")
            {
                tbMessage.FontSize = 35;
                tbMessage.FontFamily = new System.Windows.Media.FontFamily(new Uri("pack://application:,,,/Lobby;component/Content/Resource/Font/"), "./#Prompt");
            }
            else tbMessage.FontSize = 26;

            // A confirmation shows Yes and No and hides OK; otherwise only OK is shown.
            if (isConfirm)
            {
                btnYes.Visibility = btnNo.Visibility = Visibility.Visible;
                btnOK.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnOK.Visibility = Visibility.Visible;
                btnYes.Visibility = btnNo.Visibility = Visibility.Collapsed;
            }
        }

        private string UpdateMessage = "A new update is available. Application will be restarted after {0} second(s)";
        /// <summary>
        /// With false this does nothing beyond the default construction, so button visibility stays
        /// as declared in XAML.
        /// </summary>
        public LobbyMessageBox(bool isUpdate) : this()
        {
            if (isUpdate)
            {
                // The update box stays on top and relabels OK as CANCEL, so clicking it closes the
                // box through btnOK_Click and OnClosed disposes the timer.
                this.Topmost = true;
                IsKeepShowing = true;
                btnOK.Content = "CANCEL";
                btnOK.Visibility = Visibility.Visible;
                btnYes.Visibility = btnNo.Visibility = Visibility.Collapsed;
                ShowCountdown();
            }
        }
        public event RoutedEventHandler CountDownFinish;
        void ShowCountdown()
        {
            // Counter shared with the timer callback: ticks at 0 to 9 s show 10 down to 1, and the
            // tick at 10 s raises CountDownFinish and closes the box.
            int interval = 10;
            if (countdownTimer != null)
            {
                countdownTimer.Dispose();
                countdownTimer = null;
            }

            // A due time of 0 fires the first tick immediately, then once every 1000 ms; text
            // updates and the close run on the UI thread via the Dispatcher.
            countdownTimer = new Timer((o) =>
            {
                if (interval > 0)
                {
                    Dispatcher.Invoke(() =>
                    {
                        tbMessage.Text = string.Format(UpdateMessage, interval);
                    });
                    interval--;
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        if(CountDownFinish != null)
                        {
                            CountDownFinish.Invoke(this, new RoutedEventArgs());
                        }
                        this.Close();
                    });
                    
                }
            }, null, 0, 1000);
        }
        public event RoutedEventHandler CloseWindow;
        /// <summary>
        /// Set in OnClosed so callers can check whether the box has already closed.
        /// </summary>
        public bool IsClosed;
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);


        }
        private bool isYesClicked;

        private void btnYes_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The flag makes repeated Yes clicks or Enter presses after the first do nothing.
            if (!isYesClicked)
            {
                // Close runs OnClosed before the flag is set, so CloseWindow handlers fire before
                // YesClick.
                Close();
                isYesClicked = true;

                if (countdownTimer != null)
                {
                    countdownTimer.Dispose();
                }

                // When a YesClick handler is attached, activating the owner and dismissing the
                // popup are left to it.
                if (YesClick != null)
                {
                    YesClick.Invoke(sender, e);
                }
                else
                {
                    try
                    {
                        if (this.Owner != null)
                        {
                            this.Owner.Activate();
                            if (this.Owner is LobbyMainWindow)
                            {
                                (this.Owner as LobbyMainWindow).DismissPopup();
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Logger.Debug("LobbyMessageBox btnYes_Click exception");
                        Logger.Error(ex);
                    }
                    Console.WriteLine($"Messagebox btnYes_Click");
                }
            }
        }

        private void btnNo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // No has no repeat guard; unlike Yes and OK, it raises NoClick and still activates and
            // dismisses the owner, and any exception, including from NoClick handlers, is logged.
            try
            {
                if (NoClick != null)
                {
                    NoClick.Invoke(sender, e);
                }
                if (this.Owner != null)
                {
                    this.Owner.Activate();
                    if (this.Owner is LobbyMainWindow)
                    {
                        (this.Owner as LobbyMainWindow).DismissPopup();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("LobbyMessageBox btnNo_Click exception");
                Logger.Error(ex);
            }
            Console.WriteLine($"Messagebox btnNo_Click");
            // Closing comes last here, so CloseWindow fires after NoClick.
            Close();
        }
        private bool isOKClicked;
        private bool isConfirm;
        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!isOKClicked)
            {
                // Set before raising OKClick, so a second click while a handler runs is ignored.
                isOKClicked = true;
                if (OKClick != null)
                {
                    OKClick.Invoke(sender, e);
                }
                else
                {
                    try
                    {
                        if (this.Owner != null)
                        {
                            this.Owner.Activate();
                            if (this.Owner is LobbyMainWindow)
                            {
                                (this.Owner as LobbyMainWindow).DismissPopup();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("LobbyMessageBox btnOK_Click exception");
                        Logger.Error(ex);
                    }
                }
                Console.WriteLine($"Messagebox btnOK_Click");

                // Close runs whether or not an OKClick handler was attached.
                Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // base.OnClosed is not called here, so Closed handlers attached to this window are not
            // raised by it.
            IsClosed = true;
            if (countdownTimer != null)
                countdownTimer.Dispose();
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            App.OnActive -= App_OnActive;
            App.OnDeActive -= App_OnDeActive;
            if (base.Owner != null)
            {
                try
                {
                    if (base.Owner is LobbyMainWindow)
                    {
                        // Re-enables hit testing on a LobbyMainWindow owner; an update box also
                        // dismisses the owner's popup here.
                        base.Owner.IsHitTestVisible = true;
                        if (IsKeepShowing)
                        {
                            (base.Owner as LobbyMainWindow).DismissPopup();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("LobbyMessageBox onclosed exception");
                    Logger.Error(ex);
                }
            }
            // Raised last, after cleanup, on every close, whatever the button or the countdown.
            if (CloseWindow != null)
            {
                CloseWindow.Invoke(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Marks every key press on OK as handled, so the keyboard cannot press the button.
        /// </summary>
        private void btnOK_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Same flow as the other btnNo_Click, taking mouse button arguments; only the console text
        /// differs.
        /// </summary>
        private void btnNo_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (NoClick != null)
                {
                    NoClick.Invoke(sender, e);
                }
                if (this.Owner != null)
                {
                    this.Owner.Activate();
                    if (this.Owner is LobbyMainWindow)
                    {
                        (this.Owner as LobbyMainWindow).DismissPopup();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("LobbyMessageBox btnNo_Click exception");
                Logger.Error(ex);
            }
            Console.WriteLine($"Messagebox btnNo_Click bottom");
            Close();
        }

        private void popupWindow_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keyboard shortcuts apply only to confirmations: Escape acts as No, and Enter or
            // Return as Yes.
            if (isConfirm)
            {
                if (e.Key == Key.Escape)
                {
                    btnNo_Click(sender, new RoutedEventArgs());
                }
                else if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    btnYes_Click(sender, new RoutedEventArgs());
                }
            }
        }
    }
}
