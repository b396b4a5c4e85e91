namespace com.garvilin.Common.Net
{
	/// <summary>
	/// The HTTP accessor handed to LobbyClient.Init. The lobby server is reached by the host and
	/// port given there, so the client makes no HTTP request and this holds nothing yet.
	/// </summary>
	public class HTTP
	{
	}
}
