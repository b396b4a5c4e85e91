/*
 * Displays a competition panel with an active tab (index 1) and a completed tab (index 2), each
 * showing the top three entries read from LobbyViewModel. The Prev and Next buttons move the view
 * model's selection and then rebind the text blocks of whichever tab is selected. For active
 * competitions, a one-second thread-pool timer drives a countdown that is marshalled onto the UI
 * dispatcher. The timer field is shared by the binding, the countdown lambda and the close
 * handler, and each of them disposes it and sets it to null before dropping it.
 */
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using Daltetec.Contract.Models;
using Belrevel.Lobby.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Belrevel.Lobby.View.Components
{
    /// <summary>
    /// Interaction logic for CompetitionControl.xaml
    /// </summary>
    public partial class CompetitionControl : UserControl, IUserControl
    {
        /// <summary>
        /// Holds at most one running countdown; null means none. It is replaced on every active
        /// binding and disposed when the countdown reaches zero or the panel is closed.
        /// </summary>
        private System.Threading.Timer competitionTimer = null;

        public CompetitionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolves the view model lazily from the service locator the first time DataContext is
        /// empty. If DataContext already holds an object of another type, the cast returns null.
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

        #region Events

        /// <summary>
        /// PreviewKeyDown tunnels before the button's own key handling, so marking every key
        /// handled keeps keys such as Enter or Space from reaching the button.
        /// </summary>
        private void btnOK_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Disposes the countdown before hiding so no further ticks queue UI updates. Hidden keeps
        /// the control's layout space and leaves it ready to be shown again without rebuilding.
        /// </summary>
        private void btnCloseCompetition_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (competitionTimer != null)
            {
                competitionTimer.Dispose();
                competitionTimer = null;
            }
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Greys the header of the tab that is not selected. ClearValue drops the local Foreground
        /// so the selected header falls back to its style or inherited colour rather than a fixed
        /// one. Any index other than 1 or 2 leaves both headers unchanged.
        /// </summary>
        private void tabCompetition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var senderTabControl = sender as TabControl;
            var selectedIndex = senderTabControl.SelectedIndex;

            BrushConverter converter = new BrushConverter();
            Brush grayBrush = (Brush)converter.ConvertFromString("#c5c5c5");
            if (selectedIndex == 1)
            {
                tbCompetition_ActiveTabHeader.ClearValue(TextBlock.ForegroundProperty);
                tbCompetition_CompletedTabHeader.Foreground = grayBrush;
            }
            else if (selectedIndex == 2)
            {
                tbCompetition_CompletedTabHeader.ClearValue(TextBlock.ForegroundProperty);
                tbCompetition_ActiveTabHeader.Foreground = grayBrush;
            }
        }

        /// <summary>
        /// Steps back through the list for the selected tab and rebinds it. Index 1 means active;
        /// every other index, including 0, is treated as the completed list.
        /// </summary>
        private void btnCompetition_Prev_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (tabCompetition.SelectedIndex == 1)
            {
                ViewModel.PrevActiveCompetition();
                ActiveCompetitionBinding();
            }
            else
            {
                ViewModel.PrevCompletedCompetition();
                CompletedCompetitionBinding();
            }
        }

        /// <summary>
        /// Mirrors the Prev handler: index 1 advances the active list, and any other index advances
        /// the completed list, followed by a rebind.
        /// </summary>
        private void btnCompetition_Next_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (tabCompetition.SelectedIndex == 1)
            {
                ViewModel.NextActiveCompetition();
                ActiveCompetitionBinding();
            }
            else
            {
                ViewModel.NextCompletedCompetition();
                CompletedCompetitionBinding();
            }
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Fills the active tab only when the view model says to show it and a competition is
        /// selected; otherwise the text blocks keep their previous contents and the timer keeps
        /// running.
        /// </summary>
        public void ActiveCompetitionBinding()
        {
            if (ViewModel.ShowActiveCompetition && ViewModel.ActiveCompetitionSelected != null)
            {
                tbActiveCompetition_TimeLeft.Text = string.Empty;
                var endDate = ViewModel.GetActiveCompetitionSelectedEndDate();
                // The end date is captured once per binding, so a later rebind is needed to pick
                // up a different competition. Hours include whole days, so 1 day, 2 h, 3 min, 4 s
                // remaining renders as 26:03:04. Below one second, the lambda shows 00:00:00 and
                // stops the timer, which also covers an end date already in the past.
                Action UpdateTimeLeft = () =>
                {
                    TimeSpan TimeRemaining = new TimeSpan(endDate.Subtract(DateTime.Now).Ticks);
                    if (TimeRemaining.TotalSeconds>=1.0)
                    {
                        tbActiveCompetition_TimeLeft.Text = string.Format("{0}:{1}:{2}", ((TimeRemaining.Hours + (TimeRemaining.Days * 24)).ToString("00")), TimeRemaining.Minutes.ToString("00"), TimeRemaining.Seconds.ToString("00"));
                    }
                    else
                    {
                        tbActiveCompetition_TimeLeft.Text = "00:00:00";
                        if (competitionTimer != null)
                        {
                            competitionTimer.Dispose();
                            competitionTimer = null;
                        }
                    }
                };

                // Disposes the previous competition's timer first, so its queued ticks cannot keep
                // overwriting the countdown with the old end date.
                if (competitionTimer != null)
                {
                    competitionTimer.Dispose();
                    competitionTimer = null;
                }
                // The timer fires on a thread-pool thread, once immediately (due time 0) and then
                // every 1000 ms. WPF elements may only be touched on the dispatcher thread, so
                // each tick posts UpdateTimeLeft with BeginInvoke. The Application.Current check
                // skips ticks that arrive during shutdown.
                competitionTimer = new System.Threading.Timer(x =>
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(UpdateTimeLeft);
                    }
                }, null, 0, 1000);

                // Each rank is cleared before it is filled, so a competition with fewer than three
                // participants does not show names left over from the previously displayed one.
                // Active entries get "--" as their award.
                tbActiveCompetition_1st_PlayerName.Text = string.Empty;
                tbActiveCompetition_1st_TotalWin.Text = string.Empty;
                tbActiveCompetition_1st_Award.Text = string.Empty;
                var firstPlayer = ViewModel.GetCompetitionParticipantByOrder(1);
                if (firstPlayer != null)
                {
                    tbActiveCompetition_1st_PlayerName.Text = firstPlayer.Username;
                    tbActiveCompetition_1st_TotalWin.Text = firstPlayer.CompetitionAmount.ToString(StaticData.FormatCurrency);
                    tbActiveCompetition_1st_Award.Text = "--";
                }

                tbActiveCompetition_2nd_PlayerName.Text = string.Empty;
                tbActiveCompetition_2nd_TotalWin.Text = string.Empty;
                tbActiveCompetition_2nd_Award.Text = string.Empty;
                var secondPlayer = ViewModel.GetCompetitionParticipantByOrder(2);
                if (secondPlayer != null)
                {
                    tbActiveCompetition_2nd_PlayerName.Text = secondPlayer.Username;
                    tbActiveCompetition_2nd_TotalWin.Text = secondPlayer.CompetitionAmount.ToString(StaticData.FormatCurrency);
                    tbActiveCompetition_2nd_Award.Text = "--";
                }

                tbActiveCompetition_3rd_PlayerName.Text = string.Empty;
                tbActiveCompetition_3rd_TotalWin.Text = string.Empty;
                tbActiveCompetition_3rd_Award.Text = string.Empty;
                var thirdPlayer = ViewModel.GetCompetitionParticipantByOrder(3);
                if (thirdPlayer != null)
                {
                    tbActiveCompetition_3rd_PlayerName.Text = thirdPlayer.Username;
                    tbActiveCompetition_3rd_TotalWin.Text = thirdPlayer.CompetitionAmount.ToString(StaticData.FormatCurrency);
                    tbActiveCompetition_3rd_Award.Text = "--";
                }
            }
        }

        /// <summary>
        /// Fills ranks 1 to 3 of the completed tab from GetCompetitionWinnerByOrder when that tab
        /// is enabled and a competition is selected. Texts are cleared for every rank, but
        /// visibilities change only when a winner exists, so an empty rank keeps the visibility set
        /// by the previous binding.
        /// </summary>
        public void CompletedCompetitionBinding()
        {
            if (ViewModel.ShowCompletedCompetition && ViewModel.CompletedCompetitionSelected != null)
            {
                tbCompletedCompetition_1st_PlayerName.Text = string.Empty;
                tbCompletedCompetition_1st_TotalWin.Text = string.Empty;
                tbCompletedCompetition_1st_Award.Text = string.Empty;
                tbCompletedCompetition_1st_Prize.Text = string.Empty;
                tbCompletedCompetition_1st_PrizeAward.Text = string.Empty;
                var firstWinner = ViewModel.GetCompetitionWinnerByOrder(1);
                if (firstWinner != null)
                {
                    tbCompletedCompetition_1st_PlayerName.Text = firstWinner.Username;
                    tbCompletedCompetition_1st_TotalWin.Text = firstWinner.CompetitionAmount.ToString(StaticData.FormatCurrency);
                    // A prize is shown only when ShowAward is set and PrizeName is non-empty. In
                    // that case the prize block shows the name and the award block shows "+"
                    // followed by the currency code and the formatted amount, and the generic
                    // award text is hidden. Otherwise CompetitionDisplayAward is shown and both
                    // prize blocks are hidden.
                    if (firstWinner.ShowAward && !string.IsNullOrEmpty(firstWinner.PrizeName))
                    {
                        tbCompletedCompetition_1st_Prize.Text = firstWinner.PrizeName;
                        tbCompletedCompetition_1st_PrizeAward.Text = string.Format("+{0} {1}", firstWinner.CurrencyCode, firstWinner.WinningAmount.ToString(StaticData.FormatCurrency));
                        tbCompletedCompetition_1st_Award.Visibility = Visibility.Hidden;
                        tbCompletedCompetition_1st_Prize.Visibility = Visibility.Visible;
                        tbCompletedCompetition_1st_PrizeAward.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        tbCompletedCompetition_1st_Award.Text = firstWinner.CompetitionDisplayAward;
                        tbCompletedCompetition_1st_Prize.Visibility = Visibility.Hidden;
                        tbCompletedCompetition_1st_PrizeAward.Visibility = Visibility.Hidden;
                        tbCompletedCompetition_1st_Award.Visibility = Visibility.Visible;
                    }
                }

                tbCompletedCompetition_2nd_PlayerName.Text = string.Empty;
                tbCompletedCompetition_2nd_TotalWin.Text = string.Empty;
                tbCompletedCompetition_2nd_Award.Text = string.Empty;
                tbCompletedCompetition_2nd_Prize.Text = string.Empty;
                tbCompletedCompetition_2nd_PrizeAward.Text = string.Empty;
                var secondWinner = ViewModel.GetCompetitionWinnerByOrder(2);
                if (secondWinner != null)
                {
                    tbCompletedCompetition_2nd_PlayerName.Text = secondWinner.Username;
                    tbCompletedCompetition_2nd_TotalWin.Text = secondWinner.CompetitionAmount.ToString(StaticData.FormatCurrency);
                    // Same rule as rank 1: prize name and "+code amount" when ShowAward is set and
                    // PrizeName is non-empty, otherwise CompetitionDisplayAward.
                    if (secondWinner.ShowAward && !string.IsNullOrEmpty(secondWinner.PrizeName))
                    {
                        tbCompletedCompetition_2nd_Prize.Text = secondWinner.PrizeName;
                        tbCompletedCompetition_2nd_PrizeAward.Text = string.Format("+{0} {1}", secondWinner.CurrencyCode, secondWinner.WinningAmount.ToString(StaticData.FormatCurrency));
                        tbCompletedCompetition_2nd_Award.Visibility = Visibility.Hidden;
                        tbCompletedCompetition_2nd_Prize.Visibility = Visibility.Visible;
                        tbCompletedCompetition_2nd_PrizeAward.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        tbCompletedCompetition_2nd_Award.Text = secondWinner.CompetitionDisplayAward;
                        tbCompletedCompetition_2nd_Prize.Visibility = Visibility.Hidden;
                        tbCompletedCompetition_2nd_PrizeAward.Visibility = Visibility.Hidden;
                        tbCompletedCompetition_2nd_Award.Visibility = Visibility.Visible;
                    }
                }

                tbCompletedCompetition_3rd_PlayerName.Text = string.Empty;
                tbCompletedCompetition_3rd_TotalWin.Text = string.Empty;
                tbCompletedCompetition_3rd_Award.Text = string.Empty;
                tbCompletedCompetition_3rd_Prize.Text = string.Empty;
                tbCompletedCompetition_3rd_PrizeAward.Text = string.Empty;
                var thirdWinner = ViewModel.GetCompetitionWinnerByOrder(3);
                if (thirdWinner != null)
                {
                    tbCompletedCompetition_3rd_PlayerName.Text = thirdWinner.Username;
                    tbCompletedCompetition_3rd_TotalWin.Text = thirdWinner.CompetitionAmount.ToString(StaticData.FormatCurrency);
                    // Same rule as ranks 1 and 2 for the third winner.
                    if (thirdWinner.ShowAward && !string.IsNullOrEmpty(thirdWinner.PrizeName))
                    {
                        tbCompletedCompetition_3rd_Prize.Text = thirdWinner.PrizeName;
                        tbCompletedCompetition_3rd_PrizeAward.Text = string.Format("+{0} {1}", thirdWinner.CurrencyCode, thirdWinner.WinningAmount.ToString(StaticData.FormatCurrency));
                        tbCompletedCompetition_3rd_Award.Visibility = Visibility.Hidden;
                        tbCompletedCompetition_3rd_Prize.Visibility = Visibility.Visible;
                        tbCompletedCompetition_3rd_PrizeAward.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        tbCompletedCompetition_3rd_Award.Text = thirdWinner.CompetitionDisplayAward;
                        tbCompletedCompetition_3rd_Prize.Visibility = Visibility.Hidden;
                        tbCompletedCompetition_3rd_PrizeAward.Visibility = Visibility.Hidden;
                        tbCompletedCompetition_3rd_Award.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Setting SelectedIndex to a different value raises SelectionChanged, which recolours the
        /// headers. It does not rebind either tab, so callers must call the matching binding method
        /// themselves.
        /// </summary>
        public void SelectTabByIndex(int index)
        {
            tabCompetition.SelectedIndex = index;
        }

        #endregion Methods
    }
}
