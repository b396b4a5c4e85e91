namespace Belrevel.Common.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// Server time (ticks) and the local time (ticks) at which it was received.
	/// </summary>
	public class SyncTimeMessage : NetworkDataStruct {
		public long SeverTime;
		public long MarkedTime;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(SeverTime), AnyLongRange, ref SeverTime);
			process.Serialize(nameof(MarkedTime), AnyLongRange, ref MarkedTime);
		}
	}
}
