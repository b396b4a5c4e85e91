/*
 * Payload of a token-renewal push, passed to TokenRenewed by MessagingClientModule. Process
 * serializes all six fields in declaration order, each under its own name; SessionOCode is held to
 * the short string range and Point to MaxSafeIntegerURange, while the other four take any string.
 */
namespace Belrevel.Messaging.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	public class GameAccessData : NetworkDataStruct {
		public string Username;
		public string SessionOCode;
		public long Point;
		public string SessionHash;
		public string GameDataUrl;
		public string MessageDomain;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(Username), AnyStringRange, ref Username);
			process.Serialize(nameof(SessionOCode), ShortStringRange, ref SessionOCode);
			process.Serialize(nameof(Point), MaxSafeIntegerURange, ref Point);
			process.Serialize(nameof(SessionHash), AnyStringRange, ref SessionHash);
			process.Serialize(nameof(GameDataUrl), AnyStringRange, ref GameDataUrl);
			process.Serialize(nameof(MessageDomain), AnyStringRange, ref MessageDomain);
		}
	}
}
