using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using com.garvilin.Common.Net;
using com.garvilin.Common.Resource;
using com.garvilin.Lobby.game;

namespace com.garvilin.Lobby.view
{
	/// <summary>
	/// What the connect pages share: the player's name, the game (room) name, host or join, and
	/// the start, which sets up LobbyCS and opens the chat page; the chat page then connects.
	/// </summary>
	public abstract class PageConnect : PageDetail
	{
		protected PageMain _parent;
		private string _playerName = "";
		private string _roomName = "";
		private string _hostAddress = "";
		private bool _isHost = true;
		private string _error;

		protected PageConnect(PageMain parent)
		{
			_parent = parent;
			DataContext = this;
		}

		public string PlayerName { get { return _playerName; } set { _playerName = value; RaisePropertyChanged("PlayerName"); } }
		public string RoomName { get { return _roomName; } set { _roomName = value; RaisePropertyChanged("RoomName"); } }
		public string HostAddress { get { return _hostAddress; } set { _hostAddress = value; RaisePropertyChanged("HostAddress"); } }
		public bool IsHost { get { return _isHost; } set { _isHost = value; RaisePropertyChanged("IsHost"); } }
		public string Error { get { return _error; } set { _error = value; RaisePropertyChanged("Error"); } }

		/// <summary>
		/// The lobby-only page plays no game of its own: NoConnect.
		/// </summary>
		protected virtual LobbyCS.ConnectionType Connection
		{
			get { return IsHost ? LobbyCS.ConnectionType.Host : LobbyCS.ConnectionType.Connect; }
		}
		protected virtual bool IsLan { get { return false; } }

		public override void Init()
		{
			PlayerName = LobbyConfig.Instance.PlayerName;
			Error = null;
		}
		public override bool IsEdit() { return false; }
		public override bool CanCancel() { return false; }
		public override bool Cancel() { return true; }

		public override bool Check()
		{
			if (string.IsNullOrEmpty(PlayerName)) {
				Error = ResourceManager.Instance.GetString("ErrorPlayerName");
			} else if (Connection != LobbyCS.ConnectionType.NoConnect && string.IsNullOrEmpty(RoomName)) {
				Error = ResourceManager.Instance.GetString("ErrorRoomName");
			} else if (IsLan && !IsHost && string.IsNullOrEmpty(HostAddress)) {
				Error = ResourceManager.Instance.GetString("ErrorHostName");
			} else {
				Error = null;
				return true;
			}
			return false;
		}

		public override void Save(bool commit)
		{
			LobbyConfig.Instance.PlayerName = PlayerName;
		}

		public override bool Commit()
		{
			if (!Check()) {
				return false;
			}
			Save(true);
			Start();
			return true;
		}

		/// <summary>
		/// A LAN host runs the lobby server itself, at this machine's LAN address; other ways use
		/// the Internet lobby server of the config or the LAN host given. Only Internet games map
		/// the game port on the router.
		/// </summary>
		private async void Start()
		{
			var config = LobbyConfig.Instance;
			bool lanHost = IsLan && IsHost;
			await GameInfo.Instance.Update(config);
			LobbyCS.Init(lanHost ? new LobbyServer() : null, new LobbyClientProxy(), IsLan ? null : new UPnP());
			var lobby = LobbyCS.Instance;
			lobby.Connection = Connection;
			lobby.IsLan = IsLan;
			lobby.LobbyHost = !IsLan ? config.LobbyHost : lanHost ? LocalAddress() : HostAddress;
			lobby.LobbyPort = LobbyServer.LobbyPort;
			lobby.HttpAccessor = new HTTP();
			lobby.RoomName = Connection == LobbyCS.ConnectionType.NoConnect ? null : RoomName;
			lobby.CreateApp = Connection == LobbyCS.ConnectionType.Host;
			lobby.AppName = GameInfo.Instance.AppName;
			lobby.AppVersion = GameInfo.Instance.Version;
			lobby.CreateUser = true;
			lobby.PlayerName = config.PlayerName;
			lobby.PlayerPassword = config.PlayerPassword;
			lobby.PlayerColor = config.PlayerColor;
			lobby.PlayerStatus = "";
			lobby.PlayerInfo = GameInfo.Instance.PlayerInfo;
			lobby.PlayerLink = config.PlayerLink;
			lobby.HostName = "";
			lobby.CanHost = true;
			lobby.OnError = message => MainWindow.Instance.OnError(ResourceManager.Instance.GetString(message) ?? message);
			lobby.OnInformation = MainWindow.Instance.OnInformation;
			_parent.NavigateTo("Chat", false);
		}

		private static string LocalAddress()
		{
			var address = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(x));
			return address == null ? IPAddress.Loopback.ToString() : address.ToString();
		}

		protected void OnStart(object sender, RoutedEventArgs e)
		{
			Commit();
		}
	}
}
