/*
 * Payload of a lucky-draw push, raised as LuckyDraw by MessagingClientModule. Both codes are held
 * to the short string range, the links and Display take any string, and Value is a decimal
 * serialized without a range argument.
 */
namespace Belrevel.Messaging.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	public class LuckyDrawData : NetworkDataStruct {
		public string OCode;
		public string SessionOCode;
		public string PostLink;
		public string Display;
		public string ImageLink;
		public decimal Value;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(OCode), ShortStringRange, ref OCode);
			process.Serialize(nameof(SessionOCode), ShortStringRange, ref SessionOCode);
			process.Serialize(nameof(PostLink), AnyStringRange, ref PostLink);
			process.Serialize(nameof(Display), AnyStringRange, ref Display);
			process.Serialize(nameof(ImageLink), AnyStringRange, ref ImageLink);
			process.Serialize(nameof(Value), ref Value);
		}
	}
}
