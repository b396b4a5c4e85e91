/*
 * Shows a popup that counts down after a game finishes downloading and then raises Completed so
 * the caller can go on. The game-name constructor starts a System.Threading.Timer whose
 * pool-thread ticks are marshalled to the UI thread through the Dispatcher, and OnClosed disposes
 * it. Completed is raised from three paths: the OK button, the timer reaching zero, or the window
 * losing focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Belrevel.Lobby.Model;

namespace Belrevel.Lobby.View.LANTATRA
{
    /// <summary>
    /// Interaction logic for CountdownPopup.xaml
    /// </summary>
    public partial class CountdownPopup : Window
    {
        public event RoutedEventHandler Completed;
        /// <summary>
        /// Format template: {0} takes the game name and {1} the seconds left.
        /// </summary>
        private String message = "{0} has finished downloading.\n Game will run in {1} second(s).";
        private String gameName;

        /// <summary>
        /// Set just before the button or timer closes the window, so OnDeactivated, which closing
        /// can raise, does not close again or raise Completed a second time.
        /// </summary>
        private bool isCloseByButtonOrTimer;

        public CountdownPopup()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            
        }

        /// <summary>
        /// Only this overload starts the countdown; the parameterless constructor creates no timer.
        /// </summary>
        public CountdownPopup(String gameName) : this()
        {
            this.gameName=gameName;
            this.ShowCountdown();
            
        }

        private Timer countdownTimer;

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (countdownTimer != null)
            {
                countdownTimer.Dispose();
            }

        }

        private void chkRemember_MouseDown(object sender, MouseButtonEventArgs e)
        {
            chkRememberTick.Visibility = (chkRememberTick.Visibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
            // The tick mark's visibility is the checkbox state, stored as the session's
            // DoNotShowPopupCountDown flag.
            SessionData.DoNotShowPopupCountDown = (chkRememberTick.Visibility == Visibility.Visible);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            isCloseByButtonOrTimer = true;
            this.Close();

            if(Completed!=null){
                Completed(this, new RoutedEventArgs());
            }

            try
            {
                if (this.Owner != null) this.Owner.Activate();
            }
            catch (Exception ex)
            {
                Logger.Debug("CountdownPopup btnOK_Click exception");
                Logger.Error(ex);
            }
        }

        private void ShowCountdown()
        {
            // Captured by the timer callback and decremented inside the synchronous
            // Dispatcher.Invoke, so each tick sees the last tick's decrement: with dueTime 0 and
            // period 1000 the text reads 5, 4, 3, 2, 1, and the sixth tick, at 0, completes and
            // closes.
            int countDown = 5;
            // Disposes any earlier timer so a repeat call does not leave two callbacks ticking.
            if (countdownTimer != null)
            {
                countdownTimer.Dispose();
                countdownTimer = null;
            }
            countdownTimer = new Timer((o) =>
            {
                if (countDown > 0)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        tbMessage.Text = string.Format(message, gameName, countDown--);
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (Completed != null)
                        {
                            Completed(this, new RoutedEventArgs());
                        }
                        isCloseByButtonOrTimer = true;
                        this.Close();
                    }));
                }
            }, null, 0, 1000);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            if (!isCloseByButtonOrTimer)
            {
                this.Close();

                if (Completed != null)
                {
                    Completed(this, new RoutedEventArgs());
                }

                try
                {
                    if (this.Owner != null) this.Owner.Activate();
                }
                catch (Exception ex)
                {
                    Logger.Debug("CountdownPopup OnDeactivated exception");
                    Logger.Error(ex);
                }
            }

        }
    }
}
