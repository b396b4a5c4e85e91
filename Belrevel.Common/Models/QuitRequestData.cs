namespace Belrevel.Common.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// The server asks the client to quit.
	/// </summary>
	public class QuitRequestData : NetworkDataStruct {
		public string Reason;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(Reason), AnyStringRange, ref Reason);
		}
	}
}
