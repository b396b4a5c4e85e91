/*
 * Shows a competition prize win as a popup and reports when the player claims it. The constructor
 * stores the prize, replaces resources with those from a configured dictionary and wires the
 * Loaded and claim-button handlers. While XAML initialization finishes, the window is sized from
 * the session's screen mode. On load it starts the music and fills the text fields from the prize
 * and session data. Closing re-enables an owning LobbyMainWindow and dismisses its popup, and the
 * claim button closes the window before raising Claimed.
 */
using Belrevel.Common.Native.Windows;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Belrevel.Lobby.View
{
    /// <summary>
    /// Interaction logic for CompetitionClaimWindow.xaml
    /// </summary>
    public partial class CompetitionClaimWindow : Window
    {
        private Daltetec.Contract.Models.LobbyCompetitionPrize competitionPrize;
        public event RoutedEventHandler Claimed;
        public CompetitionClaimWindow(Daltetec.Contract.Models.LobbyCompetitionPrize competitionPrize)
        {
            InitializeComponent();
            this.competitionPrize = competitionPrize;
            // This runs after InitializeComponent, so resources defined in XAML already exist and
            // can be overridden by key.
            OverrideDynamicResource();
            this.Loaded += Window_Loaded;
            btnCompetitionClaim.Click += btnCompetitionClaim_Click;
        }

        private void btnCompetitionClaim_Click(object sender, RoutedEventArgs e)
        {
            // Close runs first, so OnClosed has already restored the owner before Claimed handlers
            // run. The sender passed on is the button, not the window.
            this.Close();
            Claimed?.Invoke(sender, e);
        }

        private void OverrideDynamicResource()
        {
            try
            {
                if (!string.IsNullOrEmpty(Setting.DynamicResourcePath))
                {
                    // Each key in the external dictionary replaces a same-named key here. Any
                    // exception is swallowed, which leaves whatever keys were already copied in
                    // place.
                    ResourceDictionary resourceDictionary = new ResourceDictionary() { Source = new Uri(Setting.DynamicResourcePath, UriKind.RelativeOrAbsolute) };
                    if (resourceDictionary != null)
                    {
                        foreach (var item in resourceDictionary.Keys)
                        {
                            // The key is removed before Add because Add throws if the key already
                            // exists.
                            if (this.Resources.Contains(item))
                                this.Resources.Remove(item);
                            this.Resources.Add(item, resourceDictionary[item]);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                jackpotMusic.Play();
                // Name, prize and username are shown uppercased.
                txtCompetitionName.Text = competitionPrize.CompetitionName.ToUpper();
                txtCompetitionPrizeName.Text = competitionPrize.PrizeName.ToUpper();
                txtCompetitionUsername.Text = competitionPrize.Username.ToUpper();
                // With Currency "USD", a BalanceFormat of "N2" and an Amount of 1500, the text
                // reads "USD 1,500.00", with separators set by the current culture.
                txtWiningAmount.Text = $"{SessionData.AccountModel.Currency} {competitionPrize.Amount.ToString(SessionData.BalanceFormat)}";
            });
        }

        /// <summary>
        /// InitializeComponent ends XAML loading with EndInit, so the size and position are set
        /// during construction, before the window is shown.
        /// </summary>
        public override void EndInit()
        {
            base.EndInit();
            SetUpScreen();
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // The type test also rules out a null owner, so only a LobbyMainWindow owner is
                // re-enabled and told to dismiss the popup.
                if (this.Owner is LobbyMainWindow)
                {
                    this.Owner.IsHitTestVisible = true;
                    (this.Owner as LobbyMainWindow).DismissPopup();
                }
            }
            catch
            { }
            base.OnClosed(e);
        }

        private ICompetitionService competitionService => CommonServiceLocator.ServiceLocator.Current.GetInstance<ICompetitionService>();
        private void jackpotMusic_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinding to zero and playing again loops the sound for as long as the window stays
            // open.
            jackpotMusic.Position = TimeSpan.Zero;
            jackpotMusic.Play();
        }

        private void SetUpScreen()
        {
            WinAPI.RECT rect = WinAPI.GetWindowClientArea();
            switch (SessionData.ScreenMode)
            {
                case ScreenMode.Maximize:
                    {
                        WindowState = WindowState.Normal;
                        // Maximize fills the measured client area with a normal-state window
                        // rather than using WindowState.Maximized.
                        Height = rect.Bottom - rect.Top;
                        Width = rect.Right - rect.Left;
                        Top = rect.Top;
                        Left = rect.Left;
                    }
                    break;
                case ScreenMode.FullScreen:
                    {
                        WindowState = WindowState.Maximized;
                        Top = 0;
                        Left = 0;
                    }
                    break;
                case ScreenMode.Medium:
                    {
                        var clientHeight = rect.Bottom - rect.Top;
                        var clientWidth = rect.Right - rect.Left;
                        // For a client area of 1366x728, the height is not over 768, so the window
                        // falls back to 750x550.
                        if (clientWidth > 1024 && clientHeight > 768)
                            ChangeSizeWindow(1024, 768);
                        else
                            ChangeSizeWindow(750, 550);
                    }
                    break;
                case ScreenMode.Small:
                    {
                        ChangeSizeWindow(640, 480);
                    }
                    break;
                default:
                    break;
            }
        }

        private void ChangeSizeWindow(double width, double height)
        {
            WindowState = WindowState.Normal;
            Height = height;
            Width = width;
            // This centers the window on the primary screen. On a 1920x1080 screen, a 640x480
            // window gets Left 640 and Top 300.
            Left = (SystemParameters.PrimaryScreenWidth / 2) - (Width / 2);
            Top = (SystemParameters.PrimaryScreenHeight / 2) - (Height / 2);
        }
    }
}
