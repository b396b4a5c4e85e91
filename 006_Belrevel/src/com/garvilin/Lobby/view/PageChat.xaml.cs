/*
 * Runs the lobby chat page: it shows chat and system messages, keeps the member and room lists
 * bound, and drives hosting, connecting and room popups. Init either re-sends the player's profile
 * to a lobby already in progress, or greys out old history, registers client callbacks and starts
 * a new lobby connection. Those callbacks append coloured paragraphs to the flow document and
 * raise PropertyChanged so bindings re-read the list and button-state properties. A disconnect or
 * a failed start destroys the client, shuts down the server and navigates back to the parent page.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using com.garvilin.Common.IO;
using com.garvilin.Common.Log;
using com.garvilin.Common.Net;
using com.garvilin.Common.Primitive;
using com.garvilin.Common.Resource;
using com.garvilin.Common.UI;
using com.garvilin.Lobby.game;
using Color = com.garvilin.Common.Primitive.Color;

namespace com.garvilin.Lobby.view {
  /// <summary>
  /// ページ詳細チャットの処理。
  /// </summary>
  public partial class PageChat : PageDetail {
    //--------------------
    // イベント
    //--------------------
    /// <summary>
    /// プロパティ変更通知。
    /// </summary>
    public override event PropertyChangedEventHandler PropertyChanged;

    //--------------------
    // プロパティ
    //--------------------
    /// <summary>
    /// 発言。
    /// </summary>
    protected string _comment;
    /// <summary>
    /// The setter raises PropertyChanged on every assignment, even for an equal value; OnSay relies
    /// on this when it clears the text to "" so the bound box empties.
    /// </summary>
    public string Comment {
      get { return this._comment; }
      set {
        this._comment = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Comment"));
      }
    }

    /// <summary>
    /// プレイヤ名の色。
    /// </summary>
    protected Brush _playerColor;
    /// <summary>
    /// Rebuilt from the configured RGB colour in Init and again whenever a "change" command
    /// arrives.
    /// </summary>
    public Brush PlayerColor {
      get { return this._playerColor; }
      set {
        this._playerColor = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PlayerColor"));
      }
    }

    /// <summary>
    /// Walks the chain from the shared lobby instance to the local member's room and returns null
    /// at the first missing link, so the binding shows nothing instead of throwing. It then
    /// resolves that room by name and exposes its MembersUI collection, which changes when the
    /// member moves rooms.
    /// </summary>
    public ObservableCollection<LobbyMember> Members {
      get {
        if (LobbyCS.Instance == null) { return null; }
        if (LobbyCS.Instance.ClientInstance == null) { return null; }
        if (LobbyCS.Instance.ClientInstance.LocalMember == null) { return null; }
        if (LobbyCS.Instance.ClientInstance.LocalMember.Room == null) { return null; }
        LobbyRoom room = LobbyCS.Instance.ClientInstance.GetRoom(LobbyCS.Instance.ClientInstance.LocalMember.Room);
        if (room == null) { return null; }
        return room.MembersUI;
      }
    }

    /// <summary>
    /// ロビー開始処理中か
    /// </summary>
    private bool _inStart;

    /// <summary>
    /// The null check goes through GetRooms(), but the value returned is the separate RoomsUI
    /// collection.
    /// </summary>
    public ObservableCollection<LobbyRoom> Rooms {
      get {
        if (LobbyCS.Instance == null) { return null;}
        if (LobbyCS.Instance.ClientInstance == null) { return null;}
        if (LobbyCS.Instance.ClientInstance.GetRooms() == null) { return null;}
        return LobbyCS.Instance.ClientInstance.RoomsUI;
      }
    }

    /// <summary>
    /// True only when the connection type is NoConnect; false when no lobby instance exists.
    /// </summary>
    public bool IsLobby {
      get {
        if (LobbyCS.Instance == null) { return false;}
        return LobbyCS.Instance.Connection == LobbyCS.ConnectionType.NoConnect;
      }
    }

    /// <summary>
    /// Owner page, used to navigate back on disconnect and to forward cancel requests.
    /// </summary>
    private PageMain _parent;


    /// <summary>
    /// TaskbarItemInfoインスタンス
    /// </summary>
    private System.Windows.Shell.TaskbarItemInfo _taskbar = new System.Windows.Shell.TaskbarItemInfo(); 

    //--------------------
    // 機能
    //--------------------
    /// <summary>
    /// コンストラクタ。
    /// </summary>
    public PageChat(PageMain parent) {
      this._parent = parent;
      this.InitializeComponent();
      // Binds the XAML to this page itself, so PropertyChanged notifications raised here refresh
      // the page's own controls.
      this.DataContext = this;
    }

    /// <summary>
    /// 初期化。
    /// </summary>
    public override void Init() {
      // Restores the saved splitter layout; OnSplitterUpdate writes changes back.
      LobbyConfig.Instance.SizeManager.SplitterInit(this.Chat);
      PlayerColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)LobbyConfig.Instance.PlayerColor.R, (byte)LobbyConfig.Instance.PlayerColor.G, (byte)LobbyConfig.Instance.PlayerColor.B));

      // Re-entering a lobby that is already running only re-sends the profile, with an empty
      // status; no callbacks are registered and no new connection is started.
      if (LobbyCS.Instance.IsConnectLobby) {
        // 仕掛り中のロビーに接続
        LobbyCS.Instance.ClientInstance.Change(((int)LobbyBase.PROPERTY.LOBBY).ToString(), LobbyConfig.Instance.PlayerName, LobbyConfig.Instance.PlayerName, LobbyConfig.Instance.PlayerPassword, LobbyConfig.Instance.PlayerColor, "", LobbyCS.Instance.PlayerInfo, LobbyConfig.Instance.PlayerLink);
      } else {
        // Without a client the method stops here, so no callbacks are registered and
        // ConnectToLobby is never called.
        if (LobbyCS.Instance.ClientInstance == null) { return; }
        // ロビーの履歴をグレーアウトする
        foreach (var block in this._text.Blocks) {
          // Only Paragraph blocks are dimmed, to opacity 0.2, so messages from an earlier session
          // read as old.
          if (block is Paragraph) {
            foreach(var inline in (block as Paragraph).Inlines) {
              inline.Foreground.Opacity = 0.2;
            }
          }
        }

        // The send and system handlers are registered before ConnectToLobby, so messages that
        // arrive while the lobby is starting are already shown.
        LobbyCS.Instance.ClientInstance.AddCallback("send", delegate (LobbyCommand command) { this.AddComment(command); return true; });
        LobbyCS.Instance.ClientInstance.AddCallback("system", delegate (LobbyCommand command) { this.AddSystem(command); return true; });
        this.ConnectToLobby();
      }
    }

    /// <summary>
    /// Reports editing while the comment box has focus or either popup reports that it is being
    /// edited.
    /// </summary>
    public override bool IsEdit(){
      if (this._commentBox.IsFocused) { return true;}
      if (this._changeuser.IsEdit()) { return true; }
      if (this._setroom.IsEdit()) { return true; }
      return false;
    }

    /// <summary>
    /// Cancelling is refused while the local member is hosting or connected.
    /// </summary>
    public override bool CanCancel(){
      return this.IsInGame() == false;
    }

    /// <summary>
    /// Each call closes at most one open popup and returns. While StartLobby is running the call is
    /// ignored. If the local member is host or connected and the connection type is NoConnect, only
    /// LobbyCS.Cancel runs and the lobby stays open. In every other case the lobby is ended.
    /// </summary>
    public override bool Cancel(){
      if (this._inStart) { return false; }
      if (this._changeuser.IsOpen) { this._changeuser.IsOpen = false; return false; }
      if (this._setroom.IsOpen) { this._setroom.IsOpen = false; return false; }
      if (LobbyCS.Instance == null) { return true;}
      if (LobbyCS.Instance.ClientInstance == null) { return true; }

      LobbyMember local = LobbyCS.Instance.ClientInstance.GetMember(LobbyCS.Instance.PlayerName);
      if (local != null) {
        if (local.Host || local.Connect) {
          if (LobbyCS.Instance.Connection == LobbyCS.ConnectionType.NoConnect) {
            LobbyCS.Instance.Cancel();
            return false;
          }
        }
      }
      LobbyCS.Instance.EndLobby();
      return false;
    }

    public override bool Check(){
      return false;
    }

    /// <summary>
    /// Pressing commit while typing sends the comment; the page itself never reports a commit.
    /// </summary>
    public override bool Commit(){
      if (this._commentBox.IsFocused) {
        this.OnSay(null, null);
      }
      return false;
    }

    public override void Save(bool commit){
    }

    /// <summary>
    /// ロビーサーバに接続する。
    /// </summary>
    private async void ConnectToLobby() {
      // Subscribed before StartLobby so a disconnect during the start is handled;
      // DisconnectLobbyCallback unsubscribes again.
      LobbyCS.Instance.OnDisconnectLobby += this.DisconnectLobbyCallback;
      // Only the player's own join, matched by name without regard to case, writes a message. A
      // host gets the LAN or internet server text, and a client gets the client-start text. The
      // idle timer starts on the UI dispatcher when IdleTime is nonzero.
      LobbyCS.Instance.ClientInstance.AddCallback("join", delegate(LobbyCommand command) {
        if ((command as LobbyCommandJoin).MemberName.Equals(LobbyCS.Instance.PlayerName, StringComparison.OrdinalIgnoreCase)) {
          if (LobbyCS.Instance.Connection == LobbyCS.ConnectionType.Host) {
            this.AddSystem(new LobbyCommandSystem(){
              Message = LobbyCS.Instance.IsLan ? string.Format(ResourceManager.Instance.GetString("ConnectServerLan"), LobbyCS.Instance.LobbyHost) : string.Format(ResourceManager.Instance.GetString("ConnectServerInternet"), LobbyCS.Instance.AppName)
            });
          } else if (LobbyCS.Instance.Connection == LobbyCS.ConnectionType.Connect) {
            var com = new LobbyCommandSystem();
            com.Message = string.Format(ResourceManager.Instance.GetString("ConnectClientStart"));
            this.AddSystem(com);
          }

          if (LobbyConfig.Instance.IdleTime != 0) {
            UIDispatcher.UIDispatch( () => {
              MainWindow.Instance.InitIdle();
            });
          }
        }
        return true;
      });
      LobbyCS.Instance.ClientInstance.AddCallback("joinroom", delegate(LobbyCommand command){ 
        // When the instance or its client is gone, the shared instance is cleared and no lists are
        // refreshed.
        if (LobbyCS.Instance == null || LobbyCS.Instance.ClientInstance == null) {
          LobbyCS.Instance = null;
          return true;
        }
        // Both lists are re-announced because the Members getter resolves a different room's
        // collection after a move.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Members"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Rooms"));
        return true;
      });
      LobbyCS.Instance.ClientInstance.AddCallback("quitroom", delegate(LobbyCommand command){ 
        if (LobbyCS.Instance == null || LobbyCS.Instance.ClientInstance == null) {
          LobbyCS.Instance = null;
          return true;
        }
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Members"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Rooms"));
        return true;
      });
      // Host changes affect both button states and the member list; only the player's own hosting
      // writes a system message.
      LobbyCS.Instance.ClientInstance.AddCallback("host", delegate(LobbyCommand command){ 
        LobbyCommandHost com = command as LobbyCommandHost;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsHostEnabled"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnectEnabled"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Members"));
        if (com.MemberName.Equals(LobbyCS.Instance.PlayerName, StringComparison.OrdinalIgnoreCase)) {
          this.AddSystem(new LobbyCommandSystem(){Message = ResourceManager.Instance.GetString("ConnectServerStart")});
        }
        return true;
      });
      LobbyCS.Instance.ClientInstance.AddCallback("connect", delegate(LobbyCommand command){ 
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsHostEnabled"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnectEnabled"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Members"));
        return true;
      });
      // The colour is rebuilt from the config, not from the command, and assigned through the UI
      // dispatcher.
      LobbyCS.Instance.ClientInstance.AddCallback("change", delegate(LobbyCommand command){
        UIDispatcher.UIDispatch( () => {
          PlayerColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)LobbyConfig.Instance.PlayerColor.R, (byte)LobbyConfig.Instance.PlayerColor.G, (byte)LobbyConfig.Instance.PlayerColor.B));
        });
        return true;
      });
      // Handles the player's own cancel. If still hosting or connected, the lobby is ended first.
      // The connection type is then read again, so the refresh below can run in the same callback.
      // The refresh updates GameInfo, and only when the player info text differs is a Change with
      // the current status sent. That continuation runs on the default scheduler.
      LobbyCS.Instance.ClientInstance.AddCallback("cancel", delegate(LobbyCommand command){ 
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsHostEnabled"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnectEnabled"));
        LobbyCommandCancel com = command as LobbyCommandCancel;
        if (com.MemberName.Equals(LobbyCS.Instance.PlayerName, StringComparison.OrdinalIgnoreCase)) {
          if (LobbyCS.Instance.Connection != LobbyCS.ConnectionType.NoConnect) {
            LobbyCS.Instance.EndLobby();
          } 

          if (LobbyCS.Instance.Connection == LobbyCS.ConnectionType.NoConnect) {
            GameInfo.Instance.Update(LobbyConfig.Instance).ContinueWith(t => {
              string input = LobbyCS.Instance.PlayerInfo;
              string output = GameInfo.Instance.PlayerInfo;
              if (input != output) {
                LobbyCS.Instance.PlayerInfo = GameInfo.Instance.PlayerInfo;
                LobbyCS.Instance.ClientInstance.Change(((int)LobbyBase.PROPERTY.LOBBY).ToString(), LobbyConfig.Instance.PlayerName, LobbyConfig.Instance.PlayerName, LobbyConfig.Instance.PlayerPassword, LobbyConfig.Instance.PlayerColor, LobbyCS.Instance.ClientInstance.LocalMember.Status, LobbyCS.Instance.PlayerInfo, LobbyConfig.Instance.PlayerLink);
              }
            },TaskScheduler.Default);
          }
        } 
        return true;
      });
      // Only the player's own bye ends idle tracking, and only when IdleTime is nonzero.
      LobbyCS.Instance.ClientInstance.AddCallback("bye", delegate(LobbyCommand command){ 
        LobbyCommandBye com = command as LobbyCommandBye;
        if (com.MemberName.Equals(LobbyCS.Instance.PlayerName, StringComparison.OrdinalIgnoreCase) && LobbyConfig.Instance.IdleTime != 0) {
          UIDispatcher.UIDispatch( () => {
            MainWindow.Instance.EndIdle();
          });
        }
        return true;
      });
      // Announces IsLobby before the start so bindings see the state before any callback fires.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLobby"));
      try {
        // While true, Cancel is ignored; finally resets it even when the start throws.
        this._inStart = true;
        await LobbyCS.Instance.StartLobby();
      } catch(Exception e) {
        // A failed start shows the error and then tears down exactly as a disconnect would.
        MainWindow.Instance.OnError(e.Message);
        this.DisconnectLobbyCallback();
      } finally {
        this._inStart = false;
      }
    }

    //--------------------
    // 機能（完了時の処理）
    //--------------------
    private void DisconnectLobbyCallback() {
      // The lock only takes a snapshot of the shared instance. Its client is destroyed and its
      // server shut down, and both references are cleared before unsubscribing. Navigation back is
      // dispatched even when no instance exists.
      LobbyCS client = null;
      lock (this) {
        // 二重接続防止
        if (LobbyCS.Instance != null) {
          client = LobbyCS.Instance;
        }
      }

      if (client != null) {
        if (client.ClientInstance != null) {
          client.ClientInstance.Destroy();
          client.ClientInstance = null;
        }
        if (client.ServerInstance != null) {
          client.ServerInstance.Shutdown();
          client.ServerInstance = null;
        }
        client.OnDisconnectLobby -= this.DisconnectLobbyCallback;
      }
      UIDispatcher.UIDispatch( () => {this._parent.NavigateBack();});
    }

    private void OnSay(object sender, RoutedEventArgs e) {
      // Null or empty text is ignored. The box is cleared only after a send, so the text stays
      // when there is no client.
      if (Comment == null || Comment == string.Empty) { return; }
      if (LobbyCS.Instance != null && LobbyCS.Instance.ClientInstance != null) {
        LobbyCS.Instance.ClientInstance.SendMessage(Comment);
        Comment = "";
      }
    }

    //--------------------
    // 機能（ロビーイベントの処理）
    //--------------------
    protected bool AddComment(LobbyCommand command){
      LobbyCommandSend send = command as LobbyCommandSend;
      // The keyword sound plays at most once per message. It is checked before the ignore list, so
      // an ignored message can still play it.
      foreach(var keyword in LobbyConfig.Instance.Keywords) {
        if (send.Message.Contains(keyword)) {
          UIDispatcher.UIDispatch( () => {MainWindow.Instance.PlaySound("keyword");});
          break;
        }
      }
      // A case-sensitive substring match on either the sender name or the message text drops the
      // message before it is displayed or logged.
      foreach(var ignore in LobbyConfig.Instance.Ignores) {
        if (send.MemberName.Contains(ignore) || send.Message.Contains(ignore)) {
          return true;
        }
      }
      // Defaults to black when the sender is not a known member.
      Color color = new Color(0,0,0);
      if (LobbyCS.Instance.ClientInstance.GetMember(send.MemberName) != null) {
        color = LobbyCS.Instance.ClientInstance.GetMember(send.MemberName).Color;
      }
      // Chat lines are passed with log=true, so they can go to the daily file.
      this.AddString(string.Format(ResourceManager.Instance.GetString("LobbyMessage"), send.MemberName, send.Message), color, true);
      return true;
    }

    private void AddString(string s, Color c, bool log) {
      UIDispatcher.UIDispatch( () => {
        ScrollViewer scrollViewer = VisualHelper.FindVisualChild<ScrollViewer>(this._scroll);
        // Counts as "at the bottom" within 10 units: with ScrollableHeight 500, offset 492 gives
        // 492 >= 490, so the new paragraph is scrolled into view; offset 300 leaves the view where
        // the reader is.
        bool isscroll = scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight - 10;
        var run = new Run(s){
          Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(c.R, c.G, c.B))
        };
        var para = new Paragraph(run);
        if (isscroll) {
          para.Loaded += this.OnCommentAdded;
        }
        this._text.Blocks.Add(para);
        // Logging needs both the SaveLobbyLog setting and the log flag, so system messages are
        // never written.
        if (LobbyConfig.Instance.SaveLobbyLog && log) {
          try {
            var dt = System.DateTime.Now;
            string dir = System.IO.Path.Combine(PathManager.GetWritePath(), ResourceManager.Instance.GetString("FolderChat"));
            // One file per day: the name from resources, then year, month and day padded to 4, 2
            // and 2 digits (month 3 becomes 03), then the extension from resources.
            string fn = string.Format("{0}{1:D4}{2:D2}{3:D2}.{4}", ResourceManager.Instance.GetString("ChatName"), dt.Year, dt.Month, dt.Day, ResourceManager.Instance.GetString("ChatExt"));
            // Each line is prefixed with the time as hh:mm:ss on a 24-hour clock.
            string text = string.Format("{0:D2}:{1:D2}:{2:D2} {3}", dt.Hour, dt.Minute, dt.Second, s);
            Folder folder = new Folder(dir);
            if (!folder.IsExist()) { Folder.Create(dir); }
            using (StreamWriter sw = new com.garvilin.Common.IO.File(System.IO.Path.Combine(dir, fn)).GetOutputWriter(true)) {
              sw.WriteLine(text);
            }
          } catch (IOException ofe) {
            // Only IOException is caught, and it is logged as a warning; the message stays on
            // screen.
            LogWriter.Instance.Out("Save Chat Log Failed: " + ofe.Message, LogWriter.LogLevel.WARN);
          }
        }
      });
    }

    /// <summary>
    /// 追加完了コールバック
    /// </summary>
    public void OnCommentAdded(object sender, RoutedEventArgs e) {
      // Attached only when the view was at the bottom. It waits for Loaded so the paragraph is
      // laid out before BringIntoView, and it unsubscribes so it runs once per paragraph. It also
      // flashes the main window.
      var para = (Paragraph)sender;
      // 一回きり
      para.Loaded -= this.OnCommentAdded;
      para.BringIntoView();
      MainWindow.Instance.Flash();
    }

    protected bool AddSystem(LobbyCommand command){
      LobbyCommandSystem system = command as LobbyCommandSystem;
      // System messages are dark grey (64,64,64) and are never written to the log file.
      this.AddString(system.Message, new Color(64,64,64), false);
      return true;
    }

    //--------------------
    // 機能（レイアウトの処理）
    //--------------------
    public void OnSplitterUpdate(object sender, SizeChangedEventArgs e){
      LobbyConfig.Instance.SizeManager.SplitterUpdate(this.Chat);
    }

    //--------------------
    // 機能（切断判定）
    //--------------------
    public bool IsInGame(){
      // True when the member named like the local player exists and is either host or connected;
      // false when there is no client or no such member.
      if (LobbyCS.Instance == null || LobbyCS.Instance.ClientInstance == null) { return false; }
      LobbyMember local = LobbyCS.Instance.ClientInstance.GetMember(LobbyCS.Instance.PlayerName);
      if (local == null) { return false; }
      if (local.Host) { return true; }
      if (local.Connect) { return true; }
      return false;
    }

    //--------------------
    // 機能（使用者情報コントロール）
    //--------------------
    public bool IsChangeEnabled {
      get {
        return true;
      }
    }

    /// <summary>
    /// Anchors the popup above _panel, shifted by its own size. The popup is filled from the
    /// config, with the password confirmation prefilled to match, and gets the local member's
    /// status. Init runs after the fields are set and before the popup opens. Completion resets the
    /// idle timer.
    /// </summary>
    private void OnChange(object sender, RoutedEventArgs e) {
      this._changeuser.Client = LobbyCS.Instance;
      this._changeuser.PlacementTarget = this._panel;
      this._changeuser.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
      this._changeuser.HorizontalOffset = -this._changeuser.ActualWidth;
      this._changeuser.VerticalOffset = -this._changeuser.ActualHeight;
      this._changeuser.IsLobby = this.IsLobby;
      this._changeuser.PlayerName = LobbyConfig.Instance.PlayerName;
      this._changeuser.PlayerColor = LobbyConfig.Instance.PlayerColor;
      this._changeuser.PlayerPassword = LobbyConfig.Instance.PlayerPassword;
      this._changeuser.PlayerPasswordConfirm = LobbyConfig.Instance.PlayerPassword;
      this._changeuser.PlayerLink = LobbyConfig.Instance.PlayerLink;
      this._changeuser.PlayerStatus = LobbyCS.Instance.ClientInstance.LocalMember.Status;
      this._changeuser.Init();
      this._changeuser.IsOpen = true;
      this._changeuser.SetFocus();
      this._changeuser.OnComplete = () => {
        MainWindow.Instance.ResetIdle();
      };
    }

    //--------------------
    // 機能（部屋設定コントロール）
    //--------------------
    public bool IsCreateRoomEnabled {
      get {
        return true;
      }
    }

    /// <summary>
    /// Opens the shared room popup in create mode with every field cleared.
    /// </summary>
    private void OnCreateRoom(object sender, RoutedEventArgs e) {
      this._setroom.Client = LobbyCS.Instance;
      this._setroom.PlacementTarget = this._panel;
      this._setroom.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
      this._setroom.HorizontalOffset = -this._setroom.ActualWidth;
      this._setroom.VerticalOffset = -this._setroom.ActualHeight;
      this._setroom.IsJoin = false;
      this._setroom.RoomName = "";
      this._setroom.RoomMessage = "";
      this._setroom.IsPassword = false;
      this._setroom.RoomPassword = "";
      this._setroom.IsOpen = true;
      this._setroom.SetFocus();
      this._setroom.OnComplete = () => {
        MainWindow.Instance.ResetIdle();
      };
    }

    /// <summary>
    /// Needs a selected room that is not the current one.
    /// </summary>
    public bool IsJoinRoomEnabled {
      get {
        LobbyRoom r = this._rooms.SelectedItem as LobbyRoom;
        if (r == null) { return false;}
        if (r.IsCurrent) { return false;}
        return true;
      }
    }

    /// <summary>
    /// Reuses the create popup with IsJoin set, the room name prefilled and the password prompt
    /// shown only if the room has one.
    /// </summary>
    private void OnJoinRoom(object sender, RoutedEventArgs e) {
      LobbyRoom r = this._rooms.SelectedItem as LobbyRoom;
      if (r == null) { return; }
      this._setroom.Client = LobbyCS.Instance;
      this._setroom.PlacementTarget = this._panel;
      this._setroom.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
      this._setroom.HorizontalOffset = -this._setroom.ActualWidth;
      this._setroom.VerticalOffset = -this._setroom.ActualHeight;
      this._setroom.IsJoin = true;
      this._setroom.RoomName = r.Name;
      this._setroom.RoomMessage = "";
      this._setroom.IsPassword = r.IsPassword;
      this._setroom.RoomPassword = "";
      this._setroom.IsOpen = true;
      this._setroom.SetFocus();
      this._setroom.OnComplete = () => {
        MainWindow.Instance.ResetIdle();
      };
    }

    //--------------------
    // 機能（接続コントロール）
    //--------------------
    public bool IsHostEnabled {
      get {
        return this.IsInGame() == false;
      }
    }

    /// <summary>
    /// The enabled state is checked again because the button state can be stale.
    /// </summary>
    private void OnHost(object sender, RoutedEventArgs e) {
      if (this.IsHostEnabled) {
        LobbyCS.Instance.Host();
      }
    }

    /// <summary>
    /// Connecting needs the player not to be in a game and a selected member who is hosting.
    /// </summary>
    public bool IsConnectEnabled {
      get {
        if (this.IsInGame()) { return false; }
        LobbyMember local = this._members.SelectedItem as LobbyMember;
        if (local == null) { return false; }
        if (local.Host == false) { return false; }
        return true;
      }
    }

    private void OnConnect(object sender, RoutedEventArgs e) {
      if (this.IsConnectEnabled) {
        if (this._members.SelectedItem is LobbyMember) {
          LobbyCS.Instance.Connect(this._members.SelectedItem as LobbyMember);
        }
      }
    }

    //--------------------
    // 機能（UI処理）
    //--------------------
    private void OnMemberChanged(object sender, SelectionChangedEventArgs e) {
      // Selecting a member can change whether Connect applies, so both button states are
      // re-announced.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsHostEnabled"));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnectEnabled"));
    }

    /// <summary>
    /// Selecting a room can change whether Join applies.
    /// </summary>
    private void OnRoomChanged(object sender, SelectionChangedEventArgs e) {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCreateRoomEnabled"));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsJoinRoomEnabled"));
    }

    /// <summary>
    /// Pushes the text to Comment on every keystroke, so Commit and OnSay see what is typed before
    /// focus leaves the box.
    /// </summary>
    private void OnCommentChanged(object sender, TextChangedEventArgs e) {
      ((sender as TextBox).GetBindingExpression(TextBox.TextProperty)).UpdateSource();
    }

    /// <summary>
    /// Cancels through the parent page so the page-level cancel flow runs.
    /// </summary>
    private void OnCancel(object sender, RoutedEventArgs e) {
      this._parent.OnCancel(null, null);
    }

    /// <summary>
    /// A double click joins only when the Join button would be enabled.
    /// </summary>
    private void OnDoubleClick(object sender, MouseButtonEventArgs e) {
      if (this.IsJoinRoomEnabled == false) { return; }
      this.OnJoinRoom(null, null);
    }
  }
}
