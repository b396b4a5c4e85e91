namespace Belrevel.Common.Networks {
	using System.IO;
	using Belrevel.Common.IO;

	/// <summary>
	/// One message on the wire: a request, its response (same id, with a status) or a server push
	/// (id 0). Frame body: int64 ID, byte Module, byte Action, byte Version, byte Status,
	/// string GameCode, then the payload up to the end of the frame.
	/// </summary>
	public class NetworkRequest {
		public long ID { get; set; }

		public string GameCode { get; set; }

		public byte Version { get; set; }

		public byte Module { get; set; }

		public byte Action { get; set; }

		/// <summary>0 is OK; any other value is a failure reported by the server.</summary>
		public byte Status { get; set; }

		public byte[] RequestData { get; set; }

		public static NetworkRequest Initial(long id, string gameCode, byte version, byte module, byte action) {
			return new NetworkRequest {
				ID = id,
				GameCode = gameCode,
				Version = version,
				Module = module,
				Action = action
			};
		}

		internal byte[] ToFrame() {
			using (var memory = new MemoryStream())
			using (var writer = new BinaryWriter(memory)) {
				writer.Write(ID);
				writer.Write(Module);
				writer.Write(Action);
				writer.Write(Version);
				writer.Write(Status);
				Frames.WriteString(writer, GameCode);
				if (RequestData != null) {
					writer.Write(RequestData);
				}
				writer.Flush();
				return memory.ToArray();
			}
		}

		internal static NetworkRequest FromFrame(byte[] body) {
			using (var memory = new MemoryStream(body))
			using (var reader = new BinaryReader(memory)) {
				var request = new NetworkRequest {
					ID = reader.ReadInt64(),
					Module = reader.ReadByte(),
					Action = reader.ReadByte(),
					Version = reader.ReadByte(),
					Status = reader.ReadByte(),
					GameCode = Frames.ReadString(reader)
				};
				request.RequestData = reader.ReadBytes((int) (memory.Length - memory.Position));
				return request;
			}
		}
	}
}
