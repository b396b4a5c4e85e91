/*
 * Shows a lobby preferences popup that lists editable settings (idle time, keyword and ignore
 * lists, open-port mode, language) built from LobbyConfig, and writes the edited values back to
 * LobbyConfig when OK is clicked. The page is its own binding source, and only the Description
 * property notifies. Choosing an entry shows its description, plus the description of the option
 * chosen in its combo. Setting the open-port combo to anything other than "keep" checks the
 * firewall rules, and any that are open are closed by an elevated helper process. OnCommand finds
 * entries by the IDs the constructor gives them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using com.garvilin.Common.Log;
using com.garvilin.Common.Net;
using com.garvilin.Common.Resource;
using com.garvilin.Common.UI;
using com.garvilin.Lobby.game;

namespace com.garvilin.Lobby.view
{
    public partial class PagePreference : CustomPopup, INotifyPropertyChanged, IKeyboardListener
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bound menu list. OnCommand looks up "Keyword", "Ignore", "Idle" and "OpenPort" with
        /// First(), so each of those IDs must be present or saving throws
        /// InvalidOperationException.
        /// </summary>
        public ObservableCollection<MenuItemBase> PreferenceMenus { get; set; }

        /// <summary>
        /// Shown in the description pane. The setter raises PropertyChanged on every assignment,
        /// even when the text is unchanged, so the binding always refreshes.
        /// </summary>
        public string Description {
            get { return this._description; }
            set {
                this._description = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Description"));
                }
            }
        }
        private string _description = "";        

        public PagePreference()
        {
            this.InitializeComponent();

            this.DataContext = this; // Window側からプロパティを見るため。

            // Restores the splitter layout from saved sizes. OnSplitterUpdate saves it again
            // whenever the size changes.
            LobbyConfig.Instance.SizeManager.SplitterInit(this.Preference);

            ///////////////////////////////
            // メニュー初期化

            // Idle
            ObservableCollection<MenuItemComboBox.Item> idleTimes = new ObservableCollection<MenuItemComboBox.Item>();
            MenuItemComboBox.Item selectedIdleTime = null;
            // Adds options "0" through "10" and preselects the one equal to IdleTime. If IdleTime
            // is outside 0..10, selectedIdleTime stays null, and reading its Name in the Idle
            // entry throws NullReferenceException.
            for (int i = 0; i <= 10; i++)
            {
                var item = new MenuItemComboBox.Item()
                {
                    Name = i.ToString()
                };

                if (i == LobbyConfig.Instance.IdleTime)
                {
                    selectedIdleTime = item;
                }
                idleTimes.Add(item);
            }

            // LobbyServerOPenPort
            ObservableCollection<MenuItemComboBox.Item> openPorts = new ObservableCollection<MenuItemComboBox.Item>();
            openPorts.Add(new MenuItemComboBox.Item()
            {
                Name = ResourceManager.Instance.GetString("PreferenceOpenPortNotOpen")
            });
            openPorts.Add(new MenuItemComboBox.Item()
            {
                Name = ResourceManager.Instance.GetString("PreferenceOpenPortKeep")
            });
            // Uses the OpenPortMode value directly as a list index, so the two items above must
            // stay in the enum's numeric order. Any value other than 0 or 1 throws
            // ArgumentOutOfRangeException.
            MenuItemComboBox.Item selectedOpenPort = openPorts[(int)LobbyConfig.Instance.OpenPort];

            // Language
            ObservableCollection<MenuItemComboBox.Item> languages = new ObservableCollection<MenuItemComboBox.Item>();

            languages.Add(new MenuItemComboBox.Item()
            {
                Name = ResourceManager.Instance.GetString("PreferenceLanguageJapanese")
            });
            languages.Add(new MenuItemComboBox.Item()
            {
                Name = ResourceManager.Instance.GetString("PreferenceLanguageEnglish")
            });
            MenuItemComboBox.Item selectedLanguage = null;
            // Language is stored as the localized display name, so it is matched by text. If no
            // name matches exactly once, selectedLanguage stays null and building the Language
            // entry throws.
            var found = from x in languages.Cast<MenuItemComboBox.Item>()
                        where x.Name == LobbyConfig.Instance.Language
                        select x;
            if (found.Count() == 1)
            {
                selectedLanguage = found.First();
            }

            // Keywords
            ObservableCollection<ISmartListItem> smartKeywords = new ObservableCollection<ISmartListItem>();
            // Wraps each keyword in a StringItem. OnCommand casts Contents back to StringItem, so
            // items added by the editor must also be StringItem.
            foreach (string keyword in LobbyConfig.Instance.Keywords)
            {
                smartKeywords.Add(new StringItem() { Content = keyword });
            }

            // Ignors
            ObservableCollection<ISmartListItem> smartIgnores = new ObservableCollection<ISmartListItem>();
            foreach (string ignore in LobbyConfig.Instance.Ignores)
            {
                smartIgnores.Add(new StringItem() { Content = ignore });
            }

            ObservableCollection<MenuItemBase> serverMenus = new ObservableCollection<MenuItemBase>();
            // ComboChanged points at OnPreferenceSelected, so a combo change both refreshes the
            // description and can start DeletePort.
            serverMenus.Add(new MenuItemComboBox()
            {
                ID = "Idle",
                Name = ResourceManager.Instance.GetString("PreferenceIdleTime"),
                Description = ResourceManager.Instance.GetString("PreferenceIdleTimeDescription"),
                Items = idleTimes,
                Selected = selectedIdleTime,
                ComboChanged = OnPreferenceSelected,
                Text = selectedIdleTime.Name
            });

            serverMenus.Add(new MenuItemMultiEdit()
            {
                ID = "Keyword",
                Name = ResourceManager.Instance.GetString("PreferenceKeywords"),
                Description = ResourceManager.Instance.GetString("PreferenceKeywordsDescription"),
                Contents = smartKeywords
            });

            serverMenus.Add(new MenuItemMultiEdit()
            {
                ID = "Ignore",
                Name = ResourceManager.Instance.GetString("PreferenceIgnores"),
                Description = ResourceManager.Instance.GetString("PreferenceIgnoresDescription"),
                Contents = smartIgnores
            });

            // The format string receives the lobby port as {0} and the game port as {1}.
            serverMenus.Add(new MenuItemComboBox()
            {
                ID = "OpenPort",
                Name = ResourceManager.Instance.GetString("PreferenceOpenPort"),
                Description = string.Format(ResourceManager.Instance.GetString("PreferenceOpenPortDescription"),
                                            LobbyServer.LobbyPort,
                                            GameInfo.Instance.Port),
                Items = openPorts,
                Selected = selectedOpenPort,
                ComboChanged = OnPreferenceSelected,
                Text = selectedOpenPort.Name
            });

            serverMenus.Add(new MenuItemComboBox()
            {
                ID = "Language",
                Name = ResourceManager.Instance.GetString("PreferenceMenuLanguage"),
                Description = ResourceManager.Instance.GetString("PreferenceMenuLanguageDescription"),
                Items = languages,
                Selected = selectedLanguage,
                ComboChanged = OnPreferenceSelected,
                Text = selectedLanguage.Name
            });

            this.PreferenceMenus = serverMenus;
        }

		/// <summary>
		/// One firewall rule to check. needToProc is set by DeletePort when the rule is found open,
		/// and only those rules are passed to the helper.
		/// </summary>
		private class PortInfo
		{
            public string fwname
            {
                get;
                set;
            }
            public string filename
            {
                get;
                set;
            }
            public string port
            {
                get;
                set;
            }
            public bool needToProc
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Checks four program/port pairs against the firewall. If any is open, it hides the popup,
        /// shows an information message, and runs an elevated helper with one /closeport argument
        /// pair per open rule. The popup is shown again afterwards. Callers do not await it.
        /// </summary>
        async private void DeletePort()
        {
            List<PortInfo> infos = new List<PortInfo>();
            infos.Add(new PortInfo()
            {
                fwname = "WeatherTyping",
                filename = "WeatherTyping.exe",
                port = "56730",
            });
            infos.Add(new PortInfo()
            {
                fwname = "WeatherTyping",
                filename = "WeatherTyping.exe",
                port = "56731-56738",
            });
            // Covers the running executable itself with the lobby server port.
            infos.Add(new PortInfo()
            {
                fwname = GameInfo.Instance.AppName + ResourceManager.Instance.GetString("FirewallPostfix"),
                filename = Path.GetFileName(Assembly.GetEntryAssembly().Location),
                port = LobbyServer.LobbyPort.ToString(),
            });
            infos.Add(new PortInfo()
            {
                fwname = GameInfo.Instance.AppName,
                filename = GameInfo.Instance.FileName,
                port = GameInfo.Instance.Port.ToString(),
            });

            // Every filename is joined to the directory of the entry assembly, so the firewall
            // check and the helper both expect the files to sit beside the lobby executable.
            var currentProcess = Assembly.GetEntryAssembly().Location;
            string filepath = Path.GetDirectoryName(currentProcess);

            // ポートが開かれているかどうか判定。重複する場合があるが、重複のまま処理する。
            bool found = false;
            // needToProc is reset first, so flags left over from an earlier call cannot carry
            // over. A non-null result from IsOpen counts as open.
            foreach (var info in infos)
            {
                info.needToProc = false;
                if (new Firewall().IsOpen(Path.Combine(filepath, info.filename), info.port) != null)
                {
                    info.needToProc = true;
                    found = true;
                }
            }
            if (found == true)
            {
                // Hides the popup while the awaited message and the helper run. It is shown again
                // below, whether or not the helper succeeded.
                this.IsOpen = false;

                await ((Application.Current.MainWindow as MainWindow).OnInformation(ResourceManager.Instance.GetString("Lobby_OpenPort")));

                // For example, a single open rule "WeatherTyping.exe" with port "56730" gives:
                // /closeport "WeatherTyping.exe" "56730" followed by a trailing space.
                string arg = "";
                foreach (var info in infos)
                {
                    if (info.needToProc == true)
                    {
                        arg += String.Format("/closeport \"{0}\" \"{1}\" ", info.filename, info.port);
                    }
                }
                try
                {
                    var closer = Path.Combine(Path.GetDirectoryName(currentProcess), ResourceManager.Instance.GetString("Lobby_AdminProcess"));

                    // With UseShellExecute, the runas verb asks Windows for elevation. If the user
                    // declines the prompt, Process.Start throws Win32Exception, which the catch
                    // below logs.
                    System.Diagnostics.Process proc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        UseShellExecute = true,
                        FileName = "\"" + closer + "\"",
                        Verb = "runas",
                        Arguments = arg,
                        ErrorDialog = true,
                        ErrorDialogParentHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle
                    });
                    // Blocks the calling thread until the helper exits, so the popup reappears
                    // only after the rules have been handled.
                    proc.WaitForExit();
                    proc.Dispose();
                }
                catch (Exception excp)
                {
                    LogWriter.Instance.Out("LobbyCS: DeletePort failed:" + excp.Message, LogWriter.LogLevel.ERROR);
                }

                this.IsOpen = true;
            }
        }

        #region IKeyboardListener メンバ

        /// <summary>
        /// Returns true for every key without looking at it.
        /// </summary>
        public bool OnKey(int key)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Saves the settings and navigates away first, then closes the popup if it is still open.
        /// </summary>
        private void OnClickOK(object sender, RoutedEventArgs e)
        {
            this.OnCommand(Command.Back);
            if (this.IsOpen == true)
            {
                this.IsOpen = false;
            }
        }

        public enum Command
        {
            Back = 0,
        }

        public void OnCommand(Command command)
        {
            if (command == Command.Back)
			{
                // Replaces the keyword list outright with the edited contents rather than merging
                // into it. Ignores are handled the same way below.
                var keywordMenu = this.PreferenceMenus.Where(x => x.ID == "Keyword").First() as MenuItemMultiEdit;
                LobbyConfig.Instance.Keywords = new List<string>();
                LobbyConfig.Instance.Keywords.AddRange(keywordMenu.Contents.Cast<StringItem>().Select(keyword => keyword.Content));

                var ignoreMenu = this.PreferenceMenus.Where(x => x.ID == "Ignore").First() as MenuItemMultiEdit;
                LobbyConfig.Instance.Ignores = new List<string>();
                LobbyConfig.Instance.Ignores.AddRange(ignoreMenu.Contents.Cast<StringItem>().Select(ignore => ignore.Content));

                // Idle
                var preIdle = LobbyConfig.Instance.IdleTime;
                // The selected name is always one of "0"–"10", so int.Parse succeeds. Idle
                // handling changes only when the value differs: 0 ends idle, any other value
                // (re)starts it.
                var curIdle = int.Parse((this.PreferenceMenus.Where(x => x.ID == "Idle").First() as MenuItemComboBox).Selected.Name);
			    LobbyConfig.Instance.IdleTime = curIdle;
                if (preIdle != curIdle)
			    {
			        if (curIdle == 0)
			        {
			            MainWindow.Instance.EndIdle();
			        }
			        else
			        {
			            MainWindow.Instance.InitIdle();
			        }
			    }

                // Server ポート放置
                var openPort = this.PreferenceMenus.Where(x => x.ID == "OpenPort").First() as MenuItemComboBox;
                // Maps the localized option text back to the enum. If neither string matches,
                // OpenPort keeps its previous value.
                if (openPort.Selected.Name == ResourceManager.Instance.GetString("PreferenceOpenPortNotOpen"))
                {
                    LobbyConfig.Instance.OpenPort = LobbyConfig.OpenPortMode.NotOpen;
                }
                else if (openPort.Selected.Name == ResourceManager.Instance.GetString("PreferenceOpenPortKeep"))
                {
                    LobbyConfig.Instance.OpenPort = LobbyConfig.OpenPortMode.Keep;
                }

                // Language
                var languages = this.PreferenceMenus.Where(x => x.ID == "Language");
                // Where never returns null, so only the count matters. If the Language entry is
                // absent, the stored language is left as it was.
                if (languages != null && languages.Count() > 0)
                {
                    var language = languages.First() as MenuItemComboBox;
                    LobbyConfig.Instance.Language = language.Selected.Name;
                }

                MainWindow.Instance.PlaySound("button");
                // Plays the button sound and returns to the main page after every setting has been
                // stored.
                MainWindow.Instance.Navigate(PageMain.Instance());
			}
        }

        private void OnSplitterUpdate(object sender, System.Windows.SizeChangedEventArgs e)
        {
            LobbyConfig.Instance.SizeManager.SplitterUpdate(this.Preference);
        }

        // 説明切り替え
        private void OnPreferenceSelected(object sender, SelectionChangedEventArgs e)
        {
            // Serves both list selection and combo changes. The text is the entry's description,
            // plus a new line and the chosen option's description when the entry is a combo with a
            // selection.
            var item = this._preferenceItems.SelectedItem as MenuItemBase;
            this.Description = item.Description;
            if (item is MenuItemComboBox)
            {
                if ((item as MenuItemComboBox).Selected != null)
                {
                    this.Description += Environment.NewLine + (item as MenuItemComboBox).Selected.Description;
                }
            }
            // An empty RemovedItems means a first selection, such as a combo being filled.
            // Returning here keeps that from counting as a change or starting DeletePort.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            // ドロップダウン変更処理
            if (sender is ComboBox)
            {
                // Selects the list row that owns the changed combo, so the description pane
                // follows the control being edited.
                var ui = VisualHelper.FindVisualParent<MenuItemComboBoxUI>(sender as ComboBox);
                if (ui != null)
                {
                    this._preferenceItems.SelectedItem = (ui as FrameworkElement).DataContext;
                }

                // 「放置しない」が選択され、LobbyServerポートが開いている場合は閉じる
                var item2 = (ui as FrameworkElement).DataContext as MenuItemComboBox;
                // Any selection other than "keep" starts the firewall check. DeletePort itself
                // returns without action when no rule is open.
                if (item2.ID == "OpenPort" && item2.Selected.Name != ResourceManager.Instance.GetString("PreferenceOpenPortKeep"))
                {
                    this.DeletePort();
                }
            }
        }
    }
}
