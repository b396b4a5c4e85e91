/*
 * Process is empty, so this type reads and writes no fields of its own.
 */
namespace Belrevel.LobbyService.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>A push without fields.</summary>
	public class GameJackpotData : NetworkDataStruct {
		protected override void Process(SerializerProcess process) {
		}
	}
}
