namespace Belrevel.Common.IO {
	using System;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Framing shared by the network session and the pipe server: each frame is a little-endian
	/// int32 byte count followed by that many bytes. Strings are an int32 UTF-8 byte count (-1 for
	/// null) followed by the bytes.
	/// </summary>
	public static class Frames {
		public const int MaxFrameLength = 16 * 1024 * 1024;

		/// <summary>Reads one frame; null when the stream ends before a new frame starts.</summary>
		public static byte[] Read(Stream stream) {
			var header = ReadExactly(stream, 4, true);
			if (header == null) {
				return null;
			}
			int length = BitConverter.ToInt32(header, 0);
			if (length < 0 || length > MaxFrameLength) {
				throw new InvalidDataException("Bad frame length " + length);
			}
			return ReadExactly(stream, length, false);
		}

		public static void Write(Stream stream, byte[] body) {
			var frame = new byte[4 + body.Length];
			BitConverter.GetBytes(body.Length).CopyTo(frame, 0);
			body.CopyTo(frame, 4);
			lock (stream) {
				stream.Write(frame, 0, frame.Length);
				stream.Flush();
			}
		}

		public static void WriteString(BinaryWriter writer, string value) {
			if (value == null) {
				writer.Write(-1);
				return;
			}
			var bytes = Encoding.UTF8.GetBytes(value);
			writer.Write(bytes.Length);
			writer.Write(bytes);
		}

		public static string ReadString(BinaryReader reader) {
			int length = reader.ReadInt32();
			if (length == -1) {
				return null;
			}
			if (length < 0) {
				throw new InvalidDataException("Bad string length " + length);
			}
			var bytes = reader.ReadBytes(length);
			if (bytes.Length != length) {
				throw new EndOfStreamException();
			}
			return Encoding.UTF8.GetString(bytes);
		}

		static byte[] ReadExactly(Stream stream, int count, bool allowEnd) {
			var buffer = new byte[count];
			int offset = 0;
			while (offset < count) {
				int read = stream.Read(buffer, offset, count - offset);
				if (read <= 0) {
					if (allowEnd && offset == 0) {
						return null;
					}
					throw new EndOfStreamException();
				}
				offset += read;
			}
			return buffer;
		}
	}
}
