/*
 * Shows a window with three competition views: active competitions, completed competitions and
 * rankings, on tab indexes 1, 2 and 3. It pages through each view's participant or winner lists. A
 * tab change fetches the session's competition list on a pool thread. GetActiveCompetition,
 * GetCompletedCompetition or GetRankings then fetches one page for the entry at
 * competitionSelectedIndex and hands control to the UI thread, which binds it through the matching
 * Binding and Reset methods. The competition arrow handlers move competitionSelectedIndex, while
 * the paging handlers and the page box move pageIndex, and skip is always pageIndex times
 * pageSize. All three tabs share the pager buttons, the scroll-tracking fields and one countdown
 * timer, so each Reset method clears that shared state before a rebind.
 */
using CommonServiceLocator;
using Microsoft.Win32;
using Daltetec.Contract.Models;
using Belrevel.Common.Native.Windows;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Belrevel.Lobby.View
{
    /// <summary>
    /// Interaction logic for CompetitionRankingWindow.xaml
    /// </summary>
    public partial class CompetitionRankingWindow : System.Windows.Window
    {
        /// <summary>
        /// Number of rows assumed visible in the list that shows the owner marker. It starts at -1,
        /// every Reset method sets it to 0, and ShowOwnerWinner, ShowOwnerParticipants and
        /// ShowOwnerRanking set it to 7 or 11 before dividing the list height by it.
        /// </summary>
        private int totalItemsInView = -1;
        /// <summary>
        /// Rows per page requested from the competition service, read once from the lobby settings
        /// when the window is built. The Next page button becomes visible when a page comes back
        /// with at least this many rows.
        /// </summary>
        private readonly int pageSize = SessionData.LOBSetting.CompetitionConfig.PageSize;

        /// <summary>
        /// Last vertical offset seen by a ShowOwner method. The difference between a new offset and
        /// this value moves the window tracked in startHeight and endHeight.
        /// </summary>
        private double currentOffSet = 0;
        /// <summary>
        /// startHeight and endHeight hold the top and bottom, in pixels, of the rows assumed
        /// visible. startHeight accumulates across scroll events and is only zeroed by the Reset
        /// methods.
        /// </summary>
        private double startHeight = 0;
        private double endHeight = 0;

        /// <summary>
        /// Ticks once a second while an active competition is bound, driving its countdown. It is
        /// disposed before a replacement is made, when the countdown reaches zero, and on close.
        /// </summary>
        private System.Threading.Timer competitionTimer;
        /// <summary>
        /// Zero-based position of the shown entry within whichever of the three lists belongs to
        /// the selected tab. It is set to 0 on every tab change, only incremented while below the
        /// list's last index, and only decremented while above 0.
        /// </summary>
        private int competitionSelectedIndex = 0;
        /// <summary>
        /// Zero-based page of the current list; the page box shows pageIndex + 1. Tab changes and
        /// competition changes set it back to 0.
        /// </summary>
        private int pageIndex = 0;

        /// <summary>
        /// Competitions fetched for the tabs; the active and completed lists start empty, while
        /// rankings stays null until the ranking tab loads it. Each selected entry also gets its
        /// current page of participants or winners written onto it.
        /// </summary>
        private IList<CompletedCompetitionResponse> completedCompetitions;
        private IList<ActiveCompetitionResponse> activeCompetitions;
        private IList<RankingResponse> rankings;
        /// <summary>
        /// Subscribes to the static SystemEvents.UserPreferenceChanged so the screen mode is
        /// re-applied later. OnClosed removes the handler, because a static event keeps its
        /// subscribers reachable.
        /// </summary>
        public CompetitionRankingWindow()
        {
            InitializeComponent();
            OverrideDynamicResource();
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            this.Loaded += Window_Loaded;
            activeCompetitions = new List<ActiveCompetitionResponse>();
            completedCompetitions = new List<CompletedCompetitionResponse>();
        }

        /// <summary>
        /// Picks the starting tab from the view model flags, preferring active over completed over
        /// ranking. When no flag is set the index stays 0, and tabCompetition_SelectionChanged
        /// loads nothing for index 0.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tabCompetition.SelectedIndex = 0;
            if (ViewModel.ShowActiveCompetition)
            {
                tabCompetition.SelectedIndex = 1;
            }
            else if (ViewModel.ShowCompletedCompetition)
            {
                tabCompetition.SelectedIndex = 2;
            }
            else if (ViewModel.ShowRanking)
            {
                tabCompetition.SelectedIndex = 3;
            }
        }

        /// <summary>
        /// When no DataContext is set, resolves LobbyViewModel from the service locator and stores
        /// it as the DataContext, so later reads get the same instance. If the DataContext holds
        /// some other type, the cast yields null.
        /// </summary>
        private LobbyViewModel ViewModel
        {
            get
            {
                if (DataContext == null) DataContext = ServiceLocator.Current.GetInstance<LobbyViewModel>();
                return DataContext as LobbyViewModel;
            }
        }

        /// <summary>
        /// Replaces entries in the window's resources with those from an optional dictionary at
        /// Setting.DynamicResourcePath, key by key. An existing key is removed first because Add
        /// throws on a duplicate key. A missing or unreadable path, or any other exception, is
        /// swallowed and the window keeps its default resources.
        /// </summary>
        private void OverrideDynamicResource()
        {
            try
            {
                if (!string.IsNullOrEmpty(Setting.DynamicResourcePath))
                {
                    var dictionary = new ResourceDictionary
                    {
                        Source = new Uri(Setting.DynamicResourcePath, UriKind.RelativeOrAbsolute)
                    };
                    if (dictionary != null)
                    {
                        foreach (var key in dictionary.Keys)
                        {
                            if (Resources.Contains(key))
                            {
                                Resources.Remove(key);
                            }

                            Resources.Add(key, dictionary[key]);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Re-applies the screen mode on every preference change, whatever its category, since
        /// e.Category is not checked.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            SetUpScreen();
        }

        #region "SetUp Screen Mode"

        /// <summary>
        /// Sizes and places the window from SessionData.ScreenMode. Maximize fills the client area
        /// from WinAPI.GetWindowClientArea while staying in the Normal state, and FullScreen uses
        /// the Maximized state. Medium picks 1024x768 only when the client area is wider than 1024
        /// and taller than 768, otherwise 750x550. For example, a 1280x800 area gives 1024x768, but
        /// an area of exactly 1024x768 gives 750x550 because both tests are strict. Any other mode
        /// leaves the window unchanged.
        /// </summary>
        private void SetUpScreen()
        {
            var clientRect = WinAPI.GetWindowClientArea();
            switch (SessionData.ScreenMode)
            {
                case ScreenMode.Maximize:
                    WindowState = WindowState.Normal;
                    Height = clientRect.Bottom - clientRect.Top;
                    Width = clientRect.Right - clientRect.Left;
                    Top = clientRect.Top;
                    Left = clientRect.Left;
                    break;
                case ScreenMode.FullScreen:
                    WindowState = WindowState.Maximized;
                    Top = 0;
                    Left = 0;
                    break;
                case ScreenMode.Medium:
                    {
                        var cHeight = clientRect.Bottom - clientRect.Top;
                        var cWidth = clientRect.Right - clientRect.Left;
                        if (cWidth > 1024 && cHeight > 768)
                        {
                            ChangeSizeWindow(1024, 768);
                        }
                        else
                        {
                            ChangeSizeWindow(750, 550);
                        }
                    }
                    break;
                case ScreenMode.Small:
                    ChangeSizeWindow(640, 480);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Sets the Normal state so the explicit size and position take effect, then centres the
        /// window on the primary screen rather than on the client area. For example, 1024x768 on a
        /// 1920x1080 primary screen gives Left 448 and Top 156.
        /// </summary>
        private void ChangeSizeWindow(double width, double height)
        {
            WindowState = WindowState.Normal;
            Height = height;
            Width = width;
            Left = SystemParameters.PrimaryScreenWidth / 2 - Width / 2;
            Top = SystemParameters.PrimaryScreenHeight / 2 - Height / 2;
        }
        #endregion

        /// <summary>
        /// Applies the screen mode once initialisation ends, so the window gets its size and
        /// position at startup; SystemEvents_UserPreferenceChanged repeats this later.
        /// </summary>
        public override void EndInit()
        {
            base.EndInit();
            SetUpScreen();
        }

        /// <summary>
        /// Hands control back to a LobbyMainWindow owner by making it hit-testable again and
        /// dismissing its popup, ignoring any exception there. It then clears all three tabs and
        /// their view-model selections and owner rows on the UI thread, and disposes the countdown
        /// timer so it stops ticking after close. The static preference handler is removed last.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                if (Owner is LobbyMainWindow)
                {
                    Owner.IsHitTestVisible = true;
                    ((LobbyMainWindow)Owner).DismissPopup();
                }
            }
            catch
            {
            }

            Dispatcher.Invoke(() =>
            {
                ResetCompletedCompetition();
                ViewModel.SelectedCompletedCompetition = null;
                ViewModel.OwnerComplete = null;

                ResetActiveCompetition();
                ViewModel.SelectedActiveCompetition = null;
                ViewModel.OwnerActive = null;

                ResetRanking();
                ViewModel.SelectedRanking = null;
                ViewModel.OwnerRanking = null;

                if (competitionTimer != null)
                {
                    competitionTimer.Dispose();
                    competitionTimer = null;
                }
            });

            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            base.OnClosed(e);
        }

        #region Common

        /// <summary>
        /// For tabs 1 to 3, resets the competition index and page, then fetches the tab's
        /// competition list on a pool thread. It loads the first page of the first entry when the
        /// list is non-empty and switches to the no-content panel when it is empty. The other two
        /// tabs' controls and selections are cleared first so their stale rows and markers do not
        /// remain.
        /// </summary>
        private void tabCompetition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selection changes in lists inside a tab also
            // arrive here. Comparing OriginalSource with sender keeps only changes of the tab
            // control itself.
            if (e.OriginalSource != sender)
            {
                return;
            }

            var tabControl = sender as TabControl;
            var selectedTabIndex = tabControl.SelectedIndex;
            // The pager is hidden up front and only shown again by a Get method that receives at
            // least one row, so an empty or failed load leaves it hidden.
            PagingElement.Visibility = Visibility.Hidden;

            if (selectedTabIndex > 0)
            {
                EnabledLoading = true;
                competitionSelectedIndex = 0;
                pageIndex = 0;

                // StartNew with an async lambda returns a Task of a Task; Unwrap makes the
                // continuation wait for the awaited service calls, not just for the lambda to
                // reach its first await. The lambda runs on a pool thread both before and after
                // its awaits, which is why every control update goes through Dispatcher.Invoke.
                Task.Factory.StartNew(async () =>
                {
                    if (selectedTabIndex == 1)
                    {
                        // reset windows
                        Dispatcher.Invoke(() =>
                        {
                            ResetCompletedCompetition();
                            ResetRanking();
                            ViewModel.SelectedCompletedCompetition = null;
                            ViewModel.SelectedRanking = null;
                        });
                        // GetActiveCompetition is skipped for an empty list, because it needs an
                        // entry at competitionSelectedIndex.
                        var result1 = await competitionService.GetActiveCompetitions(SessionData.AccountModel.SessionOCode);
                        activeCompetitions = result1;

                        if (activeCompetitions.Count > 0)
                        {
                            GetActiveCompetition(0);
                        }

                        Dispatcher.Invoke(() =>
                        {
                            if (activeCompetitions.Count > 0)
                            {
                                gridActiveCompetition.Visibility = Visibility.Visible;
                                gridActiveCompetitionNoContent.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                gridActiveCompetition.Visibility = Visibility.Collapsed;
                                gridActiveCompetitionNoContent.Visibility = Visibility.Visible;
                            }
                        });
                    }
                    else if (selectedTabIndex == 2)
                    {
                        // reset windows
                        Dispatcher.Invoke(() =>
                        {
                            ResetActiveCompetition();
                            ResetRanking();
                            ViewModel.SelectedActiveCompetition = null;
                            ViewModel.SelectedRanking = null;
                        });

                        // Replaces completedCompetitions, which the competition arrows on tab 2
                        // then read for their bounds.
                        var result2 = await competitionService.GetCompletedCompetitions(SessionData.AccountModel.SessionOCode);
                        completedCompetitions = result2;

                        if (completedCompetitions.Count > 0)
                        {
                            GetCompletedCompetition(0);
                        }

                        Dispatcher.Invoke(() =>
                        {
                            if (completedCompetitions.Count > 0)
                            {
                                gridCompletedCompetition.Visibility = Visibility.Visible;
                                gridCompletedCompetitionNoContent.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                gridCompletedCompetition.Visibility = Visibility.Collapsed;
                                gridCompletedCompetitionNoContent.Visibility = Visibility.Visible;
                            }
                        });
                    }
                    else if (selectedTabIndex == 3)
                    {
                        // reset windows
                        Dispatcher.Invoke(() =>
                        {
                            ResetActiveCompetition();
                            ResetCompletedCompetition();
                            ViewModel.SelectedActiveCompetition = null;
                            ViewModel.SelectedCompletedCompetition = null;
                        });
                        // Replaces rankings, which the competition arrows on tab 3 then read for
                        // their bounds.
                        var result3 = await competitionService.GetRanking(SessionData.AccountModel.SessionOCode);
                        rankings = result3;

                        if (rankings.Count > 0)
                        {
                            GetRankings(0);
                        }

                        Dispatcher.Invoke(() =>
                        {
                            if (rankings.Count > 0)
                            {
                                gridRanking.Visibility = Visibility.Visible;
                                gridRankingNoContent.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                gridRanking.Visibility = Visibility.Collapsed;
                                gridRankingNoContent.Visibility = Visibility.Visible;
                            }
                        });
                    }

                    // Shows page 1, as pageIndex was reset to 0 before the job started.
                    Dispatcher.Invoke(() =>
                    {
                        // reset paging index
                        tbPagingIndex.Text = (pageIndex + 1).ToString();
                    });
                }).Unwrap().ContinueWith(t =>
                {
                    // A faulted job, such as a failed service call or an exception inside a Get
                    // method, is logged. In every case the loading overlay is hidden afterwards.
                    if (t.IsFaulted)
                    {
                        Logger.Error(t.Exception);
                    }
                    EnabledLoading = false;
                });
            }
        }

        #endregion

        #region "Close Event"

        private void ImageClose_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void btnOK_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        #region "Pagination"

        /// <summary>
        /// Moves to the previous competition in the current tab and reloads its first page. The
        /// index is not lowered below 0, so on the first entry this just reloads it. The page box
        /// is reset to 1 and the matching list is scrolled to its first row.
        /// </summary>
        private void btnCompetition_Prev_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EnabledLoading = true;
            var selectedTabIndex = tabCompetition.SelectedIndex;
            pageIndex = 0;
            // The index change and the blocking fetch both run on a pool thread. The list is
            // scrolled on the UI thread afterwards so it starts at the top of the new page.
            var task = Task.Factory.StartNew(() =>
            {
                if (competitionSelectedIndex > 0)
                {
                    competitionSelectedIndex--;
                }

                if (selectedTabIndex == 1)
                {
                    GetActiveCompetition(0);
                }
                else if (selectedTabIndex == 2)
                {
                    GetCompletedCompetition(0);
                }
                else if (selectedTabIndex == 3)
                {
                    GetRankings(0);
                }

                Dispatcher.Invoke(() =>
                {
                    tbPagingIndex.Text = (pageIndex + 1).ToString();
                    if (selectedTabIndex == 1)
                    {
                        if (lvCompetition_Participants.Items.Count > 0)
                        {
                            lvCompetition_Participants.ScrollIntoView(lvCompetition_Participants.Items[0]);
                        }
                    }
                    else if (selectedTabIndex == 2)
                    {
                        if (lvCompetition_Winners.Items.Count > 0)
                        {
                            lvCompetition_Winners.ScrollIntoView(lvCompetition_Winners.Items[0]);
                        }
                    }
                    else if (selectedTabIndex == 3)
                    {
                        if (lvRanking_Participants.Items.Count > 0)
                        {
                            lvRanking_Participants.ScrollIntoView(lvRanking_Participants.Items[0]);
                        }
                    }
                });
            });

            // This continuation ignores the task's outcome and only hides the overlay, so an
            // exception here is not logged as it is on a tab change.
            task.ContinueWith(t =>
            {
                EnabledLoading = false;
            });
        }

        /// <summary>
        /// Moves to the next competition of the current tab and reloads its first page. The index
        /// only advances while it is below the last index, so on the last entry the same
        /// competition is reloaded. For example, with three active competitions the index goes 0,
        /// 1, 2 and then stays at 2.
        /// </summary>
        private void btnCompetition_Next_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EnabledLoading = true;
            var selectedTabIndex = tabCompetition.SelectedIndex;
            pageIndex = 0;

            var task = Task.Factory.StartNew(() =>
            {
                if (selectedTabIndex == 1)
                {
                    if (competitionSelectedIndex < activeCompetitions.Count - 1)
                    {
                        competitionSelectedIndex++;
                    }
                    GetActiveCompetition(0);
                }
                else if (selectedTabIndex == 2)
                {
                    if (competitionSelectedIndex < completedCompetitions.Count - 1)
                    {
                        competitionSelectedIndex++;
                    }
                    GetCompletedCompetition(0);
                }
                else if (selectedTabIndex == 3)
                {
                    if (competitionSelectedIndex < rankings.Count - 1)
                    {
                        competitionSelectedIndex++;
                    }
                    GetRankings(0);
                }

                Dispatcher.Invoke(() =>
                {
                    tbPagingIndex.Text = (pageIndex + 1).ToString(); if (selectedTabIndex == 1)
                    {
                        if (lvCompetition_Participants.Items.Count > 0)
                        {
                            lvCompetition_Participants.ScrollIntoView(lvCompetition_Participants.Items[0]);
                        }
                    }
                    else if (selectedTabIndex == 2)
                    {
                        if (lvCompetition_Winners.Items.Count > 0)
                        {
                            lvCompetition_Winners.ScrollIntoView(lvCompetition_Winners.Items[0]);
                        }
                    }
                    else if (selectedTabIndex == 3)
                    {
                        if (lvRanking_Participants.Items.Count > 0)
                        {
                            lvRanking_Participants.ScrollIntoView(lvRanking_Participants.Items[0]);
                        }
                    }
                });
            });

            task.ContinueWith(t =>
            {
                EnabledLoading = false;
            });
        }

        #endregion

        #region Active Competition

        /// <summary>
        /// Loads one page of participants for the active competition at competitionSelectedIndex
        /// and binds it. The service call blocks through Result, and every caller runs it inside a
        /// pool-thread job, with UI work marshalled through Dispatcher.Invoke. The fetched page
        /// replaces the Participants list on the cached competition, so the view model and the
        /// owner lookup only see the current page.
        /// </summary>
        private void GetActiveCompetition(int skip)
        {
            var ossOCode = SessionData.AccountModel.SessionOCode;
            // Where with an index picks the entry at competitionSelectedIndex. FirstOrDefault
            // returns null when that index is past the end, so the list must hold an entry there
            // before OCode is read.
            var selectedCompetition = activeCompetitions.Where((c, v) => v == competitionSelectedIndex).FirstOrDefault();
            var competitionOCode = selectedCompetition.OCode;

            selectedCompetition.Participants = competitionService.GetActiveParticipants(ossOCode, competitionOCode, pageSize, skip).Result;
            var startDate = selectedCompetition.StartDateUTC.ToLocalTime();
            var endDate = selectedCompetition.EndDateUTC.ToLocalTime();

            // BindingActiveCompetition resets the pager buttons, so it runs before they are shown
            // again below; reversing the order would hide them after they were set.
            Dispatcher.Invoke(() =>
            {
                ViewModel.SetActiveCompetition(selectedCompetition);
                BindingActiveCompetition();

                // bind date range
                if (startDate.Year != 9999 && endDate.Year != 9999)
                {
                    // Written only when neither date falls in year 9999; otherwise the range text
                    // keeps its previous value.
                    tbActiveCompetitionDateRange.Text = $"{startDate.ToString(StaticData.CompetitionFormatDate)} - {endDate.ToString(StaticData.CompetitionFormatDate)}";
                }

                // The pager and the no-participant panel are shown alternately: with no rows the
                // pager is hidden and the empty panel is shown.
                PagingElement.Visibility = selectedCompetition.Participants.Count > 0 ? Visibility.Visible : Visibility.Hidden;
                gridActiveCompetitionNoParticipant.Visibility = selectedCompetition.Participants.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

                // A full page is taken as a sign that more rows may follow. With a pageSize of 20,
                // a page of 20 rows shows Next while a page of 13 leaves it hidden. So when the
                // total is an exact multiple, the last page still offers Next and the following
                // page comes back empty.
                if (selectedCompetition.Participants.Count >= pageSize)
                {
                    btnPagingNext.Visibility = Visibility.Visible;
                }

                if (pageIndex > 0)
                {
                    btnPagingPrev.Visibility = Visibility.Visible;
                }

                // The owner is looked up only within the current page. ShowOwnerParticipants(0)
                // starts from the offsets the reset just zeroed, so it places the marker for a
                // list scrolled to the top.
                ViewModel.OwnerActive = selectedCompetition.Participants.FirstOrDefault(d => d.IsOwnerPlayer);
                if (ViewModel.OwnerActive != null && selectedCompetition.Participants.Count > 0)
                {
                    ShowOwnerParticipants(0);
                }
            });
        }

        /// <summary>
        /// Returns the first prize whose Position equals position, or null when none matches.
        /// </summary>
        private CompetitionPrize GetTopActivePrize(int position)
        {
            return ViewModel.SelectedActiveCompetition.Prize.Where(c => c.Position == position).FirstOrDefault();
        }

        /// <summary>
        /// Clears the active tab's prize and countdown text, hides the shared pager buttons, the
        /// competition arrows and both owner markers, and zeroes the scroll-tracking fields that
        /// all tabs share. It does not stop the countdown timer; BindingActiveCompetition replaces
        /// the timer and OnClosed disposes it. It touches controls, so it must run on the UI
        /// thread.
        /// </summary>
        private void ResetActiveCompetition()
        {
            tbActiveCompetition_TimeLeft.Text = "--:--:--";
            tbActive_1st_PrizeName.Text = string.Empty;
            tbActive_1st_AmountWin.Text = string.Empty;
            tbActive_2nd_PrizeName.Text = string.Empty;
            tbActive_2nd_AmountWin.Text = string.Empty;
            tbActive_3rd_PrizeName.Text = string.Empty;
            tbActive_3rd_AmountWin.Text = string.Empty;

            btnPagingNext.Visibility = Visibility.Hidden;
            btnPagingPrev.Visibility = Visibility.Hidden;
            gridNextActive.Visibility = Visibility.Collapsed;
            gridPrevActive.Visibility = Visibility.Collapsed;

            grid_OwnerActive_Bot.Visibility = Visibility.Hidden;
            grid_OwnerActive_Top.Visibility = Visibility.Hidden;

            totalItemsInView = 0;
            currentOffSet = 0;
            startHeight = 0;
            endHeight = 0;
            ViewModel.IsLessThanMinute = false;
        }

        /// <summary>
        /// Rebinds the active tab. It shows the arrow to the previous or next competition when one
        /// exists. Then, when the flag is set and a competition is selected, it starts the
        /// countdown and fills the top three prizes. With three competitions, index 0 shows only
        /// the next arrow, index 2 only the previous one, and a single competition shows neither.
        /// </summary>
        private void BindingActiveCompetition()
        {
            ResetActiveCompetition();

            if (competitionSelectedIndex < activeCompetitions.Count - 1)
            {
                gridNextActive.Visibility = Visibility.Visible;
            }
            if (competitionSelectedIndex > 0)
            {
                gridPrevActive.Visibility = Visibility.Visible;
            }

            if (ViewModel.ShowActiveCompetition && ViewModel.SelectedActiveCompetition != null)
            {
                var currency = ViewModel.SelectedActiveCompetition.CurrencyCode ?? string.Empty;
                var endDate = ViewModel.SelectedActiveCompetition.EndDateUTC.ToLocalTime();
                iconTimer.Visibility = Visibility.Visible;

                System.Action UpdateTimeLeft = () =>
                {
                    // Time left is the local end time minus the current local time, and it turns
                    // negative once the end has passed.
                    var timeLeft = new TimeSpan((endDate.Subtract(DateTime.Now).Ticks));
                    // True for any remainder up to one minute, including negative ones; the closed
                    // branch below clears it again.
                    ViewModel.IsLessThanMinute = timeLeft.TotalMinutes <= 1;
                    if (timeLeft.TotalSeconds >= 1)
                    {
                        // The plural is used only above one day, so 0 and 1 both read "day". For
                        // example, 1 day, 2 hours, 3 minutes and 4 seconds left shows as "1 day,
                        // 02:03:04".
                        var day = timeLeft.Days > 1 ? "days" : "day";
                        tbActiveCompetition_TimeLeft.Text = $"{timeLeft.Days} {day}, {timeLeft.Hours.ToString("00")}:{timeLeft.Minutes.ToString("00")}:{timeLeft.Seconds.ToString("00")}";
                    }
                    else
                    {
                        // Once less than one second remains, the timer is disposed, so the
                        // countdown stops and the closed message stays.
                        if (competitionTimer != null)
                        {
                            competitionTimer.Dispose();
                            competitionTimer = null;
                        }

                        iconTimer.Visibility = Visibility.Collapsed;
                        ViewModel.IsLessThanMinute = false;
                        tbActiveCompetition_TimeLeft.Text = "Competition is closed";
                    }
                };

                // Any earlier timer is disposed first so only one countdown runs after a rebind.
                if (competitionTimer != null)
                {
                    competitionTimer.Dispose();
                    competitionTimer = null;
                }

                // System.Threading.Timer calls back on a pool thread, at once and then every 1000
                // ms, so each tick is posted to the application dispatcher. The null check on
                // Application.Current covers ticks that arrive while the application shuts down.
                competitionTimer = new System.Threading.Timer((x) =>
                {
                    System.Windows.Application.Current?.Dispatcher.BeginInvoke(UpdateTimeLeft);
                }, null, 0, 1000);

                // A prize line shows its description when ShowAward is set, otherwise the currency
                // code, a space and the amount formatted with SessionData.BalanceFormat. A missing
                // currency leaves only the leading space, and a missing position leaves its two
                // text boxes empty.
                var prize1st = GetTopActivePrize(1);
                if (prize1st != null)
                {
                    tbActive_1st_PrizeName.Text = prize1st.PrizeName;
                    tbActive_1st_AmountWin.Text = prize1st.ShowAward ? prize1st.Description : $"{currency} {prize1st.Amount.ToString(SessionData.BalanceFormat)}";
                }
                var prize2nd = GetTopActivePrize(2);
                if (prize2nd != null)
                {
                    tbActive_2nd_PrizeName.Text = prize2nd.PrizeName;
                    tbActive_2nd_AmountWin.Text = prize2nd.ShowAward ? prize2nd.Description : $"{currency} {prize2nd.Amount.ToString(SessionData.BalanceFormat)}";
                }
                var prize3rd = GetTopActivePrize(3);
                if (prize3rd != null)
                {
                    tbActive_3rd_PrizeName.Text = prize3rd.PrizeName;
                    tbActive_3rd_AmountWin.Text = prize3rd.ShowAward ? prize3rd.Description : $"{currency} {prize3rd.Amount.ToString(SessionData.BalanceFormat)}";
                }
            }
        }

        #endregion

        #region Completed Competition

        /// <summary>
        /// Loads one page of winners for the completed competition at competitionSelectedIndex, in
        /// the same way as GetActiveCompetition. It does a blocking fetch on the calling pool
        /// thread and replaces the cached Winners list. The binding, date range, pager and owner
        /// marker are then set on the UI thread.
        /// </summary>
        private void GetCompletedCompetition(int skip)
        {
            var ossOCode = SessionData.AccountModel.SessionOCode;
            // An entry must exist at competitionSelectedIndex, since a null from FirstOrDefault
            // would fail on OCode.
            var selectedCompetition = completedCompetitions.Where((c, v) => v == competitionSelectedIndex).FirstOrDefault();
            var competitionOCode = selectedCompetition.OCode;

            selectedCompetition.Winners = competitionService.GetCompletedWinners(ossOCode, competitionOCode, pageSize, skip).Result;
            var startDate = selectedCompetition.StartDateUTC.ToLocalTime();
            var endDate = selectedCompetition.EndDateUTC.ToLocalTime();

            Dispatcher.Invoke(() =>
            {
                // Binding goes before the pager buttons are set because ResetCompletedCompetition
                // hides them.
                ViewModel.SetCompletedCompetition(selectedCompetition);
                BindingCompletedCompetition();

                // bind date range
                if (startDate.Year != 9999 && endDate.Year != 9999)
                {
                    tbCompletedCompetitionDateRange.Text = $"{startDate.ToString(StaticData.CompetitionFormatDate)} - {endDate.ToString(StaticData.CompetitionFormatDate)}";
                }

                PagingElement.Visibility = selectedCompetition.Winners.Count > 0 ? Visibility.Visible : Visibility.Hidden;
                gridCompletedCompetitionNoWinner.Visibility = selectedCompetition.Winners.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

                // As on the active tab, Next appears only when a full page of winners comes back.
                if (selectedCompetition.Winners.Count >= pageSize)
                {
                    btnPagingNext.Visibility = Visibility.Visible;
                }

                if (pageIndex > 0)
                {
                    btnPagingPrev.Visibility = Visibility.Visible;
                }

                // ShowOwnerWinner(0) places the marker for a list at the top, using the scroll
                // fields the reset just zeroed.
                ViewModel.OwnerComplete = selectedCompetition.Winners.FirstOrDefault(d => d.IsOwnerPlayer);
                if (ViewModel.OwnerComplete != null && selectedCompetition.Winners.Count > 0)
                {
                    ShowOwnerWinner(0);
                }
            });
        }

        /// <summary>
        /// Same lookup as GetTopActivePrize, for the selected completed competition.
        /// </summary>
        private CompetitionPrize GetTopCompletePrize(int position)
        {
            return ViewModel.SelectedCompletedCompetition.Prize.FirstOrDefault(c => c.Position == position);
        }

        /// <summary>
        /// Clears the completed tab's prizes and date range, hides the shared pager buttons, the
        /// competition arrows and the owner markers, and zeroes the shared scroll-tracking fields.
        /// </summary>
        private void ResetCompletedCompetition()
        {
            tbCompleted_1st_PrizeName.Text = string.Empty;
            tbCompleted_1st_AmountWin.Text = string.Empty;
            tbCompleted_2nd_PrizeName.Text = string.Empty;
            tbCompleted_2nd_AmountWin.Text = string.Empty;
            tbCompleted_3rd_PrizeName.Text = string.Empty;
            tbCompleted_3rd_AmountWin.Text = string.Empty;
            tbCompletedCompetitionDateRange.Text = string.Empty;

            btnPagingNext.Visibility = Visibility.Hidden;
            btnPagingPrev.Visibility = Visibility.Hidden;
            gridNextCompleted.Visibility = Visibility.Collapsed;
            gridPrevCompleted.Visibility = Visibility.Collapsed;

            grid_OwnerComplete_Top.Visibility = Visibility.Hidden;
            grid_OwnerComplete_Bot.Visibility = Visibility.Hidden;

            totalItemsInView = 0;
            currentOffSet = 0;
            startHeight = 0;
            endHeight = 0;
        }

        /// <summary>
        /// Shows the competition arrows by position in completedCompetitions. It then fills the
        /// three prize lines when the flag is set and a completed competition is selected;
        /// completed entries get no countdown.
        /// </summary>
        private void BindingCompletedCompetition()
        {
            ResetCompletedCompetition();

            if (competitionSelectedIndex < completedCompetitions.Count - 1)
            {
                gridNextCompleted.Visibility = Visibility.Visible;
            }
            if (competitionSelectedIndex > 0)
            {
                gridPrevCompleted.Visibility = Visibility.Visible;
            }

            if (ViewModel.ShowCompletedCompetition && ViewModel.SelectedCompletedCompetition != null)
            {
                var currency = ViewModel.SelectedCompletedCompetition.CurrencyCode ?? string.Empty;
                var prize1st = GetTopCompletePrize(1);

                if (prize1st != null)
                {
                    tbCompleted_1st_PrizeName.Text = prize1st.PrizeName;
                    tbCompleted_1st_AmountWin.Text = prize1st.ShowAward ? prize1st.Description : $"{currency} {prize1st.Amount.ToString(SessionData.BalanceFormat)}";
                }
                var prize2nd = GetTopCompletePrize(2);

                if (prize2nd != null)
                {
                    tbCompleted_2nd_PrizeName.Text = prize2nd.PrizeName;
                    tbCompleted_2nd_AmountWin.Text = prize2nd.ShowAward ? prize2nd.Description : $"{currency} {prize2nd.Amount.ToString(SessionData.BalanceFormat)}";
                }
                var prize3rd = GetTopCompletePrize(3);

                if (prize3rd != null)
                {
                    tbCompleted_3rd_PrizeName.Text = prize3rd.PrizeName;
                    tbCompleted_3rd_AmountWin.Text = prize3rd.ShowAward ? prize3rd.Description : $"{currency} {prize3rd.Amount.ToString(SessionData.BalanceFormat)}";
                }
            }
        }

        #endregion

        #region Rankings

        /// <summary>
        /// Clears the ranking tab's arrows, date range and owner markers, hides the shared pager
        /// buttons and zeroes the shared scroll-tracking fields.
        /// </summary>
        private void ResetRanking()
        {
            gridNextRanking.Visibility = Visibility.Collapsed;
            gridPrevRanking.Visibility = Visibility.Collapsed;
            btnPagingNext.Visibility = Visibility.Hidden;
            btnPagingPrev.Visibility = Visibility.Hidden;

            tbRankingDateRange.Text = string.Empty;

            grid_OwnerRanking_Bot.Visibility = Visibility.Hidden;
            grid_OwnerRanking_Top.Visibility = Visibility.Hidden;

            totalItemsInView = 0;
            currentOffSet = 0;
            startHeight = 0;
            endHeight = 0;
        }

        /// <summary>
        /// Loads one page of participants for the ranking at competitionSelectedIndex, blocking on
        /// the service call like the other Get methods. It then sets the binding, date range, pager
        /// and owner marker on the UI thread.
        /// </summary>
        private void GetRankings(int skip)
        {
            var ossOCode = SessionData.AccountModel.SessionOCode;
            var selectedRanking = rankings.Where((c, v) => v == competitionSelectedIndex).FirstOrDefault();
            var Code = selectedRanking.OCode;

            selectedRanking.Participants = competitionService.GetRankingParticipants(ossOCode, Code, pageSize, skip).Result;
            var startDate = selectedRanking.StartDateUTC.ToLocalTime();
            var endDate = selectedRanking.EndDateUTC.ToLocalTime();

            Dispatcher.Invoke(() =>
            {
                ViewModel.SetSelectedRanking(selectedRanking);
                // BindingRanking resets the pager buttons, so it has to run before they are set
                // below.
                BindingRanking();

                // bind date range
                if (startDate.Year != 9999 && endDate.Year != 9999)
                {
                    tbRankingDateRange.Text = $"{startDate.ToString(StaticData.CompetitionFormatDate)} - {endDate.ToString(StaticData.CompetitionFormatDate)}";
                }

                PagingElement.Visibility = selectedRanking.Participants.Count > 0 ? Visibility.Visible : Visibility.Hidden;
                gridRankingNoParticipant.Visibility = selectedRanking.Participants.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

                if (selectedRanking.Participants.Count >= pageSize)
                {
                    btnPagingNext.Visibility = Visibility.Visible;
                }

                if (pageIndex > 0)
                {
                    btnPagingPrev.Visibility = Visibility.Visible;
                }

                ViewModel.OwnerRanking = selectedRanking.Participants.FirstOrDefault(d => d.IsOwnerPlayer);
                if (ViewModel.OwnerRanking != null && selectedRanking.Participants.Count > 0)
                {
                    ShowOwnerRanking(0);
                }
            });
        }

        /// <summary>
        /// Only the previous and next arrows depend on position here; rankings carry no prizes or
        /// countdown.
        /// </summary>
        private void BindingRanking()
        {
            ResetRanking();

            if (competitionSelectedIndex < rankings.Count - 1)
            {
                gridNextRanking.Visibility = Visibility.Visible;
            }
            if (competitionSelectedIndex > 0)
            {
                gridPrevRanking.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region Common

        /// <summary>
        /// Advances one page on the current tab, raising pageIndex on the pool thread; skip is
        /// pageIndex times pageSize. With a pageSize of 20, leaving the first page gives pageIndex
        /// 1, skip 20 and the label 2. There is no upper bound here; the button and the Right key
        /// only act after a full page.
        /// </summary>
        private void btnPagingNext_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EnabledLoading = true;
            var selectedTabIndex = tabCompetition.SelectedIndex;
            var task = Task.Factory.StartNew(() =>
            {
                pageIndex++;
                int skip = pageIndex * pageSize;
                if (selectedTabIndex == 1)
                {
                    GetActiveCompetition(skip);

                }
                else if (selectedTabIndex == 2)
                {
                    GetCompletedCompetition(skip);

                }
                else if (selectedTabIndex == 3)
                {
                    GetRankings(skip);
                }

                Dispatcher.Invoke(() =>
                {
                    tbPagingIndex.Text = (pageIndex + 1).ToString();
                    if (selectedTabIndex == 1)
                    {
                        if (lvCompetition_Participants.Items.Count > 0)
                        {
                            lvCompetition_Participants.ScrollIntoView(lvCompetition_Participants.Items[0]);
                        }
                    }
                    else if (selectedTabIndex == 2)
                    {
                        if (lvCompetition_Winners.Items.Count > 0)
                        {
                            lvCompetition_Winners.ScrollIntoView(lvCompetition_Winners.Items[0]);
                        }
                    }
                    else if (selectedTabIndex == 3)
                    {
                        if (lvRanking_Participants.Items.Count > 0)
                        {
                            lvRanking_Participants.ScrollIntoView(lvRanking_Participants.Items[0]);
                        }
                    }

                });
            });

            task.ContinueWith(t =>
            {
                EnabledLoading = false;
            });
        }

        /// <summary>
        /// Steps back one page unless already on the first. On the first page the job does nothing
        /// but still hides the overlay. From page 3, pageIndex goes from 2 to 1 and skip becomes
        /// pageSize.
        /// </summary>
        private void btnPagingPrev_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EnabledLoading = true;
            var selectedTabIndex = tabCompetition.SelectedIndex;
            var ossOCode = SessionData.AccountModel.SessionOCode;
            var task = Task.Factory.StartNew(() =>
            {
                if (pageIndex > 0)
                {
                    pageIndex--;
                    int skip = pageIndex * pageSize;
                    if (selectedTabIndex == 1)
                    {
                        GetActiveCompetition(skip);

                    }
                    else if (selectedTabIndex == 2)
                    {
                        GetCompletedCompetition(skip);

                    }
                    else if (selectedTabIndex == 3)
                    {
                        GetRankings(skip);
                    }

                    Dispatcher.Invoke(() =>
                    {
                        tbPagingIndex.Text = (pageIndex + 1).ToString();
                        if (selectedTabIndex == 1)
                        {
                            if (lvCompetition_Participants.Items.Count > 0)
                            {
                                lvCompetition_Participants.ScrollIntoView(lvCompetition_Participants.Items[0]);
                            }
                        }
                        else if (selectedTabIndex == 2)
                        {
                            if (lvCompetition_Winners.Items.Count > 0)
                            {
                                lvCompetition_Winners.ScrollIntoView(lvCompetition_Winners.Items[0]);
                            }
                        }
                        else if (selectedTabIndex == 3)
                        {
                            if (lvRanking_Participants.Items.Count > 0)
                            {
                                lvRanking_Participants.ScrollIntoView(lvRanking_Participants.Items[0]);
                            }
                        }
                    });
                }
            });

            task.ContinueWith(t =>
            {
                EnabledLoading = false;
            });
        }

        /// <summary>
        /// Updates the owner marker on each scroll of the winners list, but only when there are
        /// rows and an owner row was found on this page.
        /// </summary>
        private void lvCompetition_Winners_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (lvCompetition_Winners.Items.Count > 0 && ViewModel.OwnerComplete != null)
            {
                ShowOwnerWinner(e.VerticalOffset);
            }
        }

        /// <summary>
        /// Decides whether the owner's row lies above, below or inside the rows assumed visible,
        /// and shows the top marker, the bottom marker or neither. The list is taken to show 7
        /// rows, so a row is ActualHeight / 7 high. The offset change is multiplied by that height,
        /// treating the vertical offset as a count of rows. Example: with ActualHeight 350 a row is
        /// 50, and an owner at index 10 sits at 500. From a fresh reset at offset 0 the window
        /// spans 0 to 350, so the bottom marker shows; scrolling to offset 4 moves it to 200–550
        /// and both markers hide.
        /// </summary>
        private void ShowOwnerWinner(double verticalOffset)
        {
            int indexRow = ViewModel.SelectedCompletedCompetition.Winners.IndexOf(ViewModel.OwnerComplete);
            totalItemsInView = 7;
            double offsetDelta = verticalOffset - currentOffSet;
            double actualItemHeight = lvCompetition_Winners.ActualHeight / totalItemsInView;
            double distanceToScroll = offsetDelta * actualItemHeight;
            double currentRow = indexRow * actualItemHeight;
            currentOffSet = verticalOffset;

            // startHeight carries over between calls, so it depends on currentOffSet staying in
            // step with it; the Reset methods zero both together.
            startHeight += distanceToScroll;
            endHeight = actualItemHeight * totalItemsInView + startHeight;

            // A row whose top edge is at or above the window's top counts as above it, and one
            // whose top edge is at or below the window's bottom counts as below it.
            if (currentRow <= startHeight)
            {
                grid_OwnerComplete_Top.Visibility = Visibility.Visible;
                grid_OwnerComplete_Bot.Visibility = Visibility.Hidden;
            }
            else if (currentRow >= endHeight)
            {
                grid_OwnerComplete_Top.Visibility = Visibility.Hidden;
                grid_OwnerComplete_Bot.Visibility = Visibility.Visible;
            }
            else
            {
                grid_OwnerComplete_Top.Visibility = Visibility.Hidden;
                grid_OwnerComplete_Bot.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same guard as for the winners list, using the owner found on the current page of active
        /// participants.
        /// </summary>
        private void lvCompetition_Participants_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (lvCompetition_Participants.Items.Count > 0 && ViewModel.OwnerActive != null)
            {
                ShowOwnerParticipants(e.VerticalOffset);
            }
        }

        /// <summary>
        /// Same calculation as ShowOwnerWinner for the active participants list, also assuming 7
        /// visible rows.
        /// </summary>
        private void ShowOwnerParticipants(double verticalOffset)
        {
            int indexRow = ViewModel.SelectedActiveCompetition.Participants.IndexOf(ViewModel.OwnerActive);
            totalItemsInView = 7;
            double offsetDelta = verticalOffset - currentOffSet;
            double actualItemHeight = lvCompetition_Participants.ActualHeight / totalItemsInView;
            double distanceToScroll = offsetDelta * actualItemHeight;
            double currentRow = indexRow * actualItemHeight;
            currentOffSet = verticalOffset;

            startHeight += distanceToScroll;
            endHeight = actualItemHeight * totalItemsInView + startHeight;

            if (currentRow <= startHeight)
            {
                grid_OwnerActive_Top.Visibility = Visibility.Visible;
                grid_OwnerActive_Bot.Visibility = Visibility.Hidden;
            }
            else if (currentRow >= endHeight)
            {
                grid_OwnerActive_Top.Visibility = Visibility.Hidden;
                grid_OwnerActive_Bot.Visibility = Visibility.Visible;
            }
            else
            {
                grid_OwnerActive_Top.Visibility = Visibility.Hidden;
                grid_OwnerActive_Bot.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same guard for the ranking list.
        /// </summary>
        private void lvRanking_Participants_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (lvRanking_Participants.Items.Count > 0 && ViewModel.OwnerRanking != null)
            {
                ShowOwnerRanking(e.VerticalOffset);
            }
        }


        /// <summary>
        /// Same calculation as ShowOwnerWinner, but the ranking list is taken to show 11 rows. With
        /// ActualHeight 440 a row is 40, so an owner at index 12 sits at 480, just past a fresh
        /// window of 0 to 440, and the bottom marker shows.
        /// </summary>
        private void ShowOwnerRanking(double verticalOffset)
        {
            int indexRow = ViewModel.SelectedRanking.Participants.IndexOf(ViewModel.OwnerRanking);

            totalItemsInView = 11;
            double offsetDelta = verticalOffset - currentOffSet;
            double actualItemHeight = lvRanking_Participants.ActualHeight / totalItemsInView;
            double distanceToScroll = offsetDelta * actualItemHeight;
            double currentRow = indexRow * actualItemHeight;
            currentOffSet = verticalOffset;

            startHeight += distanceToScroll;
            endHeight = actualItemHeight * totalItemsInView + startHeight;

            if (currentRow <= startHeight)
            {
                grid_OwnerRanking_Top.Visibility = Visibility.Visible;
                grid_OwnerRanking_Bot.Visibility = Visibility.Hidden;
            }
            else if (currentRow >= endHeight)
            {
                grid_OwnerRanking_Top.Visibility = Visibility.Hidden;
                grid_OwnerRanking_Bot.Visibility = Visibility.Visible;
            }
            else
            {
                grid_OwnerRanking_Top.Visibility = Visibility.Hidden;
                grid_OwnerRanking_Bot.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region "Loading"

        /// <summary>
        /// Write-only switch for the loading overlay. Both branches go through Dispatcher.Invoke,
        /// so it can be set from pool-thread continuations. True starts the sbImageLoading
        /// storyboard on activeLoading and shows grdLoading; false stops it and collapses the grid.
        /// FindResource throws if the storyboard key is absent.
        /// </summary>
        private bool EnabledLoading
        {
            set
            {
                if (value)
                {
                    Dispatcher.Invoke(() =>
                    {
                        var storyboard = FindResource("sbImageLoading") as Storyboard;
                        Storyboard.SetTarget(storyboard, activeLoading);
                        storyboard.Begin();
                        grdLoading.Visibility = Visibility.Visible;
                    });
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        Storyboard storyboard = FindResource("sbImageLoading") as Storyboard;
                        storyboard.Stop();
                        grdLoading.Visibility = Visibility.Collapsed;
                    });
                }
            }
        }

        /// <summary>
        /// Resolved from the service locator on every access rather than kept in a field.
        /// </summary>
        private ICompetitionService competitionService => ServiceLocator.Current.GetInstance<ICompetitionService>();
        #endregion

        /// <summary>
        /// Left and Right turn pages instead of moving between tabs. The event is marked handled
        /// whether or not the matching pager button is visible, and the click handlers are called
        /// with null event args, which they never read.
        /// </summary>
        private void tabCompetition_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                if (btnPagingNext.Visibility == Visibility.Visible)
                {
                    btnPagingNext_MouseLeftButtonDown(sender, null);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                if (btnPagingPrev.Visibility == Visibility.Visible)
                {
                    btnPagingPrev_MouseLeftButtonDown(sender, null);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Restricts the page box to the keys listed below by marking every other key handled, and
        /// on Enter jumps to the typed page.
        /// </summary>
        private void tbPagingIndex_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var key = (int)e.Key;
            // 34- 43: number keys 
            // 74- 83: Num Pad 
            // 6: Enter, 2: Back, 32: Delete, 25: Right, 23: Left
            e.Handled = !((key >= 34 && key <= 43) || (key >= 74 && key <= 83)
                   || key == 6 || key == 2 || key == 32 || key == 25 || key == 23);

            // Only Enter with some text triggers the jump; an empty box does nothing.
            if (e.Key == Key.Return && !string.IsNullOrWhiteSpace(tbPagingIndex.Text))
            {
                EnabledLoading = true;
                var selectedTabIndex = tabCompetition.SelectedIndex;
                var task = Task.Factory.StartNew(() =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        // The text is read on the UI thread. int.Parse throws for a number too
                        // large for an int, which faults the job, but the continuation still hides
                        // the overlay.
                        pageIndex = int.Parse(tbPagingIndex.Text);
                    });

                    // Page numbers start at 1, so anything below 1 becomes 1 before the decrement
                    // makes it zero-based. Typing 3 gives pageIndex 2 and skip 2 * pageSize, and
                    // typing 0 gives the first page. A number past the last page fetches an empty
                    // list, which hides the pager and shows the tab's no-participant or no-winner
                    // panel.
                    if (pageIndex <= 1)
                    {
                        pageIndex = 1;
                    }

                    pageIndex--;
                    int skip = pageIndex * pageSize;
                    if (selectedTabIndex == 1)
                    {
                        GetActiveCompetition(skip);

                    }
                    else if (selectedTabIndex == 2)
                    {
                        GetCompletedCompetition(skip);

                    }
                    else if (selectedTabIndex == 3)
                    {
                        GetRankings(skip);
                    }

                    Dispatcher.Invoke(() =>
                    {
                        tbPagingIndex.Text = (pageIndex + 1).ToString();
                        if (selectedTabIndex == 1)
                        {
                            if (lvCompetition_Participants.Items.Count > 0)
                            {
                                lvCompetition_Participants.ScrollIntoView(lvCompetition_Participants.Items[0]);
                            }
                        }
                        else if (selectedTabIndex == 2)
                        {
                            if (lvCompetition_Winners.Items.Count > 0)
                            {
                                lvCompetition_Winners.ScrollIntoView(lvCompetition_Winners.Items[0]);
                            }
                        }
                        else if (selectedTabIndex == 3)
                        {
                            if (lvRanking_Participants.Items.Count > 0)
                            {
                                lvRanking_Participants.ScrollIntoView(lvRanking_Participants.Items[0]);
                            }
                        }
                    });
                });

                task.ContinueWith(t =>
                {
                    EnabledLoading = false;
                });
            }
        }
    }
}
