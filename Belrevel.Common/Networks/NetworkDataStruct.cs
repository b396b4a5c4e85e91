namespace Belrevel.Common.Networks {
	using System.IO;
	using Belrevel.Common.Networks.Serializers;

	/// <summary>
	/// A payload whose fields are written positionally, in the order Process visits them, each
	/// checked against its range on the way out and on the way in.
	/// </summary>
	public abstract class NetworkDataStruct {
		protected static readonly Range AnyStringRange = new Range(0, int.MaxValue);
		protected static readonly Range ShortStringRange = new Range(0, byte.MaxValue);
		/// <summary>0 to 2^53-1, the integers a JavaScript number holds exactly.</summary>
		protected static readonly Range MaxSafeIntegerURange = new Range(0, 9007199254740991L);
		protected static readonly Range AnyLongRange = new Range(long.MinValue, long.MaxValue);
		protected static readonly Range AnyIntRange = new Range(int.MinValue, int.MaxValue);

		protected abstract void Process(SerializerProcess process);

		public byte[] Serialize() {
			using (var memory = new MemoryStream())
			using (var writer = new BinaryWriter(memory)) {
				Process(new BinarySerializerWriter(writer));
				writer.Flush();
				return memory.ToArray();
			}
		}

		/// <summary>Bytes after the last field are ignored, so fields added at the end stay readable.</summary>
		public static T Deserialize<T>(byte[] data) where T : NetworkDataStruct, new() {
			var value = new T();
			using (var reader = new BinaryReader(new MemoryStream(data ?? new byte[0]))) {
				value.Process(new BinarySerializerReader(reader));
			}
			return value;
		}
	}
}
