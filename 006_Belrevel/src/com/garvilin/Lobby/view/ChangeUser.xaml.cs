/*
 * A WPF popup that edits the player's name, colour, level, status, link and optionally password,
 * and is its own binding source. Init fills the level list from the input methods, with an
 * automatic entry first, and fills the status list from LobbyConfig, preselecting the stored
 * choices. Text, password and selection events all end in UpdateProperty, which makes the UI
 * re-read IsExecuteEnabled and so refresh Error. OnExecute copies the edited values into
 * LobbyConfig and Client, awaits the GameInfo update, sends Change, closes the popup, shows a
 * message and finally invokes OnComplete. Client and a selected Level must be non-null before
 * OnExecute runs, since both are dereferenced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using com.garvilin.Common.Primitive;
using com.garvilin.Common.Resource;
using com.garvilin.Common.UI;
using com.garvilin.WeatherTyping.model;
using com.garvilin.WeatherTyping.model.input;
using com.garvilin.Lobby.game;
using InputMethod = com.garvilin.WeatherTyping.model.input.InputMethod;


namespace com.garvilin.Lobby.view
{
    /// <summary>
    /// プレーヤ情報変更ポップアップ
    /// </summary>
    public partial class ChangeUser : CustomPopup, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// One row of the level combo box: Label is the shown text, and Author plus Name identify
        /// an input method; the automatic entry has both empty.
        /// </summary>
        public class DisplayLevel
        {
            public string Name
            {
                get;
                set;
            }
            public string Author
            {
                get;
                set;
            }
            public string Label
            {
                get;
                set;
            }
        };

        public delegate void CompleteCallback();

        /// <summary>
        /// Invoked at the very end of OnExecute, after the popup is closed and the information
        /// message has been awaited.
        /// </summary>
        public CompleteCallback OnComplete;

        /// <summary>
        /// Backs PlayerName; assigning the field directly raises no PropertyChanged.
        /// </summary>
        public string _playerName = "";
        protected Color _playerColor;
        /// <summary>
        /// レベルの候補
        /// </summary>
        private ObservableCollection<DisplayLevel> _levelitems = new ObservableCollection<DisplayLevel>();
        private DisplayLevel _level;
        protected string _playerStatus;
        /// <summary>
        /// ステータスの候補
        /// </summary>
        private ObservableCollection<Status> _statusItem=new ObservableCollection<Status>();
        private bool _isLobby;
        private bool _isChangePassword;
        public string _playerLink = "";
        private string _error;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        public ChangeUser()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this popup's own properties.
            DataContext = this;
        }

        /// <summary>
        /// Rebuilds both candidate lists in place and selects the entries that match the stored
        /// configuration.
        /// </summary>
        public void Init()
        {
            LevelItems.Clear();
            DisplayLevel selected = null;
            //
            // 難易度
            //
            LevelItems.Add(new DisplayLevel()
            {
                Label = ResourceManager.Instance.GetString("OptionLevelAuto"),
                Name = "",
                Author = ""
            });
            // Sorts a copy by Name, then by Version descending: for x.Version 3 and y.Version 1
            // the result is 1 - 3 = -2, so the higher version comes first.
            List<InputMethod> sorts = InputMethodFactory.InputMethods.ToList();
            sorts.Sort((InputMethod x, InputMethod y) =>
            {
                int result = String.Compare(x.Name, y.Name);
                if (result == 0)
                {
                    result = y.Version - x.Version;
                }
                return result;
            });
            foreach (InputMethod im in sorts)
            {
                // Keeps only the first entry for each Author and Name pair, so several versions of
                // one method show as a single row.
                if (LevelItems.Where((x) => x.Author == im.Author && x.Name == im.Name).Count() <= 0)
                {
                    DisplayLevel item = new DisplayLevel()
                    {
                        Label = im.Author + ":" + im.Name,
                        Author = im.Author,
                        Name = im.Name
                    };
                    LevelItems.Add(item);
                    // Remembers the row that matches the level saved in LobbyConfig, so it can be
                    // reselected below.
                    if (LobbyConfig.Instance.LevelName == item.Name && LobbyConfig.Instance.LevelAuthor == item.Author)
                    {
                        selected = item;
                    }
                }
            }

            if (selected == null)
            {
                // With no stored match, index 0 is the automatic entry added first.
                _levelbox.SelectedIndex = 0;
            }
            else
            {
                _levelbox.SelectedValue = selected;
            }

            //
            // ステータス
            //
            string select = PlayerStatus;
            StatusItem.Clear();
            Status status = null;
            foreach (Status check in LobbyConfig.Instance.Statuses)
            {
                StatusItem.Add(check);
                // This match is exact and case-sensitive. If nothing matches, no item is selected
                // here, unlike OnExecute's case-insensitive check.
                if (check.Label == select)
                {
                    status = check;
                }
            }
            if (status != null)
            {
                _statusbox.SelectedItem = status;
            }
        }

        /// <summary>
        /// Setting this replaces the whole collection and notifies the binding; Init clears and
        /// refills the current collection instead.
        /// </summary>
        public ObservableCollection<DisplayLevel> LevelItems
        {
            set
            {
                _levelitems = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("LevelItems"));
            }
            get
            {
                return _levelitems;
            }
        }

        /// <summary>
        /// Filled from _levelbox.SelectedItem in OnChangeText, so it is null when nothing is
        /// selected.
        /// </summary>
        public DisplayLevel Level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Level"));
            }
        }

        public string PlayerName
        {
            get
            {
                return _playerName;
            }
            set
            {
                _playerName = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("PlayerName"));
            }
        }

        public Color PlayerColor
        {
            get
            {
                return _playerColor;
            }
            set
            {
                _playerColor = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("PlayerColor"));
            }
        }

        public string PlayerStatus
        {
            get
            {
                return _playerStatus;
            }
            set
            {
                _playerStatus = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("PlayerStatus"));
            }
        }

        public bool IsLobby
        {
            get
            {
                return _isLobby;
            }
            set
            {
                _isLobby = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLobby"));
            }
        }

        /// <summary>
        /// The getter ANDs the flag with IsLobby, so with the flag on but IsLobby false it returns
        /// false and validation skips the password checks. Setting IsLobby raises only "IsLobby".
        /// </summary>
        public bool IsChangePassword
        {
            get
            {
                return IsLobby && _isChangePassword;
            }
            set
            {
                _isChangePassword = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsChangePassword"));
            }
        }

        public ObservableCollection<Status> StatusItem
        {
            set
            {
                _statusItem = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("StatusItem"));
            }
            get
            {
                return _statusItem;
            }
        }

        /// <summary>
        /// Reads and writes the PasswordBox directly, with no change notification;
        /// OnPasswordChanged triggers revalidation instead.
        /// </summary>
        public string PlayerPassword
        {
            get
            {
                return _password.Password;
            }
            set
            {
                _password.Password = value;
            }
        }

        public string PlayerPasswordConfirm
        {
            get
            {
                return _passwordConfirm.Password;
            }
            set
            {
                _passwordConfirm.Password = value;
            }
        }

        public string PlayerLink
        {
            get
            {
                return _playerLink;
            }
            set
            {
                _playerLink = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("PlayerLink"));
            }
        }

        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Error"));
            }
        }

        public LobbyCS Client
        {
            get;
            set;
        }

        /// <summary>
        /// 入力のチェック
        /// </summary>
        public bool IsExecuteEnabled
        {
            // The checks run in order and the first failure wins, with Error set as a side effect.
            // Example: name "a", password change on, password "x", confirm "y" gives
            // ErrorPlayerPasswordMatch. On success Error is cleared.
            get
            {
                // 名前
                if (PlayerName == string.Empty)
                {
                    Error = ResourceManager.Instance.GetString("ErrorPlayerName");
                    return false;
                }

                if (IsChangePassword)
                {
                    // パスワード
                    if (PlayerPassword == string.Empty)
                    {
                        Error = ResourceManager.Instance.GetString("ErrorPlayerPassword");
                        return false;
                    }
                    if (PlayerPasswordConfirm == string.Empty)
                    {
                        Error = ResourceManager.Instance.GetString("ErrorPlayerPasswordConfirm");
                        return false;
                    }
                    if (PlayerPasswordConfirm != PlayerPassword)
                    {
                        Error = ResourceManager.Instance.GetString("ErrorPlayerPasswordMatch");
                        return false;
                    }
                }
                Error = "";
                return true;
            }
        }

        /// <summary>
        /// Raises only "IsExecuteEnabled", dispatched through UIDispatcher.UIDispatch; re-reading
        /// it re-runs validation and updates Error.
        /// </summary>
        protected void UpdateProperty()
        {
            UIDispatcher.UIDispatch(() =>
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsExecuteEnabled"));
            });
        }

        protected void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateProperty();
        }

        protected void OnPlayerColor(object sender, MouseButtonEventArgs e)
        {
            // The picker is disposed when the using block ends, whether or not a colour was
            // chosen.
            using (ColorPicker picker = new ColorPicker())
            {
                picker.Selected = PlayerColor;
                // Keeps the popup open while the modal picker takes focus; it is reset afterwards.
                this.StaysOpen = true;
                // Only an explicit true result applies the colour, so cancelling keeps the old
                // one.
                if (picker.Show(App.Current.MainWindow) == true)
                {
                    PlayerColor = picker.Selected;
                }
                this.StaysOpen = false;
            }
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            UpdateProperty();
        }

        /// <summary>
        /// Does not validate by itself; the Enter path in OnKey checks IsExecuteEnabled before
        /// calling it.
        /// </summary>
        protected async void OnExecute(object sender, RoutedEventArgs e)
        {
            // Pulls the current combo box text and selection into PlayerStatus and Level before
            // they are saved.
            OnChangeText(null, null);
            LobbyConfig.Instance.LevelName = Level.Name;
            LobbyConfig.Instance.LevelAuthor = Level.Author;
            LobbyConfig.Instance.PlayerName = PlayerName;
            Client.PlayerName = PlayerName;
            LobbyConfig.Instance.PlayerPassword = PlayerPassword;
            LobbyConfig.Instance.PlayerPasswordConfirm = PlayerPasswordConfirm;
            LobbyConfig.Instance.PlayerColor = PlayerColor;
            LobbyConfig.Instance.PlayerLink = PlayerLink;
            // The check ignores case. Example: with "Away" stored, typing "away" adds nothing; a
            // new label is appended to StatusItem as a non-default status.
            if (LobbyConfig.Instance.Statuses.Where((x) => x.Label.Equals(PlayerStatus, StringComparison.InvariantCultureIgnoreCase)).Count() == 0)
            {
                StatusItem.Add(new Status() { Label = PlayerStatus, IsDefault = false });
            }
            // The config list becomes a copy of StatusItem, including deletions made through
            // OnDeleteStatus.
            LobbyConfig.Instance.Statuses.Clear();
            LobbyConfig.Instance.Statuses.AddRange(StatusItem);
            // GameInfo is updated from the config first; Change then reads its Version and
            // PlayerInfo.
            await GameInfo.Instance.Update(LobbyConfig.Instance);

            Client.ClientInstance.Change(GameInfo.Instance.Version.ToString(), PlayerName, PlayerName, PlayerPassword, PlayerColor, PlayerStatus, GameInfo.Instance.PlayerInfo, PlayerLink);

            // The popup is closed before the information message is awaited.
            if (IsOpen == true)
            {
                IsOpen = false;
            }
            await MainWindow.Instance.OnInformation(ResourceManager.Instance.GetString("LobbyChanged"));

            OnComplete?.Invoke();
        }

        /// <summary>
        /// True only while one of the two password boxes has keyboard focus.
        /// </summary>
        public bool IsEdit()
        {
            if (_password.IsFocused)
            {
                return true;
            }
            if (_passwordConfirm.IsFocused)
            {
                return true;
            }
            return false;
        }

        private void OnKey(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter executes only when validation passes. OnExecute is async void, so it is
                // not awaited here.
                case Key.Return:
                    if (IsExecuteEnabled)
                        OnExecute(null, null);
                    break;
                case Key.Escape:
                    // Escape closes the popup and marks the key as handled.
                    this.IsOpen = false;
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// The shared refresh step for text and selection changes: it copies the status text and
        /// the selected level, then revalidates.
        /// </summary>
        private void OnChangeText(object sender, TextChangedEventArgs e)
        {
            PlayerStatus = _statusbox.Text;
            Level = _levelbox.SelectedItem as DisplayLevel;
            UpdateProperty();
        }

        private void OnLevelChanged(object sender, SelectionChangedEventArgs e)
        {
            OnChangeText(null, null);
        }

        private void OnStatusChanged(object sender, SelectionChangedEventArgs e)
        {
            OnChangeText(null, null);
        }

        private void OnPasswordOn(object sender, RoutedEventArgs e)
        {
            // Switching the password change on or off changes which checks IsExecuteEnabled runs,
            // so validation is refreshed.
            IsChangePassword = true;
            UpdateProperty();
        }

        private void OnPasswordOff(object sender, RoutedEventArgs e)
        {
            IsChangePassword = false;
            UpdateProperty();
        }

        private void OnDeleteStatus(object sender, RoutedEventArgs e)
        {
            // Each delete button's Tag holds its Status.
            Button button = sender as Button;
            // The status is removed from both the config and the shown list right away, without
            // waiting for OnExecute.
            LobbyConfig.Instance.Statuses.Remove((Status)button.Tag);
            StatusItem.Remove((Status)button.Tag);
        }
    }
}
