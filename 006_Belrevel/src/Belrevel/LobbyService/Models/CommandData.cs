/*
 * Holds one command string, serialized under its field name and checked against AnyStringRange.
 */
namespace Belrevel.LobbyService.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	public class CommandData : NetworkDataStruct {
		public string CommandText;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(CommandText), AnyStringRange, ref CommandText);
		}
	}
}
