/*
 * Bindable model of one lobby participant for a WPF view. Most setters store the value and raise
 * PropertyChanged for the property itself. Where a computed property depends on it, they also
 * raise DisplayProfile, DisplayInfo or Brush, so bound text and colour refresh. Signature, ID,
 * App, Room and CanHost are plain auto-properties that raise nothing. DisplayInfo merges Info with
 * the hosting or connecting state, and hosting wins over connecting. GameStart, GameOver and
 * Cancel change state only through the notifying setters.
 */
using System.Text;
using System.ComponentModel;

namespace com.garvilin.Common.Net
{
	public class LobbyMember : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		public string Signature { get; set; }
		public string ID { get; set; }
		public string App { get; set; }
		public string Room { get; set; }

		private string _name;
		public string Name 
		{
			get
			{
				return _name;
			}
			set
			{
				// Notifications fire on every assignment, even when the value is unchanged.
				// DisplayProfile is raised as well because its text is built from Name.
				_name = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Name"));
					PropertyChanged(this, new PropertyChangedEventArgs("DisplayProfile"));
				}
			}
		}
		/// <summary>
		/// A new SolidColorBrush is built on every read from the current Color, with alpha fixed at
		/// 255 so the member colour is always opaque. The Color setter raises "Brush" so bindings
		/// re-read it.
		/// </summary>
		public System.Windows.Media.Brush Brush 
		{ 
			get { 
				return new System.Windows.Media.SolidColorBrush(
					System.Windows.Media.Color.FromArgb(255, Color.R, Color.G, Color.B)); 
			} 
		}
		
		private Primitive.Color _color;
		public Primitive.Color Color 
		{
			get 
			{
				return _color;
			} 
			set 
			{ 
				_color = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Color"));
					PropertyChanged(this, new PropertyChangedEventArgs("Brush"));
				}
			} 
		}
		
		private bool _host;
		public bool Host 
		{
			get 
			{
				return _host;
			} 
			set 
			{ 
				// Host is one of the inputs of DisplayInfo, so that computed text is re-announced
				// along with Host.
				_host = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Host"));
					PropertyChanged(this, new PropertyChangedEventArgs("DisplayInfo"));
				}
			} 
		}

		private bool _connect;
		public bool Connect 
		{
			get 
			{
				return _connect;
			} 
			set 
			{ 
				_connect = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Connect"));
					PropertyChanged(this, new PropertyChangedEventArgs("DisplayInfo"));
				}
			} 
		}

		private bool _start;
		public bool Start 
		{
			get 
			{
				return _start;
			} 
			set 
			{
				// Start raises DisplayInfo too, although DisplayInfo's text is built from Host,
				// Connect, ConnectTo and Info.
				_start = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Start"));
					PropertyChanged(this, new PropertyChangedEventArgs("DisplayInfo"));
				}
			} 
		}
		
		private string _status;
		public string Status
		{
			get { return _status; }
			set 
			{ 
				_status = value; 
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Status"));
					PropertyChanged(this, new PropertyChangedEventArgs("DisplayProfile"));
				}
			} 
		}

		private string _info;
		public string Info
		{
			get { return _info; }
			set 
			{ 
				_info = value; 
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Info"));
					PropertyChanged(this, new PropertyChangedEventArgs("DisplayInfo"));
				}
			} 
		}

		private string _link;
		public string Link
		{
			get 
			{ 
				return _link; 
			}
			set
			{
				_link = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Link"));
				}
			}
		}

		private string _address;
		public string Address
		{
			get 
			{ 
				return _address; 
			}
			set
			{
				_address = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Address"));
				}
			}
		}

		/// <summary>
		/// The member this one is connecting to. DisplayInfo shows its Name only while Connect is
		/// true, Host is false and this reference is not null.
		/// </summary>
		private LobbyMember _connectTo;
		public LobbyMember ConnectTo 
		{
			get 
			{
				return _connectTo;
			}
			set
			{
				_connectTo = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("ConnectTo"));
					PropertyChanged(this, new PropertyChangedEventArgs("DisplayInfo"));
				}
			}
		}
		
		private string _appVersion;
		public string AppVersion {
			get { 
				return _appVersion; 
			}
			set {
				_appVersion = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("AppVersion"));
				}
			}
		}


		public bool CanHost { get; set; }

		private int _order;
		public int Order 
		{
			get
			{
				return _order;
			}
			set
			{
				_order = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Order"));
				}
			}
		}

		private bool _local;
		public bool Local
		{
			get
			{
				return _local;
			}
			set
			{
				_local = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Local"));
				}
			}
		}

		public string DisplayProfile
		{
			get	
			{
				// With Name "P1" and Status "Away" the result is "P1 (Away)". With Status exactly
				// "" it is just "P1".
				if (Status != "") {
					return string.Format("{0} ({1})", Name, Status);
				} else {
					return Name;
				}
			}
		}

		public string DisplayInfo 
		{
			get 
			{
				string hostConditionInfo = null;
				string connectInfo = null; 
				// Host is checked first, so a member that is both hosting and connecting shows
				// only the hosting text. Connecting also needs a non-null ConnectTo.
				if (Host) {
					hostConditionInfo = Resource.ResourceManager.Instance.GetString("Lobby_DisplayHosting");
				} else if (Connect && ConnectTo != null) {
					hostConditionInfo = Resource.ResourceManager.Instance.GetString("Lobby_DisplayConnecting");
					connectInfo = ConnectTo.Name;
				}

				if (!string.IsNullOrEmpty(hostConditionInfo) && !string.IsNullOrEmpty(Info)) {
					// connectInfo only marks the connecting case. If ConnectTo.Name is null,
					// connectInfo stays null and the name suffix is left out. Example: Info "Lv3"
					// while connecting to "P2" gives "Lv3, " plus the connecting text plus " -
					// P2".
					if (connectInfo == null) {
						return string.Format("{0}, {1}", Info, hostConditionInfo);
					}
					return string.Format("{0}, {1} - {2}", Info, hostConditionInfo, ConnectTo.Name);
				} else if (!string.IsNullOrEmpty(hostConditionInfo)) {
					if (connectInfo == null) {
						return string.Format("{0}", hostConditionInfo);
					}
					return string.Format("{0} - {1}", hostConditionInfo, ConnectTo.Name);
				} else if (!string.IsNullOrEmpty(Info)) {
					return Info;
				} else {
					// Empty string, not null, when there is neither Info nor a hosting or
					// connecting state.
					return "";
				}
			}
		}

		public bool HasLink
		{
			get { return Link != string.Empty; }
		}

		public LobbyMember()
		{
			Signature = null;
		}
		public void GameStart()
		{
			Start = true;
		}
		public void GameOver()
		{
			Start = false;
		}
		/// <summary>
		/// Clears hosting, connection target and order, but leaves Start, Info and Status
		/// unchanged. Each assignment raises its own notifications, so DisplayInfo is announced up
		/// to three times.
		/// </summary>
		public void Cancel()
		{
			Host = false;
			Connect = false;
			ConnectTo = null;
			Order = 0;
		}
	}
}
