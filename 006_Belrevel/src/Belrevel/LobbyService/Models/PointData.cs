namespace Belrevel.LobbyService.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// The player's points after a change; NotifyUser asks the lobby to show the change.
	/// </summary>
	public class PointData : NetworkDataStruct {
		public long CurrentPoint;
		public long Change;
		public bool NotifyUser;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(CurrentPoint), MaxSafeIntegerURange, ref CurrentPoint);
			process.Serialize(nameof(Change), AnyLongRange, ref Change);
			process.Serialize(nameof(NotifyUser), ref NotifyUser);
		}
	}
}
