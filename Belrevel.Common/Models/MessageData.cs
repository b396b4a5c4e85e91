/*
 * Carries one text payload: Process visits only Message, so the serialized bytes hold that string
 * alone, null or of any length.
 */
namespace Belrevel.Common.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// A text message or announcement.
	/// </summary>
	public class MessageData : NetworkDataStruct {
		public string Message;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(Message), AnyStringRange, ref Message);
		}
	}
}
