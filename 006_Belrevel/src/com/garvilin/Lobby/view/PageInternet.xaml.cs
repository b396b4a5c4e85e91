namespace com.garvilin.Lobby.view
{
	/// <summary>
	/// Host or join a game by its name on the Internet lobby server.
	/// </summary>
	public partial class PageInternet : PageConnect
	{
		public PageInternet(PageMain parent) : base(parent)
		{
			InitializeComponent();
		}
	}
}
