/*
 * Push payload carrying one announcement text; Process serializes Message under its name with the
 * unrestricted string range.
 */
namespace Belrevel.Messaging.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	public class Announcement : NetworkDataStruct {
		public string Message;
		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(Message), AnyStringRange, ref Message);
		}
	}
}
