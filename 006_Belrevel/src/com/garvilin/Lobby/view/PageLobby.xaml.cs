namespace com.garvilin.Lobby.view
{
	/// <summary>
	/// Chat in the Internet lobby; games are hosted or joined from the chat page.
	/// </summary>
	public partial class PageLobby : PageConnect
	{
		public PageLobby(PageMain parent) : base(parent)
		{
			InitializeComponent();
		}

		protected override LobbyCS.ConnectionType Connection
		{
			get { return LobbyCS.ConnectionType.NoConnect; }
		}
	}
}
