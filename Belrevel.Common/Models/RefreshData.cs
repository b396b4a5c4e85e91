namespace Belrevel.Common.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// The current points, answer to a refresh.
	/// </summary>
	public class RefreshData : NetworkDataStruct {
		public long CurrentPoints;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(CurrentPoints), MaxSafeIntegerURange, ref CurrentPoints);
		}
	}
}
