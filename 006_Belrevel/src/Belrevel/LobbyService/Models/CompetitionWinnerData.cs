/*
 * Holds one prize-name string, serialized under its field name and checked against AnyStringRange.
 */
namespace Belrevel.LobbyService.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	public class CompetitionWinnerData : NetworkDataStruct {
		public string PrizeName;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(PrizeName), AnyStringRange, ref PrizeName);
		}
	}
}
