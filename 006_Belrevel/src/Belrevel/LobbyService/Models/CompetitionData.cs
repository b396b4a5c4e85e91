/*
 * Holds one name string, serialized under its field name and checked against AnyStringRange.
 */
namespace Belrevel.LobbyService.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	public class CompetitionData : NetworkDataStruct {
		public string Name;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(Name), AnyStringRange, ref Name);
		}
	}
}
