namespace Belrevel.Common.Networks.Serializers {
	/// <summary>
	/// Visits the fields of a NetworkDataStruct in order; the name is used in range errors.
	/// </summary>
	public abstract class SerializerProcess {
		public abstract void Serialize(string name, Range range, ref string value);

		public abstract void Serialize(string name, Range range, ref long value);

		public abstract void Serialize(string name, Range range, ref int value);

		public abstract void Serialize(string name, ref bool value);

		public abstract void Serialize(string name, ref decimal value);
	}
}
