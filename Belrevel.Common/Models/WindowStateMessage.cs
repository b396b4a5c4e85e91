namespace Belrevel.Common.Models {
	using Belrevel.Common.Networks;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// A game window's handle and its new state, reported by the game over the pipe.
	/// </summary>
	public class WindowStateMessage : NetworkDataStruct {
		public long WindowPointer;
		public int State;

		protected override void Process(SerializerProcess process) {
			process.Serialize(nameof(WindowPointer), AnyLongRange, ref WindowPointer);
			process.Serialize(nameof(State), AnyIntRange, ref State);
		}
	}
}
