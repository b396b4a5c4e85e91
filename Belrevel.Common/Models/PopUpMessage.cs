namespace Belrevel.Common.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// A pop-up for running games; the game acknowledges it with ID.
	/// </summary>
	public class PopUpMessage : NetworkDataStruct {
		public string Message;
		public long ID;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(Message), AnyStringRange, ref Message);
			process.Serialize(nameof(ID), AnyLongRange, ref ID);
		}
	}
}
