/*
 * Carries one prize push from the message server: two short strings and a decimal value. Process
 * serializes the fields in a fixed order, OCode then Type then Value.
 */
namespace Belrevel.LobbyService.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	public class PrizeData : NetworkDataStruct {
		public string OCode;
		public string Type;
		public decimal Value;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(OCode), ShortStringRange, ref OCode);
			process.Serialize(nameof(Type), ShortStringRange, ref Type);
			process.Serialize(nameof(Value), ref Value);
		}
	}
}
