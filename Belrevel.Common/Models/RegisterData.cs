/*
 * Holds the token and client platform that a register request sends; Process passes both fields by
 * reference under ShortStringRange.
 */
namespace Belrevel.Common.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// Payload of a register request.
	/// </summary>
	public class RegisterData : NetworkDataStruct {
		public string Token;
		public string ClientPlatform;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(Token), ShortStringRange, ref Token);
			process.Serialize(nameof(ClientPlatform), ShortStringRange, ref ClientPlatform);
		}
	}
}
