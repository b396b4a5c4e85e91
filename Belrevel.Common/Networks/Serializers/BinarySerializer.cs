/*
 * Two SerializerProcess implementations over BinaryWriter and BinaryReader give NetworkDataStruct
 * its wire form. The writer checks each ranged value before writing it, so an out-of-range field
 * throws before its bytes go out. The reader reads first and then checks, so a bad incoming value
 * throws after its bytes are consumed. Both depend on Process visiting the fields in the same
 * order on each side, since nothing but position identifies a field.
 */
namespace Belrevel.Common.Networks.Serializers {
	using System.Globalization;
	using System.IO;
	using Belrevel.Common.IO;

	/// <summary>
	/// Little-endian: long as int64, int as int32, bool as one byte, string as in Frames, decimal
	/// as its invariant-culture text.
	/// </summary>
	internal sealed class BinarySerializerWriter : SerializerProcess {
		readonly BinaryWriter writer;

		public BinarySerializerWriter(BinaryWriter writer) {
			this.writer = writer;
		}

		public override void Serialize(string name, Range range, ref string value) {
			range.Check(name, value);
			Frames.WriteString(writer, value);
		}

		public override void Serialize(string name, Range range, ref long value) {
			range.Check(name, value);
			writer.Write(value);
		}

		public override void Serialize(string name, Range range, ref int value) {
			range.Check(name, value);
			writer.Write(value);
		}

		public override void Serialize(string name, ref bool value) {
			writer.Write(value);
		}

		public override void Serialize(string name, ref decimal value) {
			// Invariant culture keeps the decimal point a period on any machine locale, so 1234.5m
			// is written as the text "1234.5" and read back the same way.
			Frames.WriteString(writer, value.ToString(CultureInfo.InvariantCulture));
		}
	}

	internal sealed class BinarySerializerReader : SerializerProcess {
		readonly BinaryReader reader;

		public BinarySerializerReader(BinaryReader reader) {
			this.reader = reader;
		}

		public override void Serialize(string name, Range range, ref string value) {
			value = Frames.ReadString(reader);
			range.Check(name, value);
		}

		public override void Serialize(string name, Range range, ref long value) {
			value = reader.ReadInt64();
			range.Check(name, value);
		}

		public override void Serialize(string name, Range range, ref int value) {
			value = reader.ReadInt32();
			range.Check(name, value);
		}

		public override void Serialize(string name, ref bool value) {
			value = reader.ReadBoolean();
		}

		public override void Serialize(string name, ref decimal value) {
			// NumberStyles.Number allows a sign, a decimal point and group separators; text that
			// is not a number makes Parse throw.
			value = decimal.Parse(Frames.ReadString(reader), NumberStyles.Number, CultureInfo.InvariantCulture);
		}
	}
}
