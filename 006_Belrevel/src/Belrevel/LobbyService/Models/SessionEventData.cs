namespace Belrevel.LobbyService.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// The server ends the session; a Reason replaces the lobby's text for the type.
	/// </summary>
	public class SessionEventData : NetworkDataStruct {
		public SessionEventType SessionEventType;
		public string Reason;

		protected override void Process(SerializerProcess process) {
			int type = (int) SessionEventType;
			process.Serialize(nameof(SessionEventType), AnyIntRange, ref type);
			SessionEventType = (SessionEventType) type;
			process.Serialize(nameof(Reason), AnyStringRange, ref Reason);
		}
	}
}
