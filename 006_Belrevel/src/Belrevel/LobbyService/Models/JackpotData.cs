namespace Belrevel.LobbyService.Models {
	using System.Collections.Generic;
	using System.Linq;
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// Jackpot values by code (the lobby service code is the main jackpot), the server time in
	/// ticks and the update interval. On the wire: the count, then each code and its points.
	/// </summary>
	public class JackpotData : NetworkDataStruct {
		public long CurrentTime;
		public int Timeout;
		public string[] Codes = new string[0];
		public long[] Points = new long[0];

		public IEnumerable<KeyValuePair<string, long>> GetPointData() {
			return Codes.Zip(Points, (code, point) => new KeyValuePair<string, long>(code, point));
		}

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(CurrentTime), AnyLongRange, ref CurrentTime);
			process.Serialize(nameof(Timeout), AnyIntRange, ref Timeout);
			int count = Codes.Length;
			process.Serialize(nameof(Codes), AnyIntRange, ref count);
			if (count != Codes.Length) {
				Codes = new string[count];
				Points = new long[count];
			}
			for (int i = 0; i < count; i++) {
				process.Serialize(nameof(Codes), ShortStringRange, ref Codes[i]);
				process.Serialize(nameof(Points), MaxSafeIntegerURange, ref Points[i]);
			}
		}
	}
}
