namespace com.garvilin.Lobby.view
{
	/// <summary>
	/// Host a game with a lobby server on this machine, or join one at a LAN address.
	/// </summary>
	public partial class PageLan : PageConnect
	{
		public PageLan(PageMain parent) : base(parent)
		{
			InitializeComponent();
		}

		protected override bool IsLan { get { return true; } }
	}
}
