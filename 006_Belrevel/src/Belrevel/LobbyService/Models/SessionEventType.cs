namespace Belrevel.LobbyService.Models {
	/// <summary>Why the server ends the session.</summary>
	public enum SessionEventType {
		Five_MinutesLogOff_Manual,
		Five_MinutesLogOff_Timeout,
		Five_MinutesLogOff_NewLogIn,
		Five_MinutesLogOff_Shutdown,
		Five_MinutesLogOff_Suspended,
		Five_MinutesLogOff_AccountDisable
	}
}
