namespace Belrevel.LobbyService.Models {
	/// <summary>
	/// A lucky draw won in the session, pushed by the message server; the same fields as the
	/// LuckyDrawInfo the lobby hands to the lucky-draw game.
	/// </summary>
	public class LuckyDrawData : Belrevel.Common.Models.LuckyDrawInfo {
	}
}
