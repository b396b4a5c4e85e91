using System;

namespace com.garvilin.Common.Net
{
	/// <summary>
	/// A command the client received: its name and its argument lines. Commands with fields of
	/// their own arrive as the subclasses below.
	/// </summary>
	public class LobbyCommand
	{
		public string Name { get; set; }
		public string[] Args { get; set; }
	}
	public class LobbyCommandJoin : LobbyCommand
	{
		public string MemberName { get; set; }
	}
	public class LobbyCommandBye : LobbyCommand
	{
		public string MemberName { get; set; }
	}
	public class LobbyCommandHost : LobbyCommand
	{
		public string MemberName { get; set; }
	}
	public class LobbyCommandCancel : LobbyCommand
	{
		public string MemberName { get; set; }
	}
	public class LobbyCommandConnect : LobbyCommand
	{
		public string MemberFrom { get; set; }
		public string MemberTo { get; set; }
		/// <summary>
		/// The address the connecting member's game reaches the host's game at.
		/// </summary>
		public string AddressTo { get; set; }
	}
	public class LobbyCommandError : LobbyCommand
	{
		/// <summary>
		/// The error id: a Lobby_* resource key.
		/// </summary>
		public string Message { get; set; }
	}
	public class LobbyCommandSend : LobbyCommand
	{
		public string MemberName { get; set; }
		public string Message { get; set; }
	}
	public class LobbyCommandSystem : LobbyCommand
	{
		public string Message { get; set; }
	}
}
