/*
 * Plain data holder pairing a message's text with its System or Chat kind.
 */
using System;

namespace com.garvilin.Common.Net
{
	public class LobbyMessage
	{
		public enum MessageType
		{
			System,
			Chat,
		}
		public MessageType Type { get; set; }
		public string Message { get; set; }
		public LobbyMessage()
		{
		}
	}
}
